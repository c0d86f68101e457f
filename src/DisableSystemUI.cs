/// <summary>
/// Hides the Android navigation and status bars again (immersive mode), for instance after the
/// keyboard closes.
/// </summary>
public static class DisableSystemUI
{
	/// <summary>
	/// The stand-in device has no system bars, so there is nothing to hide.
	/// </summary>
	public static void DisableNavUI()
	{
	}
}
