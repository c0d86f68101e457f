using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

/// <summary>
/// One run of the game through the real start (the scene builder and the frame loop), with fast
/// frames, a fresh data folder and a device id of its own. Each run loads the game and the engine
/// stand-in afresh, as a new process would, so Restart is a new run on the same device.
/// </summary>
public sealed class GameRun
{
	private sealed class Fresh : AssemblyLoadContext
	{
		protected override Assembly Load(AssemblyName name)
		{
			string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			return name.Name == "Game" || name.Name == "Stubs" || name.Name == "Host" ? LoadFromAssemblyPath(path) : null;
		}
	}

	public readonly string DataPath = Directory.CreateTempSubdirectory("game").FullName;
	private static Type running;
	private Type player;
	private Assembly game;

	private readonly string server, device;

	public GameRun(string server, string device = "test-device")
	{
		this.server = server;
		this.device = device;
		Restart();
	}

	/// <summary>An address where no server answers.</summary>
	public static string NoServer()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint) listener.LocalEndpoint).Port;
		listener.Stop();
		return "http://127.0.0.1:" + port;
	}

	/// <summary>Starts the game again, as a new process on the same device would; the game that ran before ends.</summary>
	public void Restart()
	{
		if (running != null) running.GetMethod("Reset").Invoke(null, null);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
		Environment.SetEnvironmentVariable("GAME_DEVICE_ID", device);
		Environment.SetEnvironmentVariable("GAME_SERVER", server);
		Fresh context = new Fresh();
		running = player = context.LoadFromAssemblyName(new AssemblyName("Stubs")).GetType("UnityEngine.Player");
		game = context.LoadFromAssemblyName(new AssemblyName("Game"));
		context.LoadFromAssemblyName(new AssemblyName("Host")).GetType("Scene").GetMethod("Start").Invoke(null, null);
	}

	private object Call(string method, params object[] args)
	{
		return player.GetMethod(method).Invoke(null, args);
	}

	private object Field(string name)
	{
		return player.GetField(name).GetValue(null);
	}

	/// <summary>Calls a static method of the game's own code in this run.</summary>
	public object Static(string type, string method, params object[] args)
	{
		return game.GetType(type).GetMethod(method).Invoke(null, args);
	}

	/// <summary>A callback of the game's own kind (ICallable) that runs body.</summary>
	public object Callable(Func<object[], object> body)
	{
		return Activator.CreateInstance(game.GetType("CallableFunc"), body);
	}

	/// <summary>The active object at a path as the screen shows it.</summary>
	public dynamic Object(string path)
	{
		return Call("FindPath", path);
	}

	public List<string> Errors
	{
		get { return (List<string>) Field("Errors"); }
	}

	/// <summary>What the engine reported: OpenURL, Quit, Vibrate.</summary>
	public List<string> Reports
	{
		get { return (List<string>) Field("Reports"); }
	}

	/// <summary>Makes the billing stand-in of this run answer purchases paid.</summary>
	public void AnswerPaid()
	{
		player.Assembly.GetType("Soomla.Store.StoreInventory").GetMethod("AnswerPaidForTest").Invoke(null, new object[] { true });
	}

	public bool QuitRequested
	{
		get { return (bool) Field("QuitRequested"); }
	}

	/// <summary>Runs frames of 0.1 s for that much game time.</summary>
	public void Wait(float seconds)
	{
		for (float t = 0; t < seconds; t += 0.1f) Frame();
	}

	/// <summary>Runs frames until the screen shows one of the texts, for at most 20 s of real time.</summary>
	public string WaitFor(params string[] texts)
	{
		DateTime end = DateTime.Now.AddSeconds(20);
		string screen;
		while (!texts.Any((screen = Screen).Contains))
		{
			Assert.True(DateTime.Now < end, "the screen never showed " + string.Join(" or ", texts) + ":\n" + screen + string.Join("\n", Errors));
			Frame();
		}
		return screen;
	}

	/// <summary>Runs frames until the screen no longer shows the text, for at most 20 s of real time.</summary>
	public string WaitGone(string text)
	{
		DateTime end = DateTime.Now.AddSeconds(20);
		string screen;
		while ((screen = Screen).Contains(text))
		{
			Assert.True(DateTime.Now < end, "the screen still showed " + text + ":\n" + screen);
			Frame();
		}
		return screen;
	}

	/// <summary>Runs frames until the assertion holds, for at most 20 s of real time; after that its failure stands.</summary>
	public void Until(Action assertion)
	{
		DateTime end = DateTime.Now.AddSeconds(20);
		while (true)
		{
			try
			{
				assertion();
				return;
			}
			catch (Xunit.Sdk.XunitException) when (DateTime.Now < end)
			{
				Frame();
			}
		}
	}

	private void Frame()
	{
		Call("Frame", 0.1f);
		Thread.Sleep(1);
	}

	public string Screen
	{
		get { return (string) Call("ScreenText"); }
	}

	/// <summary>The name the screen shows for the object whose line shows text.</summary>
	public string Named(string text)
	{
		return Screen.Split('\n').First(l => l.Contains(text)).Trim().Split(' ')[0];
	}

	/// <summary>The name the screen shows for the object that holds the line showing text, such as a list row over its label.</summary>
	public string Holder(string text)
	{
		string[] lines = Screen.Split('\n');
		int at = Array.FindIndex(lines, l => l.Contains(text));
		int depth = lines[at].Length - lines[at].TrimStart().Length;
		while (lines[at].Length - lines[at].TrimStart().Length >= depth) at--;
		return lines[at].Trim().Split(' ')[0];
	}

	/// <summary>Types a command as the player would, who takes half a second to react, and lets a frame pass.</summary>
	public string Do(string command)
	{
		Wait(0.5f);
		string shown = (string) Call("Command", command);
		if (shown.StartsWith("nothing on the screen") || shown.Contains(" is ambiguous: ")) throw new System.InvalidOperationException(shown + "\n" + Screen);
		Frame();
		return shown;
	}
}
