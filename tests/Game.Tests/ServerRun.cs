/*
 * Starts the Node stub server in stubs/server as a child process, records each line it prints, and
 * waits until it reports "listening". The port is the third colon-separated part of
 * GameRun.NoServer(). Dispose kills the process and also runs when the test process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

/// <summary>The game server stand-in (stubs/server) on a free port, with the requests it logged.</summary>
public sealed class ServerRun : IDisposable
{
	private static ServerRun shared;
	private readonly Process process;
	private readonly List<string> log = new List<string>();
	public readonly string Address;

	/// <summary>One server for the tests that need no settings of their own.</summary>
	public static ServerRun Shared
	{
		// Created on first read and reused afterwards.
		get { return shared ?? (shared = new ServerRun()); }
	}

	public ServerRun(params string[] settings)
	{
		string port = GameRun.NoServer().Split(':')[2];
		string dir = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(dir, "stubs/server/server.js"))) dir = Path.GetDirectoryName(dir) ?? Directory.GetCurrentDirectory();
		ProcessStartInfo start = new ProcessStartInfo("node", "server.js");
		start.WorkingDirectory = Path.Combine(dir, "stubs/server");
		start.RedirectStandardOutput = true;
		start.Environment["PORT"] = port;
		// Splits each setting at its first "=", so "A=b=c" sets A to "b=c".
		foreach (string setting in settings) start.Environment[setting.Split('=')[0]] = setting.Substring(setting.IndexOf('=') + 1);
		process = Process.Start(start);
		// Output events arrive on another thread, hence the lock.
		process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (log) log.Add(e.Data); };
		process.BeginOutputReadLine();
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => Dispose();
		Address = "http://127.0.0.1:" + port;
		DateTime end = DateTime.Now.AddSeconds(10);
		// Polls every 20 ms and fails the test after ten seconds.
		while (!Log.Any(l => l.StartsWith("listening")))
		{
			Assert.True(DateTime.Now < end, "the server stand-in did not start");
			Thread.Sleep(20);
		}
	}

	/// <summary>The requests so far, one a line ("POST /api/user/get").</summary>
	public List<string> Log
	{
		// Returns a copy, so callers can enumerate while lines keep arriving.
		get { lock (log) return log.ToList(); }
	}

	public void Dispose()
	{
		if (!process.HasExited) process.Kill();
	}
}
