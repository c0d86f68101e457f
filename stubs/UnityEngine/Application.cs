// Stand-in for the Unity engine's device services (Application, PlayerPrefs, Time, Input, Screen, SystemInfo, Debug, Social...): a plain stand-in whose settings come from environment variables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {
	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor, IPhonePlayer, Android }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum KeyCode { None, Escape }

	/// <summary>The settings of the stand-in: environment variables with defaults.</summary>
	public static class Settings {
		public static string Get(string name, string fallback) {
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}
	}

	public static class Application {
		internal static bool reachable = true;

		public static RuntimePlatform platform {
			get { return RuntimePlatform.Android; }
		}

		/// <summary>The game's data folder: the setting GAME_DATA_PATH, else ./data.</summary>
		public static string persistentDataPath {
			get { return Path.GetFullPath(Settings.Get("GAME_DATA_PATH", "data")); }
		}

		public static NetworkReachability internetReachability {
			get { return reachable ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		/// <summary>The web player's page address; there is none on the device.</summary>
		public static string srcValue {
			get { return ""; }
		}

		public static int loadedLevel {
			get { return 0; }
		}

		public static void LoadLevel(int level) {
			Player.LoadLevel();
		}

		public static void OpenURL(string url) {
			Player.Report("OpenURL " + url);
		}

		public static void Quit() {
			Player.Report("Quit");
			Player.QuitRequested = true;
		}

		/// <summary>Calls the web player page's JavaScript; there is no page on the device.</summary>
		public static void ExternalCall(string functionName, params object[] args) {
			Debug.Log("ExternalCall " + functionName + " has no page");
		}

		/// <summary>Saves a screenshot into the data folder; nothing is drawn, so it is a blank placeholder image.</summary>
		public static void CaptureScreenshot(string filename) {
			Directory.CreateDirectory(persistentDataPath);
			File.WriteAllBytes(Path.Combine(persistentDataPath, filename), Texture2D.BlankPng);
		}
	}

	/// <summary>Preferences kept as JSON in prefs.json under the data folder.</summary>
	public static class PlayerPrefs {
		private static string File() {
			return Path.Combine(Application.persistentDataPath, "prefs.json");
		}

		private static Dictionary<string, string> Load() {
			string file = File();
			if (!System.IO.File.Exists(file)) return new Dictionary<string, string>();
			return JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(file));
		}

		public static string GetString(string key) {
			string value;
			return Load().TryGetValue(key, out value) ? value : "";
		}

		public static void SetString(string key, string value) {
			Dictionary<string, string> prefs = Load();
			prefs[key] = value ?? "";
			Directory.CreateDirectory(Application.persistentDataPath);
			System.IO.File.WriteAllText(File(), JsonSerializer.Serialize(prefs));
		}
	}

	public static class Time {
		public static float time;
		public static float deltaTime;
	}

	public static class Debug {
		public static void Log(object message) {
			System.Console.Error.WriteLine("[log] " + message);
		}
	}

	public static class Input {
		public static bool GetKeyUp(KeyCode key) {
			return key == KeyCode.Escape && Player.escapeUp;
		}
	}

	public static class Screen {
		public static int width = 960;
		public static int height = 640;
		public static int sleepTimeout;
	}

	public static class SystemInfo {
		/// <summary>The device id: the setting GAME_DEVICE_ID, so two runs can be two players.</summary>
		public static string deviceUniqueIdentifier {
			get { return Settings.Get("GAME_DEVICE_ID", "standin-device-1"); }
		}

		public static string deviceModel {
			get { return "Stand-in Device"; }
		}

		public static string operatingSystem {
			get { return "Android OS 4.4"; }
		}
	}

	public static class Handheld {
		public static void Vibrate() {
			Player.Report("Vibrate");
		}
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
	}

	/// <summary>The build packs no resources.</summary>
	public static class Resources {
		public static Object Load(string path, Type type) {
			return null;
		}
	}

	/// <summary>The Google Play Games sign-in stand-in: signs in as the id of the setting GAME_GOOGLE_ID.</summary>
	public static class Social {
		private sealed class LocalUser : ILocalUser {
			public string id { get; private set; }
			public string userName { get; private set; }

			public void Authenticate(Action<bool> callback) {
				id = Settings.Get("GAME_GOOGLE_ID", "google-player-1");
				userName = "Google Player " + id;
				Player.Post(() => callback(true));
			}
		}

		public static readonly ILocalUser localUser = new LocalUser();
	}
}

namespace UnityEngine.SocialPlatforms {
	public interface IUserProfile {
		string id { get; }
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile {
		void Authenticate(Action<bool> callback);
	}
}
