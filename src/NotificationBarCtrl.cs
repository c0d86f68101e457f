/*
 * Shows one message with an icon on a label that slides in from 100 units above while fading in,
 * then hides it and plays any queued messages one after another. show sets the text and icon, runs
 * tweenIn and hands hide to Util.lazyExec under the key "notification_hide" with 3f. hide reverses
 * the tweens, then either takes the oldest queued Hashtable and hands show for it to
 * Util.lazyExec, or destroys the whole object. addMessage only queues a message, so show has to be
 * called once for the chain to start.
 */
using System.Collections;
using System;
using System.Linq;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class NotificationBarCtrl : MonoBehaviour
{
	public UILabel messageBar;
	public UnityScript.Lang.Array messageQueue;
	public UISprite Icon;
	private Vector3 targetPosition;
	
	public virtual void Awake()
	{
		// The label's position in the scene is the rest position, and both tweens end there, so
		// Awake must run before any show.
		this.targetPosition = this.messageBar.gameObject.transform.localPosition;
	}

	public virtual void show(Hashtable options)
	{
		this.messageBar.text = options["msg"] as string;
		// A missing or null "icon" entry falls back to the "icon-notify" sprite.
		if (options["icon"] != null)
		{
			this.Icon.spriteName = options["icon"] as string;
		}
		else
		{
			this.Icon.spriteName = "icon-notify";
		}
		this.tweenIn();
		Util.lazyExec("notification_hide", 3f, new CallableAction(delegate () {
			this.hide();
		}), this);
	}

	public virtual void addMessage(Hashtable options)
	{
		if (this.messageQueue == null)
		{
			this.messageQueue = new UnityScript.Lang.Array();
		}
		this.messageQueue.Add(options);
	}

	private void tweenIn()
	{
		var positionTween = TweenPosition.Begin(this.messageBar.gameObject, 0.5f, this.targetPosition);
		// The slide starts 100 units above the rest position, for example a rest y of 0 starts at
		// y 100.
		positionTween.from = this.targetPosition + new Vector3(0, 100, 0);
		positionTween.method = UITweener.Method.EaseIn;
		var alphaTween = TweenAlpha.Begin(this.messageBar.gameObject, 0.5f, 1f);
		alphaTween.from = 0;
		alphaTween.method = UITweener.Method.EaseIn;
	}

	private void tweenOut()
	{
		// Every UITweener on the label plays backwards, including the position and alpha tweens
		// added by tweenIn, so the label slides up and fades out.
		foreach (UITweener component in this.messageBar.gameObject.GetComponents(typeof(UITweener)))
		{
			component.PlayReverse();
		}
	}

	private void hide()
	{
		Hashtable message = null;
		this.tweenOut();
		// The queue stays null until addMessage is first called.
		if (this.messageQueue != null && this.messageQueue.Count > 0)
		{
			message = this.messageQueue[0] as Hashtable;
			// Index 0 is the oldest message, so messages play in the order they were added.
			this.messageQueue.RemoveAt(0);
			Util.lazyExec("next_notification", 0.5f, new CallableAction(delegate () {
				this.show(message);
			}), this);
		}
		else
		{
			// The object is destroyed with a 1f delay instead of at once.
			UnityEngine.Object.Destroy(this.gameObject, 1f);
		}
	}
}
