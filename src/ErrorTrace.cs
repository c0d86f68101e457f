using System;
using UnityEngine;

/// <summary>
/// Logs every exception that nothing caught, so it shows in the device log.
/// </summary>
public static class ErrorTrace
{
	private static bool _installed;

	public static void setup()
	{
		if (_installed) return;
		_installed = true;
		AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e) {
			Debug.Log("Unhandled exception: " + e.ExceptionObject);
		};
	}
}
