// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform, MonoBehaviour): a plain stand-in with no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute {}

	public class MissingReferenceException : Exception {
		public MissingReferenceException(string message) : base(message) {}
	}

	/// <summary>The base of engine objects: a destroyed object compares equal to null, as in the engine.</summary>
	public class Object {
		private string _name = "";
		internal bool destroyed;

		public virtual string name {
			get { return _name; }
			set { _name = value; }
		}

		public static bool operator ==(Object a, Object b) {
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		public static implicit operator bool(Object o) {
			return !IsNull(o);
		}

		private static bool IsNull(Object o) {
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public override bool Equals(object other) {
			if (other == null) return destroyed;
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() {
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString() {
			return name + " (" + GetType().Name + ")";
		}

		internal void CheckAlive() {
			if (destroyed) throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
		}

		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj) {
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float delay) {
			if (obj) Player.ScheduleDestroy(obj, delay);
		}

		public static void DestroyImmediate(Object obj) {
			if (obj) obj.DestroyNow();
		}

		internal virtual void DestroyNow() {
			destroyed = true;
		}

		public static T Instantiate<T>(T original) where T : Object {
			original.CheckAlive();
			return (T) original.Clone();
		}

		internal virtual Object Clone() {
			Object copy = (Object) MemberwiseClone();
			copy._name = _name + "(Clone)";
			return copy;
		}
	}

	/// <summary>An object of the scene: a name, an active flag, a transform and components.</summary>
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		private readonly Transform _transform;
		private bool _active = true;

		public GameObject() : this("New Game Object") {}

		public GameObject(string name) {
			this.name = name;
			_transform = new Transform();
			_transform.gameObject = this;
			components.Add(_transform);
			Player.roots.Add(this);
		}

		public Transform transform {
			get { CheckAlive(); return _transform; }
		}

		public GameObject gameObject {
			get { return this; }
		}

		public bool activeSelf {
			get { return _active; }
		}

		public bool activeInHierarchy {
			get { return !destroyed && _active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			CheckAlive();
			if (_active == value) return;
			_active = value;
			// Only switching on reaches Player here, and switching off just clears the flag,
			// whereas Unity sends OnDisable to the object's enabled behaviours.
			if (value && activeInHierarchy) Player.Activate(this);
		}

		public Component AddComponent(Type type) {
			CheckAlive();
			Component component = (Component) Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			if (activeInHierarchy && component is MonoBehaviour) Player.Awake((MonoBehaviour) component);
			return component;
		}

		public T AddComponent<T>() where T : Component {
			return (T) AddComponent(typeof(T));
		}

		public Component GetComponent(Type type) {
			CheckAlive();
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component {
			return (T) GetComponent(typeof(T));
		}

		public Component GetComponent(string type) {
			CheckAlive();
			foreach (Component c in components) if (c.GetType().Name == type && !c.destroyed) return c;
			return null;
		}

		public Component[] GetComponents(Type type) {
			CheckAlive();
			return components.FindAll(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
		}

		/// <summary>Components of the type on this object and its active descendants.</summary>
		public Component[] GetComponentsInChildren(Type type) {
			List<Component> found = new List<Component>();
			CollectInChildren(type, found);
			return found.ToArray();
		}

		private void CollectInChildren(Type type, List<Component> found) {
			if (!activeInHierarchy) return;
			found.AddRange(GetComponents(type));
			foreach (Transform child in _transform.children.ToArray()) child.gameObject.CollectInChildren(type, found);
		}

		/// <summary>The first component of the type on this object or an active ancestor.</summary>
		public Component GetComponentInParent(Type type) {
			for (Transform t = transform; t != null; t = t.parent) {
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}

		public T GetComponentInParent<T>() where T : Component {
			return (T) GetComponentInParent(typeof(T));
		}

		public void SendMessage(string methodName) {
			SendMessage(methodName, null);
		}

		/// <summary>Calls the method of that name on every behaviour of this object, if the object is active.</summary>
		public void SendMessage(string methodName, object value) {
			CheckAlive();
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in components.ToArray()) {
				MonoBehaviour behaviour = c as MonoBehaviour;
				if (behaviour == null || c.destroyed) continue;
				received |= Player.Call(behaviour, methodName, value, true);
			}
			if (!received) Debug.Log("SendMessage " + methodName + " has no receiver on " + name);
		}

		/// <summary>The first active object of the scene with that name.</summary>
		public static GameObject Find(string name) {
			// This compares whole names only, so a path such as "Panel/Button" finds nothing
			// unless one object carries that exact name, whereas Unity's GameObject.Find walks
			// such a path through the hierarchy.
			foreach (GameObject root in Player.roots.ToArray()) {
				GameObject found = root.FindActive(name);
				if (found != null) return found;
			}
			return null;
		}

		private GameObject FindActive(string wanted) {
			if (!activeInHierarchy) return null;
			if (name == wanted) return this;
			foreach (Transform child in _transform.children) {
				GameObject found = child.gameObject.FindActive(wanted);
				if (found != null) return found;
			}
			return null;
		}

		internal override void DestroyNow() {
			if (destroyed) return;
			foreach (Component c in components.ToArray()) c.DestroyNow();
			foreach (Transform child in _transform.children.ToArray()) child.gameObject.DestroyNow();
			_transform.SetParent(null, false);
			Player.roots.Remove(this);
			destroyed = true;
		}

		internal override Object Clone() {
			return Player.CloneTree(this);
		}
	}

	public class Component : Object {
		private GameObject _gameObject;

		public GameObject gameObject {
			get { CheckAlive(); return _gameObject; }
			internal set { _gameObject = value; }
		}

		internal GameObject owner {
			get { return _gameObject; }
		}

		public Transform transform {
			get { return gameObject.transform; }
		}

		public override string name {
			get { return _gameObject == null ? "" : _gameObject.name; }
			set { gameObject.name = value; }
		}

		public Component GetComponent(Type type) {
			return gameObject.GetComponent(type);
		}

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(string type) {
			return gameObject.GetComponent(type);
		}

		public Component GetComponentInParent(Type type) {
			return gameObject.GetComponentInParent(type);
		}

		public T GetComponentInParent<T>() where T : Component {
			return gameObject.GetComponentInParent<T>();
		}

		public Component[] GetComponentsInChildren(Type type) {
			return gameObject.GetComponentsInChildren(type);
		}

		public void SendMessage(string methodName, object value) {
			gameObject.SendMessage(methodName, value);
		}

		internal override void DestroyNow() {
			if (destroyed) return;
			MonoBehaviour behaviour = this as MonoBehaviour;
			if (behaviour != null && behaviour.awoken) Player.Call(behaviour, "OnDestroy", null, false);
			destroyed = true;
			if (_gameObject != null) _gameObject.components.Remove(this);
		}

		internal override Object Clone() {
			GameObject copy = (GameObject) Player.CloneTree(gameObject);
			return copy.components[gameObject.components.IndexOf(this)];
		}

		/// <summary>What this component shows on the text screen, or null.</summary>
		internal virtual string Describe() {
			return null;
		}

		/// <summary>A touch on this component (the click command): null if it takes none, else what it prints.</summary>
		internal virtual string Clicked() {
			return null;
		}

		/// <summary>Text typed into this component (the type command): null if it takes none.</summary>
		internal virtual string Typed(string text) {
			return null;
		}

		/// <summary>A slider moved to a value (the slide command): null if it is no slider.</summary>
		internal virtual string Slid(float value) {
			return null;
		}
	}

	public class Transform : Component, IEnumerable {
		internal readonly List<Transform> children = new List<Transform>();
		private Transform _parent;
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);
		public Quaternion localRotation = Quaternion.identity;

		public Transform parent {
			get { return _parent; }
			set { SetParent(value, true); }
		}

		internal void SetParent(Transform value, bool activate) {
			if (_parent == value) return;
			if (_parent != null) _parent.children.Remove(this);
			else Player.roots.Remove(owner);
			_parent = value;
			if (value != null) value.children.Add(this);
			else if (!owner.destroyed) Player.roots.Add(owner);
			if (activate && owner.activeInHierarchy) Player.Activate(owner);
		}

		public Vector3 localEulerAngles {
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 position {
			// This adds the parent's position only and ignores the parent's rotation and scale,
			// which Unity applies: with a parent at (1,0,0) scaled by 2, a local (1,0,0) gives
			// (2,0,0) here but (3,0,0) in Unity, and the setter inverts only the addition.
			get { return _parent == null ? localPosition : _parent.position + localPosition; }
			set { localPosition = _parent == null ? value : value - _parent.position; }
		}

		public int childCount {
			get { return children.Count; }
		}

		public Transform GetChild(int index) {
			// An index out of range throws the list's ArgumentOutOfRangeException, whereas Unity
			// throws its own exception for a child out of bounds.
			return children[index];
		}

		/// <summary>The descendant at a path of child names such as "Cards/Card1".</summary>
		public Transform Find(string path) {
			Transform current = this;
			foreach (string part in path.Split('/')) {
				current = current.children.Find(c => c.name == part);
				if (current == null) return null;
			}
			return current;
		}

		public IEnumerator GetEnumerator() {
			return children.ToArray().GetEnumerator();
		}
	}

	public class Behaviour : Component {
		/// <summary>
		/// This is a plain field, so changing it calls no OnEnable or OnDisable, which setting
		/// Unity's enabled property does.
		/// </summary>
		public bool enabled = true;
	}

	public sealed class Coroutine {
		internal bool done;
	}

	public class WaitForSeconds {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	/// <summary>A scripted behaviour: the engine calls Awake, Start, Update and OnDestroy by name.</summary>
	public class MonoBehaviour : Behaviour {
		internal bool awoken;

		public Coroutine StartCoroutine(IEnumerator routine) {
			return Player.StartCoroutine(this, routine);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine) {
			return StartCoroutine(routine);
		}

		public void StopCoroutine(IEnumerator routine) {
			Player.StopCoroutines(this, routine);
		}

		/// <summary>Stops only coroutines started by name, which this code never does.</summary>
		public void StopCoroutine(string methodName) {
		}

		public void StopAllCoroutines() {
			Player.StopCoroutines(this, null);
		}
	}
}
