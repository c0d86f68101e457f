/*
 * Moves a scene sprite along a path of points, one linear tween per segment, and chains each
 * tween's finish back into animateItem until the last point is reached. renderItem must run before
 * animateItem, because it stores the config and path that animateItem reads. At each segment, the
 * first two characters of the starting point choose a plain or horizontally flipped corner
 * thumbnail. When no segment is left, the stored callback runs, or the object is destroyed if
 * there is none.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;
using Boo.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class CitySceneItemCtrl : ScrollWidgetCtrl
{
	private Hashtable _conf;
	private string _path;
	private ICallable _callback;
	private int _index;
	private int _start;
	/// <summary>
	/// Divisor for segment distance. Only a positive speed from renderItem replaces it, so zero or
	/// negative values keep the default of 100.
	/// </summary>
	private float _speed = 100;
	
	public virtual void renderItem(Hashtable itemConf, string path, float speed, string atlas_name)
	{
		if(speed>0) _speed = speed;
		_conf = itemConf; _path = path;
		// Sizes the texture from the config's "sz" value; for example "64x32" gives a width of 64
		// and a height of 32.
		Array sz = (((Hashtable) itemConf["C"])["sz"] as string).Split("x"[0]);
		(this.gameObject.GetComponent(typeof(UITexture)) as UITexture).width = UnityBuiltins.parseInt(sz[0] as string);
		(this.gameObject.GetComponent(typeof(UITexture)) as UITexture).height = UnityBuiltins.parseInt(sz[1] as string);
		
		ThumbCtrl ctrl = (ThumbCtrl) this.gameObject.GetComponent(typeof(ThumbCtrl));
		ctrl.atlas_name = atlas_name;
	}

	public virtual void animateItem(ICallable callback)
	{
		// Later calls arrive from the tween's finish event, so only the callback given while
		// _index is 0 is kept.
		if(_index == 0) _callback = callback;
		
		Array parts = _path.Split(">"[0]);
		// A path of n points has n-1 segments, so _index runs from 0 to n-2 while tweening; at n-1
		// the item has arrived.
		if(_index < parts.length - 1)
		{
			string sub = (parts[_index] as string).Substring(0, 2);
			// "tr" and "br" reuse the left-hand image mirrored horizontally; any other prefix
			// leaves the flip and image unchanged.
			switch (sub)
			{
				case "tr":
				{
					(this.gameObject.GetComponent(typeof(UITexture)) as UITexture).flip = UIBasicSprite.Flip.Horizontally;
					(this.gameObject.GetComponent(typeof(ThumbCtrl)) as ThumbCtrl).setUrl(Util.getThumb(_conf, "tl"));
					break;
				}
				case "tl":
				{
					(this.gameObject.GetComponent(typeof(UITexture)) as UITexture).flip = UIBasicSprite.Flip.Nothing;
					(this.gameObject.GetComponent(typeof(ThumbCtrl)) as ThumbCtrl).setUrl(Util.getThumb(_conf, "tl"));
					break;
				}
				case "br":
				{
					(this.gameObject.GetComponent(typeof(UITexture)) as UITexture).flip = UIBasicSprite.Flip.Horizontally;
					(this.gameObject.GetComponent(typeof(ThumbCtrl)) as ThumbCtrl).setUrl(Util.getThumb(_conf, "bl"));
					break;
				}
				case "bl":
				{
					(this.gameObject.GetComponent(typeof(UITexture)) as UITexture).flip = UIBasicSprite.Flip.Nothing;
					(this.gameObject.GetComponent(typeof(ThumbCtrl)) as ThumbCtrl).setUrl(Util.getThumb(_conf, "bl"));
					break;
				}
			}
			
			Vector3 vec1 = Util.parseVector3(_path.Split(">"[0])[_index] as string, 2);
			Vector3 vec2 = Util.parseVector3(_path.Split(">"[0])[_index+1] as string, 2);
			// Constant speed along the segment: a distance of 300 at speed 100 gives a 3 second
			// tween.
			float duration = Vector3.Distance(vec1, vec2) / _speed;
		
			TweenPosition tweenPosition = TweenPosition.Begin(this.gameObject, duration, vec2);
			tweenPosition.from = vec1;
			tweenPosition.method = UITweener.Method.Linear;		
			EventDelegate ev = new EventDelegate();
			ev.target = this;
			ev.methodName = "animateItem";
			// Set replaces any earlier listener on this tween, so each finish triggers exactly one
			// further animateItem call.
			EventDelegate.Set(tweenPosition.onFinished, ev);
			
			// Advanced after the tween is set up, so the next call starts from the point this
			// tween ends on.
			_index += 1;
		}
		else
		{
			// This will be the top most coordinate in this item.
			// Imagine this item as a truck - we've reached the exit, and we'll callback "called" so its removed.
			if(_callback != null)
				_callback.Call(new object[]{});
			else
				GameObject.Destroy(this.gameObject);
		}
	}

	/// <summary>
	/// Restarting at index 0 also means the next animateItem call replaces the stored callback.
	/// </summary>
	public virtual void resetPath(string path)
	{
		_path = path;
		_index = 0;
	}
}
