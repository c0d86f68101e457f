/*
 * Splash window that shows the build version on Start. It also displays a status text and a
 * progress bar.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class SplashScreenCtrl : ClosableWindowCtrl
{
	 public UILabel Build;
	
	 public UILabel Text;
	
	 public UISprite ProgressFiller;
	
	 public virtual void  Start()
	 {
		Build.text = "Build " + __Config.version_str;
	 }
	 
	 public virtual void  setText (String text)
	 {
		 Text.text = text;
	 }
	
	 public virtual void  setSplashProgress (int val)
	 {
		 // Dividing by 100f keeps the math in floating point; 37 gives (int)(400 * 0.37) = 148
		 // pixels.
		 ProgressFiller.width = (int) (400 * (val / 100f));
	 }
}
