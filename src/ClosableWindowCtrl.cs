/*
 * Base for popup windows that animate in and out. show activates the window, resets its scale and
 * alpha, and sends the options through setOptions. It then tweens in with a bounce, and the tween
 * components are destroyed when the scale tween ends. close tweens out; when the fade ends, _close
 * fires "onClose", deactivates the window and destroys it unless the options mark it as a
 * singleton.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class ClosableWindowCtrl : MonoEventDispatcher
{
	 /// <summary>
	 /// Defaults to an empty table so _close can read "singleton" even when setOptions was never
	 /// called.
	 /// </summary>
	 [HideInInspector]
	 public Hashtable _options = new Hashtable();
	
	 private TweenScale _tweenScale = null;
	
	 private TweenAlpha _tweenAlpha = null;
	
	 [HideInInspector]
	 public GameObject mask = null;
	
	 public virtual void  onClickAndroidBack ()
	 {
		 close();
	 }
	
	 public virtual void  onClickBtnClose ()
	 {
		 close();
	 }
	 
	 public virtual void  close ()
	 {
		// Unity's overloaded equality treats a destroyed component as null, so calling close on an
		// already destroyed window does nothing.
		if (this ==  null) return;
		 
		_tweenScale = TweenScale.Begin(this.gameObject, 0.3f, new Vector3(1.5f, 1.5f, 1.5f));
		_tweenScale.@from = new Vector3(1, 1, 1);
		_tweenScale.method = UITweener.Method.EaseOut;
		
		_tweenAlpha = TweenAlpha.Begin(this.gameObject, 0.2f, 0f);
		_tweenAlpha.@from = 1;
		_tweenAlpha.method = UITweener.Method.EaseOut;
		// Completion hangs on the 0.2 s fade, not the 0.3 s scale, so _close removes the scale
		// tween before it reaches 1.5.
		_tweenAlpha.SetOnFinished(new EventDelegate.Callback(_close));
     }
	 
	 
	 private void _close () {
		this._onTweenFinish();
		this.fireEvent("onClose");
		this.gameObject.SetActive(false);
		// Any non-null "singleton" entry keeps the window only deactivated; otherwise it is
		// destroyed.
		if (RuntimeServices.EqualityOperator(_options["singleton"], null))
		    GameObject.Destroy(this.gameObject);
     }
	 
	 public virtual void  setOptions (object options)
	 {
		 this._options = options as Hashtable;
	 }
	
	 public virtual void  show (Hashtable options)
	 {
		 
		 this.gameObject.SetActive(true);
		 
		 this.gameObject.transform.localScale = new Vector3(1, 1, 1);

		 ((UIRect) gameObject.GetComponent(typeof(UIRect))).alpha = 1;
		 
		 // SendMessage reaches every component on this object that has a setOptions method, not
		 // only this class.
		 this.gameObject.SendMessage("setOptions", options);
		 
		 _tweenScale = TweenScale.Begin(this.gameObject, 0.5f, new Vector3(0.9f, 0.9f, 0.9f));
         _tweenScale.@from = new Vector3(1.5f, 1.5f, 1.5f);
		 _tweenScale.method = UITweener.Method.BounceIn;
		
		 _tweenAlpha = TweenAlpha.Begin(this.gameObject, 0.2f, 1f);
		 _tweenAlpha.@from = 0;
		 _tweenAlpha.method = UITweener.Method.EaseInOut;
		 _tweenScale.SetOnFinished(new EventDelegate.Callback(_onTweenFinish));
		 
	 }
	 
	
	 void  _onTweenFinish ()
	 {
		 UnityEngine.Object.Destroy(_tweenScale);
		 UnityEngine.Object.Destroy(_tweenAlpha);
	 }
	 
	 public virtual void updateDepth (int depth) {
		 ((UIPanel) gameObject.GetComponent(typeof(UIPanel))).depth = depth; 
	 }
}
