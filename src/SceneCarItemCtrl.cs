/*
 * Drives a car sprite along a path of waypoints separated by '>'. Each waypoint begins with a
 * two-letter area code, and its position is read from character 2 on. renderCar sizes the texture
 * from the configuration's "WxH" string and stores the path. Each animCar call tweens one segment
 * and registers animCar as that tween's finish handler, so the calls chain until the last
 * waypoint. The car is then destroyed when hiding is on, or the stored callback is invoked.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using Array = UnityScript.Lang.Array;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class SceneCarItemCtrl : ScrollWidgetCtrl
{
	 private Hashtable _conf = null;
	 private String _path = null;
	 private bool _hide = true;
	 private bool _user = false;
	 private ICallable _callback = null;
	 /// <summary>
	 /// Index of the waypoint the next segment starts from.
	 /// </summary>
	 private int index = 0;
	 /// <summary>
	 /// Counts the fade-in once; resetPath does not clear it, so a reset path starts without fading
	 /// in again.
	 /// </summary>
	 private int start = 0;
	 
	 public virtual void  renderCar (Hashtable carConf, String path)
	 {
		 this._conf = carConf;
		 this._path = path;
		 Array size = new Array(((carConf["C"] as Hashtable)["sz"] as String).Split(new char[]{"x"[0]}));
		 ((UITexture) gameObject.GetComponent(typeof(UITexture))).width = UnityBuiltins.parseInt((size[0] as String));
		 ((UITexture) gameObject.GetComponent(typeof(UITexture))).height = UnityBuiltins.parseInt((size[1] as String));
		 
	 }
	 
	 public virtual void  animCar (ICallable callback)
	 {
		 // Only the call at index 0 stores the callback, so the chained calls from the tween keep
		 // the original.
		 if (index == 0)
             _callback = callback;
		 Array _pathArr = new Array(_path.Split(new char[]{">"[0]}));
		 // A path of 3 waypoints runs segments from index 0 and 1; the third call finishes.
		 if (index < (_pathArr.length - 1))
		 {
		     System.String _currentArea = ((_pathArr[index]) as System.String).Substring(0, 2);
				// Right-hand codes reuse the left-hand thumbnail mirrored horizontally. Other
				// codes leave flip and thumbnail unchanged.
				switch (_currentArea)
				{
					case "tr": 
						((UITexture) gameObject.GetComponent(typeof(UITexture))).flip = UIBasicSprite.Flip.Horizontally;
						((ThumbCtrl) gameObject.GetComponent(typeof(ThumbCtrl))).setUrl(Util.getThumb(_conf, "tl"));
						break;
					
					case "tl": 
						((UITexture) gameObject.GetComponent(typeof(UITexture))).flip = UIBasicSprite.Flip.Nothing;
						((ThumbCtrl) gameObject.GetComponent(typeof(ThumbCtrl))).setUrl(Util.getThumb(_conf, "tl"));
						break;
					
					case "br": 
						((UITexture) gameObject.GetComponent(typeof(UITexture))).flip = UIBasicSprite.Flip.Horizontally;
						((ThumbCtrl) gameObject.GetComponent(typeof(ThumbCtrl))).setUrl(Util.getThumb(_conf, "bl"));
						break;
					
					case "bl": 
						((UITexture) gameObject.GetComponent(typeof(UITexture))).flip = UIBasicSprite.Flip.Nothing;
						((ThumbCtrl) gameObject.GetComponent(typeof(ThumbCtrl))).setUrl(Util.getThumb(_conf, "bl"));
						break;
					
				}
			  float _duration;
			  float _alphaTime = 0.7f;
			  Vector3 _from = Util.parseVector3((_pathArr[index] as String), 2);
			  Vector3 _to = Util.parseVector3((_pathArr[(index + 1)] as String), 2);
			  int speedFactor = 100;
			  if (_user) speedFactor = 300;
			  
			  // Example: a distance of 300 takes 3 s at the normal speed factor of 100, and 1 s
			  // for a user car at 300.
			  _duration = Vector3.Distance(_from, _to) / speedFactor;
			    
			  TweenPosition _tweenPosition = TweenPosition.Begin(this.gameObject, _duration, _to);
    		  _tweenPosition.@from = _from;
			  _tweenPosition.method = UITweener.Method.Linear;
			  if (start == 0)
			  {
					TweenAlpha _alpha = TweenAlpha.Begin(this.gameObject, _alphaTime, 1f);
					_alpha.method = UITweener.Method.EaseOut;
					_alpha.from = 0;
					start++;
			  }
			  else if (index == (_pathArr.length - 2) && _hide)
			  {
					TweenAlpha _alpha = TweenAlpha.Begin(this.gameObject, _alphaTime, 0f);
					_alpha.method = UITweener.Method.EaseOut;
					_alpha.from = 1;
					// The delay makes the fade end with the movement: a 3 s segment starts fading
					// at 2.3 s.
					_alpha.delay = _duration - _alphaTime;
			  }
			  
			  EventDelegate _callBack = new EventDelegate();
			  _callBack.target = this;
			  _callBack.methodName = "animCar";
			  // Set replaces any earlier handler on this tween, so animCar is queued only once per
			  // segment.
			  EventDelegate.Set(_tweenPosition.onFinished, _callBack);
			  index++;
		 }
		 
		 else if (_hide) destroyCar();
		 
		 else _callback.Call(new object[0]);
	 }
	 
	 public virtual void  setHide (bool state)
	 {
	     this._hide = state;
	 }
	 
	 public virtual void  setUser (bool state)
	 {
	     this._user = state;
	 }
	 
	 public virtual void  resetPath (String path)
	 {
		 this._path = path;
		 // The next animCar call begins the new path from its first waypoint and stores a new
		 // callback.
		 this.index = 0;
	 }
	 
	 public virtual void  hideUserCar ()
	 {
		 TweenAlpha _alpha = TweenAlpha.Begin(this.gameObject, 0.7f, 0f);
		 _alpha.method = UITweener.Method.EaseOut;
		 _alpha.from = 1;
		 
		 EventDelegate _callBack = new EventDelegate();
		 _callBack.target = this;
		 _callBack.methodName = "destroyCar";
		 EventDelegate.Set(_alpha.onFinished, _callBack);
	 }
	 
	 void  destroyCar ()
	 {
		 Destroy(this.gameObject);
	 }
}
