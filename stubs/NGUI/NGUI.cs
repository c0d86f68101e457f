// Replacement for the NGUI toolkit's widgets and events (labels, inputs, buttons, sliders, toggles, panels, tables, EventDelegate): keeps their state and runs their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>A call to a method of a behaviour, by name (private methods too), or to a callback.</summary>
public class EventDelegate : ICopiedWithObject {
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName;
	private Callback mCallback;

	public EventDelegate() {}

	public EventDelegate(Callback call) {
		mCallback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName) {
		this.target = target;
		this.methodName = methodName;
	}

	public bool Execute() {
		if (mCallback != null) {
			Object owner = mCallback.Target as Object;
			if (!ReferenceEquals(owner, null) && owner == null) return false;
			mCallback();
			return true;
		}
		if (target == null || string.IsNullOrEmpty(methodName)) return false;
		for (Type t = target.GetType(); t != null; t = t.BaseType) {
			MethodInfo m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (m != null) {
				m.Invoke(target, null);
				return true;
			}
		}
		return false;
	}

	public static void Execute(List<EventDelegate> list) {
		if (list == null) return;
		foreach (EventDelegate d in list.ToArray()) d.Execute();
	}

	public static EventDelegate Set(List<EventDelegate> list, Callback callback) {
		EventDelegate d = new EventDelegate(callback);
		Set(list, d);
		return d;
	}

	public static void Set(List<EventDelegate> list, EventDelegate del) {
		list.Clear();
		list.Add(del);
	}

	object ICopiedWithObject.CopyWith(Func<Object, Object> remap) {
		EventDelegate copy = new EventDelegate((MonoBehaviour) remap(target), methodName);
		Object owner = mCallback == null ? null : mCallback.Target as Object;
		copy.mCallback = ReferenceEquals(owner, null) ? mCallback : (Callback) Delegate.CreateDelegate(typeof(Callback), remap(owner), mCallback.Method);
		return copy;
	}
}

public static class NGUITools {
	public static float soundVolume = 1f;

	public static void DestroyImmediate(Object obj) {
		Object.DestroyImmediate(obj);
	}
}

public abstract class UIRect : MonoBehaviour {
	public class AnchorPoint {
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }

	/// <summary>Whether a player could see the component: neither it nor anything above it is faded out.</summary>
	internal static bool Seen(Component c) {
		for (Transform t = c.transform; t != null; t = t.parent) {
			foreach (Component rect in t.gameObject.GetComponents(typeof(UIRect)))
				if (((UIRect) rect).alpha < 0.01f) return false;
		}
		return true;
	}
}

public class UIWidget : UIRect {
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	public Color color = Color.white;
	public int depth;
	public int width = 100;
	public int height = 100;

	public override float alpha {
		get { return color.a; }
		set { color.a = value; }
	}

	public virtual Texture mainTexture { get; set; }
	public virtual Material material { get; set; }
}

public class UILabel : UIWidget {
	private static readonly Regex codes = new Regex(@"\[([0-9a-fA-F]{6}|-|/?[bisuc]|sub|sup|/sub|/sup)\]");

	[SerializeField]
	private string mText = "";

	public string text {
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>The text as shown: without its colour and style codes, its lines joined by " / ".</summary>
	internal override string Describe() {
		if (!Seen(this)) return null;
		string shown = string.Join(" / ", codes.Replace(mText, "").Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0));
		return shown.Length == 0 ? null : "\"" + shown + "\"";
	}
}

public class UIBasicSprite : UIWidget {
	public enum Flip { Nothing, Horizontally, Vertically, Both }

	public Flip flip;
	public float fillAmount = 1f;
}

public class UISprite : UIBasicSprite {
	public string spriteName;

	/// <summary>What the code set on the sprite: its image, its width unless the default, how much of it is filled.</summary>
	internal override string Describe() {
		if (!Seen(this)) return null;
		List<string> shown = new List<string>();
		if (!string.IsNullOrEmpty(spriteName)) shown.Add("sprite " + spriteName);
		if (width != 100) shown.Add("width " + width);
		if (fillAmount < 1f) shown.Add("fill " + fillAmount.ToString("0.##", CultureInfo.InvariantCulture));
		return shown.Count == 0 ? null : "[" + string.Join(", ", shown) + "]";
	}
}

public class UITexture : UIBasicSprite {
	public Rect uvRect = new Rect(0, 0, 1, 1);

