// Stand-in for the Flurry analytics agent: a plain stand-in that only logs the session and events.
using System.Collections.Generic;
using UnityEngine;

public class FlurryAgent {
	public static readonly FlurryAgent Instance = new FlurryAgent();

	public void onStartSession(string apiKey) {
		Debug.Log("Flurry session started");
	}

	public void onEndSession() {
		Debug.Log("Flurry session ended");
	}

	public void logEvent(string eventName) {
		Debug.Log("Flurry event " + eventName);
	}

	public void logEvent(string eventName, Dictionary<string, string> parameters) {
		Debug.Log("Flurry event " + eventName + " (" + parameters.Count + " parameters)");
	}
}
