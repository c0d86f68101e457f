using System;
using UnityEngine;

/// <summary>
/// The start: builds the scene and runs frames in real time, reading typed commands (one a line,
/// also piped in) in place of touches.
/// </summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Console.WriteLine(Player.Help);
		Scene.Start();
		Player.Run(Console.In, Console.Out);
	}
}