	/// <summary>The image shown, from the texture or from its part of an atlas; nothing while the texture is turned edge-on.</summary>
	internal override string Describe() {
		float turned = transform.localRotation.eulerAngles.y % 180f;
		if (!Seen(this) || Math.Abs(turned - 90f) < 1f) return null;
		Texture2D shown = mainTexture as Texture2D;
		Texture2D atlas = material == null ? null : material.mainTexture as Texture2D;
		if (atlas != null && atlas.packed != null) {
			int at = Array.FindIndex(atlas.packedRects, r => r.x == uvRect.x && r.y == uvRect.y && r.width == uvRect.width && r.height == uvRect.height);
			shown = at < 0 ? null : atlas.packed[at];
		}
		return shown == null || shown.source == null ? null : "[image " + shown.source + "]";
	}
}

public class UIPanel : UIRect {
	public int depth;
	[SerializeField]
	private float mAlpha = 1f;
	public float width = Screen.width;
	public float height = Screen.height;

	public override float alpha {
		get { return mAlpha; }
		set { mAlpha = value; }
	}

	public void SetRect(float x, float y, float width, float height) {
		transform.localPosition = new Vector3(x, y, 0);
		this.width = width;
		this.height = height;
	}
}

public class UIInput : MonoBehaviour {
	[SerializeField]
	private string mValue = "";

	public string value {
		get { return mValue; }
		set { mValue = value ?? ""; }
	}

	public string text {
		get { return value; }
		set { this.value = value; }
	}

	internal override string Describe() {
		if (!UIRect.Seen(this)) return null;
		return "[input \"" + mValue + "\"]";
	}

	internal override string Typed(string text) {
		value = text;
		return "";
	}
}

public class UIButtonColor : MonoBehaviour {
	public enum State { Normal, Hover, Pressed, Disabled }

	public State state;

	public void SetState(State state, bool instant) {
		this.state = state;
	}
}

public class UIButton : UIButtonColor {
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string normalSprite;
	[SerializeField]
	private bool mEnabled = true;

	public bool isEnabled {
		get { return mEnabled; }
		set { mEnabled = value; }
	}

	/// <summary>A button that calls something; one that calls nothing is only decoration.</summary>
	internal override string Describe() {
		if (onClick.Count == 0 || !UIRect.Seen(this)) return null;
		return mEnabled ? "[button]" : "[button, disabled]";
	}

	internal override string Clicked() {
		if (!mEnabled) return "the button is disabled";
		EventDelegate.Execute(onClick);
		return "";
	}
}

public class UIProgressBar : MonoBehaviour {
	public int numberOfSteps;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField]
	private float mValue = 1f;

	/// <summary>The value from 0 to 1, on one of the steps when there are steps; a change runs onChange.</summary>
	public float value {
		get { return mValue; }
		set {
			float v = Mathf.Clamp01(value);
			if (numberOfSteps > 1) v = (float) Math.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (v == mValue) return;
			mValue = v;
			EventDelegate.Execute(onChange);
		}
	}
}

public class UISlider : UIProgressBar {
	public float sliderValue {
		get { return value; }
		set { this.value = value; }
	}

	internal override string Describe() {
		if (!UIRect.Seen(this)) return null;
		return "[slider " + value.ToString("0.###", CultureInfo.InvariantCulture) + "]";
	}

	internal override string Slid(float value) {
		this.value = value;
		return "";
	}
}

public class UIToggle : MonoBehaviour {
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField]
	private bool mIsActive;

	/// <summary>Whether it is ticked; a change runs onChange.</summary>
	public bool value {
		get { return mIsActive; }
		set {
			if (mIsActive == value) return;
			mIsActive = value;
			EventDelegate.Execute(onChange);
		}
	}

	internal override string Describe() {
		if (!UIRect.Seen(this)) return null;
		return mIsActive ? "[toggle on]" : "[toggle off]";
	}

	internal override string Clicked() {
		value = !value;
		return "";
	}
}

public class UIScrollView : MonoBehaviour {
	public UIWidget.Pivot contentPivot;

	public void ResetPosition() {
		transform.localPosition = Vector3.zero;
	}
}

/// <summary>Lays its active children out in a column, each below the one before.</summary>
public class UITable : MonoBehaviour {
	public int padding;

	public void Reposition() {
		float y = 0;
		foreach (Transform child in transform) {
			if (!child.gameObject.activeSelf) continue;
			child.localPosition = new Vector3(child.localPosition.x, -y, child.localPosition.z);
			UIWidget widget = (UIWidget) child.gameObject.GetComponent(typeof(UIWidget));
			y += (widget != null ? widget.height : 0) + padding;
		}
	}
}
