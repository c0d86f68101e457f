/*
 * Every frame, scales UIContent uniformly to fit the screen. The scale is a fixed 0.003 at or
 * above the reference aspect ratio and shrinks in proportion on narrower screens. The transform is
 * written only when the value changes.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class AutoScale : MonoBehaviour
{
	 public GameObject UIContent;
	
	 public float defaultHeight = 640;
	
	 public float defaultWidth = 960;
	
	 public float maxScale = 1f;
	
	 public float minScale = 0.1f;
	
	 private float _last_scale = 1f;
	
	 public virtual void  Update ()
	 {
		 if (UIContent) autoScale();
	 }
	
	 private void  autoScale ()
	 {
		 float _w = UnityBuiltins.parseFloat(Screen.width);
		 float _h = UnityBuiltins.parseFloat(Screen.height);
		
		 float _scale = 0.003f;
		 
		 // Example: at 1024x768 the aspect is 1.33, below 960/640 = 1.5, so the scale is 0.003 *
		 // 1024 / (960 * 1.2) ≈ 0.00267.
		 if (!((_w / _h) >= (defaultWidth / defaultHeight)))
		 _scale = (_scale * _w) / (defaultWidth * (_h / defaultHeight));
		 
		 // _last_scale starts at 1, so the first frame with UIContent set always writes the scale.
		 if (_scale != _last_scale)
		 {
		     this.UIContent.transform.localScale = new Vector3(_scale, _scale, _scale);
			
			 _last_scale = _scale;
		 }
		 
	 }
}
