// Stand-in for the Android push (GCM) plugin: a plain stand-in that hands out a registration id, made from the device id.
using System;
using UnityEngine;

public static class GCM {
	/// <summary>Registers the device with the senders; the registration id arrives on the next frame.</summary>
	public static void Register(string[] senderIds, Action<string> onRegistered, Action<string> onError) {
		string id = "standin-push-" + SystemInfo.deviceUniqueIdentifier;
		Player.Post(() => onRegistered(id));
	}
}
