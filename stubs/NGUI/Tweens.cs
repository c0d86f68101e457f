// Replacement for NGUI's tweens and for iTween.ValueTo: values moved over time by the frame loop, with their finish events; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }

	public Method method;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();
	private float factor;
	private float direction = 1f;
	private float startTime = -1f;

	/// <summary>The tween of type T on the object, made if there is none, restarted towards its new end over duration seconds.</summary>
	protected static T Begin<T>(GameObject go, float duration) where T : UITweener {
		T tween = go.GetComponent<T>() ?? go.AddComponent<T>();
		tween.duration = duration;
		tween.factor = 0f;
		tween.direction = 1f;
		tween.startTime = -1f;
		tween.enabled = true;
		return tween;
	}

	public void Update() {
		if (startTime < 0f) startTime = Time.time + delay;
		if (Time.time < startTime) return;
		factor += duration > 0f ? direction * Time.deltaTime / duration : direction;
		bool finished = direction > 0f ? factor >= 1f : factor <= 0f;
		if (finished) factor = direction > 0f ? 1f : 0f;
		Sample(factor);
		if (finished) {
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	/// <summary>Sets the tweened value for a point from 0 (from) to 1 (to).</summary>
	protected abstract void Sample(float at);

	public void PlayReverse() {
		direction = -1f;
		startTime = -1f;
		enabled = true;
	}

	public void ResetToBeginning() {
		factor = direction > 0f ? 0f : 1f;
		startTime = -1f;
		Sample(factor);
	}

	public void SetOnFinished(EventDelegate.Callback callback) {
		EventDelegate.Set(onFinished, callback);
	}

	public abstract void SetStartToCurrentValue();
}

public class TweenAlpha : UITweener {
	public float from = 1f;
	public float to = 1f;

	private UIRect Rect() {
		return (UIRect) GetComponent(typeof(UIRect));
	}

	protected override void Sample(float at) {
		UIRect rect = Rect();
		if (rect != null) rect.alpha = Mathf.Lerp(from, to, at);
	}

	public override void SetStartToCurrentValue() {
		UIRect rect = Rect();
		from = rect != null ? rect.alpha : 1f;
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha) {
		TweenAlpha tween = Begin<TweenAlpha>(go, duration);
		tween.SetStartToCurrentValue();
		tween.to = alpha;
		return tween;
	}
}

public class TweenColor : UITweener {
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void Sample(float at) {
		UIWidget widget = (UIWidget) GetComponent(typeof(UIWidget));
		if (widget != null) widget.color = Color.Lerp(from, to, at);
	}

	public override void SetStartToCurrentValue() {
		UIWidget widget = (UIWidget) GetComponent(typeof(UIWidget));
		from = widget != null ? widget.color : Color.white;
	}

	public static TweenColor Begin(GameObject go, float duration, Color color) {
		TweenColor tween = Begin<TweenColor>(go, duration);
		tween.SetStartToCurrentValue();
		tween.to = color;
		return tween;
	}
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float at) {
		transform.localPosition = Vector3.Lerp(from, to, at);
	}

	public override void SetStartToCurrentValue() {
		from = transform.localPosition;
	}

	public static TweenPosition Begin(GameObject go, float duration, Vector3 position) {
		TweenPosition tween = Begin<TweenPosition>(go, duration);
		tween.SetStartToCurrentValue();
		tween.to = position;
		return tween;
	}
}

public class TweenRotation : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float at) {
		Vector3 angles = Vector3.Lerp(from, to, at);
		transform.localRotation = Quaternion.Euler(angles.x, angles.y, angles.z);
	}

	public override void SetStartToCurrentValue() {
		from = transform.localRotation.eulerAngles;
	}

	public static TweenRotation Begin(GameObject go, float duration, Quaternion rotation) {
		TweenRotation tween = Begin<TweenRotation>(go, duration);
		tween.SetStartToCurrentValue();
		tween.to = rotation.eulerAngles;
		return tween;
	}
}

public class TweenScale : UITweener {
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void Sample(float at) {
		transform.localScale = Vector3.Lerp(from, to, at);
	}

	public override void SetStartToCurrentValue() {
		from = transform.localScale;
	}

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale) {
		TweenScale tween = Begin<TweenScale>(go, duration);
		tween.SetStartToCurrentValue();
		tween.to = scale;
		return tween;
	}
}

/// <summary>iTween's value tween: sends the value to the onUpdate method of the object each frame, then oncomplete.</summary>
public class iTween : MonoBehaviour {
	private float from, to, time, delay, elapsed;
	private string onUpdate, onComplete;

	public static void ValueTo(GameObject target, Hashtable args) {
		iTween tween = (iTween) target.AddComponent(typeof(iTween));
		tween.from = Number(args["from"]);
		tween.to = Number(args["to"]);
		tween.time = args.ContainsKey("time") ? Number(args["time"]) : 1f;
		tween.delay = Number(args["delay"]);
		tween.onUpdate = args["onUpdate"] as string ?? args["onupdate"] as string;
		tween.onComplete = args["oncomplete"] as string ?? args["onComplete"] as string;
	}

	private static float Number(object value) {
		return value == null ? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
	}

	public static void Stop(GameObject target) {
		foreach (Component c in target.GetComponents(typeof(iTween))) Destroy(c);
	}

	public void Update() {
		elapsed += Time.deltaTime;
		if (elapsed < delay) return;
		float at = time > 0f ? Mathf.Clamp01((elapsed - delay) / time) : 1f;
		if (onUpdate != null) gameObject.SendMessage(onUpdate, from + (to - from) * at);
		if (at >= 1f) {
			enabled = false;
			Destroy(this);
			if (onComplete != null) gameObject.SendMessage(onComplete);
		}
	}
}
