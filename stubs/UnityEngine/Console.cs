// Stand-in for the device's screen and touch input: prints what a player would see and takes typed commands in place of touches; a plain stand-in.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace UnityEngine {
	public static partial class Player {
		public const string Help = "commands: screen | click <path> | type <path> <text> | slide <path> <value> | back | wait <seconds> | pause | resume | offline | online | quit";

		/// <summary>The active objects of the scene that show something, indented by depth, each with what it shows.</summary>
		public static string ScreenText() {
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, GameObject> root in Named(roots)) Print(root.Value, root.Key, 0, text);
			return text.ToString();
		}

		private static void Print(GameObject go, string shownName, int depth, StringBuilder text) {
			StringBuilder inner = new StringBuilder();
			foreach (KeyValuePair<string, GameObject> child in Named(go.transform.children.Select(t => t.owner)))
				Print(child.Value, child.Key, depth + 1, inner);
			string shows = string.Join("  ", go.components.Select(c => c.Describe()).Where(d => d != null));
			if (shows.Length == 0 && inner.Length == 0) return;
			text.Append(' ', depth * 2).Append(shownName);
			if (shows.Length > 0) text.Append("  ").Append(shows);
			text.AppendLine().Append(inner);
		}

		/// <summary>The active objects with their shown names: equal names among siblings get #1, #2, ...</summary>
		private static List<KeyValuePair<string, GameObject>> Named(IEnumerable<GameObject> objects) {
			List<GameObject> active = objects.Where(o => o.activeInHierarchy).ToList();
			List<KeyValuePair<string, GameObject>> named = new List<KeyValuePair<string, GameObject>>();
			Dictionary<string, int> seen = new Dictionary<string, int>();
			foreach (GameObject o in active) {
				int n;
				seen.TryGetValue(o.name, out n);
				seen[o.name] = ++n;
				bool repeated = active.Count(a => a.name == o.name) > 1;
				named.Add(new KeyValuePair<string, GameObject>(repeated ? o.name + "#" + n : o.name, o));
			}
			return named;
		}

		private static void Paths(IEnumerable<GameObject> objects, string prefix, List<KeyValuePair<string, GameObject>> paths) {
			foreach (KeyValuePair<string, GameObject> o in Named(objects)) {
				string path = prefix + o.Key;
				paths.Add(new KeyValuePair<string, GameObject>(path, o.Value));
				Paths(o.Value.transform.children.Select(t => t.owner), path + "/", paths);
			}
		}

		/// <summary>The active object at a path as the screen shows it, or at the end of such a path.</summary>
		public static GameObject FindPath(string path) {
			List<KeyValuePair<string, GameObject>> paths = new List<KeyValuePair<string, GameObject>>();
			Paths(roots, "", paths);
			List<KeyValuePair<string, GameObject>> found = paths.Where(p => p.Key == path || p.Key.EndsWith("/" + path)).ToList();
			if (found.Count == 1) return found[0].Value;
			if (found.Count == 0) throw new ArgumentException("nothing on the screen at " + path);
			throw new ArgumentException(path + " is ambiguous: " + string.Join(", ", found.Take(5).Select(p => p.Key)));
		}

		/// <summary>Runs one typed command and returns what it prints; wait and quit belong to the frame loop.</summary>
		public static string Command(string line) {
			string[] words = line.Trim().Split(new[] { ' ' }, 2);
			string rest = words.Length > 1 ? words[1].Trim() : "";
			try {
				switch (words[0]) {
					case "":
						return "";
					case "screen":
						return ScreenText();
					case "click":
						return Act(FindPath(rest), c => c.Clicked(), "nothing to click at " + rest);
					case "type": {
						int space = rest.IndexOf(' ');
						string path = space < 0 ? rest : rest.Substring(0, space);
						string value = space < 0 ? "" : rest.Substring(space + 1);
						return Act(FindPath(path), c => c.Typed(value), "no input at " + path);
					}
					case "slide": {
						int space = rest.LastIndexOf(' ');
						float value = float.Parse(rest.Substring(space + 1), CultureInfo.InvariantCulture);
						return Act(FindPath(rest.Substring(0, space)), c => c.Slid(value), "no slider at " + rest);
					}
					case "back":
						PressEscape();
						return "";
					case "pause":
					case "resume":
						Broadcast("OnApplicationPause", words[0] == "pause");
						return "";
					case "offline":
					case "online":
						Application.reachable = words[0] == "online";
						return "";
					default:
						return Help;
				}
			} catch (Exception e) when (e is ArgumentException || e is FormatException) {
				return e.Message;
			}
		}

		/// <summary>Touches the first component that takes the touch; a handler that throws is logged, as the engine does, and the game goes on.</summary>
		private static string Act(GameObject go, Func<Component, string> act, string none) {
			foreach (Component c in go.components.ToArray()) {
				string done;
				try {
					done = act(c);
				} catch (Exception e) {
					LogError(e);
					return "";
				}
				if (done != null) return done;
			}
			return none;
		}

		/// <summary>Runs frames in real time, reading commands (one a line) until quit or the end of the input.</summary>
		public static void Run(TextReader input, TextWriter output) {
			BlockingCollection<string> lines = new BlockingCollection<string>();
			Thread reader = new Thread(() => {
				string line;
				while ((line = input.ReadLine()) != null) lines.Add(line);
				lines.CompleteAdding();
			});
			reader.IsBackground = true;
			reader.Start();
			Stopwatch clock = Stopwatch.StartNew();
			double last = 0, waitUntil = 0;
			while (!QuitRequested) {
				double now = clock.Elapsed.TotalSeconds;
				Frame((float) (now - last));
				last = now;
				string command;
				if (now >= waitUntil && lines.TryTake(out command)) {
					output.WriteLine("> " + command);
					string[] words = command.Trim().Split(' ');
					if (words[0] == "wait") waitUntil = now + double.Parse(words.Length > 1 ? words[1] : "1", CultureInfo.InvariantCulture);
					else if (words[0] == "quit") Application.Quit();
					else {
						string shown = Command(command);
						output.Write(shown.Length == 0 || shown.EndsWith("\n") ? shown : shown + "\n");
					}
					output.Flush();
				} else if (now >= waitUntil && lines.IsCompleted) {
					Application.Quit();
				}
				Thread.Sleep(Math.Max(1, 33 - (int) ((clock.Elapsed.TotalSeconds - now) * 1000)));
			}
			Broadcast("OnApplicationQuit", null);
			Reset();
		}
	}
}
