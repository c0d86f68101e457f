// Stand-in for the Unity engine's player loop: runs the scene one frame at a time (Awake, Start, Update, coroutines, Destroy, LoadLevel); a plain stand-in with no renderer.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	/// <summary>Something a coroutine can yield that keeps it waiting while keepWaiting is true.</summary>
	internal interface IYield {
		bool keepWaiting { get; }
	}

	/// <summary>A field value that copies itself when its object is instantiated, pointing its references through remap.</summary>
	internal interface ICopiedWithObject {
		object CopyWith(Func<Object, Object> remap);
	}

	public static partial class Player {
		private sealed class Routine {
			public MonoBehaviour owner;
			public IEnumerator root;
			public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
			public object wait;
			public float resumeAt;
			public int frame;
			public readonly Coroutine handle = new Coroutine();
		}

		internal static readonly List<GameObject> roots = new List<GameObject>();
		private static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
		private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
		private static readonly List<MonoBehaviour> updaters = new List<MonoBehaviour>();
		private static readonly List<Routine> routines = new List<Routine>();
		private static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		private static readonly Dictionary<string, MethodInfo[]> methods = new Dictionary<string, MethodInfo[]>();
		private static bool loadPending;

		/// <summary>Builds the scene; Application.LoadLevel runs it again after clearing the scene.</summary>
		public static Action SceneBuilder;
		/// <summary>The device's host names that resolve elsewhere: requests to such a host go to the address given (scheme, host and port).</summary>
		public static readonly Dictionary<string, string> Hosts = new Dictionary<string, string>();
		/// <summary>Exceptions thrown by the game's code during the frames, as the engine logs them.</summary>
		public static readonly List<string> Errors = new List<string>();
		/// <summary>What the stand-in engine reports on the console (OpenURL, Quit, Vibrate), in order.</summary>
		public static readonly List<string> Reports = new List<string>();
		public static bool QuitRequested;
		public static int FrameCount;
		internal static bool escapeUp;
		private static bool escapeNext;

		/// <summary>Raised when the application ends (the player quits or starts afresh): what is still open closes.</summary>
		public static event Action Quitting;

		/// <summary>Starts the player afresh, as a new run of the engine: the scene and all its state are gone.</summary>
		public static void Reset() {
			if (Quitting != null) Quitting();
			Quitting = null;
			foreach (GameObject root in roots.ToArray()) root.DestroyNow();
			Action dropped;
			while (posted.TryDequeue(out dropped)) {}
			routines.Clear();
			toStart.Clear();
			started.Clear();
			updaters.Clear();
			toDestroy.Clear();
			Errors.Clear();
			Reports.Clear();
			SceneBuilder = null;
			QuitRequested = loadPending = escapeNext = false;
			Application.reachable = true;
			Time.time = 0f;
			FrameCount = 0;
		}

		/// <summary>Runs an action on the main thread at the start of the next frame.</summary>
		public static void Post(Action action) {
			posted.Enqueue(action);
		}

		internal static void Report(string line) {
			Reports.Add(line);
			System.Console.WriteLine("[" + line + "]");
		}

		internal static void LogError(Exception e) {
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Errors.Add(e.ToString());
			System.Console.Error.WriteLine("[error] " + e);
		}

		/// <summary>Runs one frame of delta seconds.</summary>
		public static void Frame(float delta) {
			Time.deltaTime = delta;
			Time.time += delta;
			FrameCount++;
			escapeUp = escapeNext;
			escapeNext = false;
			Action action;
			while (posted.TryDequeue(out action)) Safe(action);
			foreach (MonoBehaviour b in toStart.ToArray()) {
				if (b.destroyed) toStart.Remove(b);
				else if (b.enabled && b.owner.activeInHierarchy) {
					toStart.Remove(b);
					started.Add(b);
					Call(b, "Start", null, false);
				}
			}
			foreach (MonoBehaviour b in updaters.ToArray()) {
				if (b.destroyed) updaters.Remove(b);
				else if (b.enabled && started.Contains(b) && b.owner.activeInHierarchy) Call(b, "Update", null, false);
			}
			foreach (Routine r in routines.ToArray()) {
				if (r.handle.done) continue;
				if (r.owner.destroyed || !r.owner.owner.activeInHierarchy) Finish(r);
				else if (Ready(r)) Step(r);
			}
			routines.RemoveAll(r => r.handle.done);
			foreach (KeyValuePair<Object, float> item in toDestroy.ToArray()) {
				if (item.Value <= Time.time) {
					toDestroy.Remove(item);
					item.Key.DestroyNow();
				}
			}
			escapeUp = false;
			if (loadPending) {
				loadPending = false;
				foreach (GameObject root in roots.ToArray()) root.DestroyNow();
				routines.Clear();
				toStart.Clear();
				toDestroy.Clear();
				updaters.Clear();
				if (SceneBuilder != null) Safe(SceneBuilder);
			}
		}

		private static void Safe(Action action) {
			try {
				action();
			} catch (Exception e) {
				LogError(e);
			}
		}

		internal static void PressEscape() {
			escapeNext = true;
		}

		internal static void LoadLevel() {
			loadPending = true;
		}

		internal static void ScheduleDestroy(Object obj, float delay) {
			toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		/// <summary>Awakens the behaviours of an object that has become active, then its active children.</summary>
		internal static void Activate(GameObject go) {
			foreach (Component c in go.components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && !b.awoken && !b.destroyed && go.activeInHierarchy) Awake(b);
			}
			foreach (Transform child in go.transform.children.ToArray()) {
				if (child.owner.activeInHierarchy) Activate(child.owner);
			}
		}

		internal static void Awake(MonoBehaviour b) {
			b.awoken = true;
			toStart.Add(b);
			if (Find(b.GetType(), "Update").Length > 0) updaters.Add(b);
			Call(b, "Awake", null, false);
		}

		/// <summary>Sends a message to every awoken behaviour of the active scene.</summary>
		public static void Broadcast(string methodName, object value) {
			foreach (GameObject root in roots.ToArray()) {
				foreach (Component c in root.GetComponentsInChildren(typeof(MonoBehaviour))) {
					if (((MonoBehaviour) c).awoken) Call((MonoBehaviour) c, methodName, value, true);
				}
			}
		}

		private static MethodInfo[] Find(Type type, string name) {
			string key = type.FullName + "." + name;
			MethodInfo[] found;
			if (!methods.TryGetValue(key, out found)) {
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract) list.Add(m);
					}
				}
				found = list.ToArray();
				methods[key] = found;
			}
			return found;
		}

		/// <summary>
		/// Calls the method of that name on the behaviour, as the engine does: the most derived one whose parameter takes the value
		/// (the most specific parameter type first), else one with no parameter. An IEnumerator result is started as a coroutine.
		/// </summary>
		internal static bool Call(MonoBehaviour b, string name, object value, bool withValue) {
			MethodInfo best = null;
			Type bestParameter = null;
			foreach (MethodInfo m in Find(b.GetType(), name)) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) {
					if (best == null) best = m;
					continue;
				}
				if (!withValue) continue;
				Type p = ps[0].ParameterType;
				bool fits = value == null ? !p.IsValueType : p.IsInstanceOfType(value);
				if (fits && (bestParameter == null || bestParameter != p && bestParameter.IsAssignableFrom(p))) {
					best = m;
					bestParameter = p;
				}
			}
			if (best == null) return false;
			try {
				object result = best.Invoke(b, best.GetParameters().Length == 0 ? null : new object[] { value });
				IEnumerator routine = result as IEnumerator;
				if (routine != null) StartCoroutine(b, routine);
			} catch (Exception e) {
				LogError(e);
			}
			return true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (!owner.owner.activeInHierarchy) {
				Debug.Log("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Routine r = new Routine();
			r.owner = owner;
			r.root = routine;
			r.stack.Push(routine);
			routines.Add(r);
			Step(r);
			return r.handle;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine) {
			foreach (Routine r in routines) {
				if (r.owner == owner && (routine == null || r.root == routine)) Finish(r);
			}
		}

		private static void Finish(Routine r) {
			r.handle.done = true;
			r.stack.Clear();
		}

		private static bool Ready(Routine r) {
			if (r.wait is WaitForSeconds) return Time.time >= r.resumeAt && FrameCount > r.frame;
			if (r.wait is Coroutine) return ((Coroutine) r.wait).done;
			if (r.wait is IYield) return !((IYield) r.wait).keepWaiting;
			return FrameCount > r.frame;
		}

		private static void Step(Routine r) {
			while (r.stack.Count > 0) {
				IEnumerator top = r.stack.Peek();
				bool more;
				try {
					more = top.MoveNext();
				} catch (Exception e) {
					LogError(e);
					Finish(r);
					return;
				}
				if (r.handle.done) return;
				if (!more) {
					r.stack.Pop();
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator) {
					r.stack.Push((IEnumerator) yielded);
					continue;
				}
				r.wait = yielded;
				r.frame = FrameCount;
				if (yielded is WaitForSeconds) r.resumeAt = Time.time + ((WaitForSeconds) yielded).seconds;
				return;
			}
			Finish(r);
		}

		/// <summary>Copies an object with its children and components, as Instantiate does; references inside the copied tree point into the copy.</summary>
		internal static GameObject CloneTree(GameObject source) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyObjects(source, map);
			Func<Object, Object> remap = o => {
				Object mapped;
				return !ReferenceEquals(o, null) && map.TryGetValue(o, out mapped) ? mapped : o;
			};
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, remap);
			}
			copy.name = source.name + "(Clone)";
			if (source.activeSelf) {
				copy.SetActive(true);
			}
			return copy;
		}

		private static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(source.name);
			copy.SetActive(false);
			map[source] = copy;
			Transform from = source.transform, to = copy.transform;
			to.localPosition = from.localPosition;
			to.localScale = from.localScale;
			to.localRotation = from.localRotation;
			map[from] = to;
			foreach (Component c in source.components) {
				if (c is Transform || c.destroyed) continue;
				Component added = (Component) Activator.CreateInstance(c.GetType());
				added.gameObject = copy;
				copy.components.Add(added);
				map[c] = added;
			}
			foreach (Transform child in from.children) {
				GameObject childCopy = CopyObjects(child.owner, map);
				childCopy.transform.SetParent(to, false);
				if (child.owner.activeSelf) childCopy.SetActive(true);
			}
			return copy;
		}

		private static void CopyFields(Object source, Object target, Func<Object, Object> remap) {
			for (Type t = source.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					object value = f.GetValue(source);
					object copied;
					if (TryCopy(f.FieldType, value, remap, out copied)) f.SetValue(target, copied);
				}
			}
		}

		/// <summary>Copies a value the engine would serialize: plain values, engine objects (remapped), their arrays and copied lists.</summary>
		private static bool TryCopy(Type type, object value, Func<Object, Object> remap, out object copied) {
			copied = value;
			if (type.IsValueType || type == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(type)) {
				copied = remap((Object) value);
				return true;
			}
			if (value == null) return false;
			if (type.IsArray) {
				System.Array items = (System.Array) ((System.Array) value).Clone();
				for (int i = 0; i < items.Length; i++) {
					object item;
					if (!TryCopy(type.GetElementType(), items.GetValue(i), remap, out item)) return false;
					items.SetValue(item, i);
				}
				copied = items;
				return true;
			}
			if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType && typeof(ICopiedWithObject).IsAssignableFrom(type.GetGenericArguments()[0])) {
				IList list = (IList) Activator.CreateInstance(type);
				foreach (object item in (IList) value) list.Add(item == null ? null : ((ICopiedWithObject) item).CopyWith(remap));
				copied = list;
				return true;
			}
			return false;
		}
	}
}
