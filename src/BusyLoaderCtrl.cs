/*
 * Shows or hides a loading overlay that starts hidden on Awake. A non-null table shows the
 * container and, when it has a "msg" entry, replaces the label text; otherwise the previous text
 * stays. A null table hides it.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class BusyLoaderCtrl : MonoEventDispatcher
{
	 public UILabel Msg;
	
	 public UIWidget Container;
	
	 public override void  Awake ()
	 {
		 this.Container.gameObject.SetActive(false);
	 }
	
	 public virtual void  setLoading (Hashtable @params)
	 {
		 if (@params != null)
		 {
			 if (!RuntimeServices.EqualityOperator(@params["msg"], null))
			 {
				 Msg.text = (@params["msg"] as String);
			 }
			 this.Container.gameObject.SetActive(true);
		 }
		 else
		 {
		     this.Container.gameObject.SetActive(false);
		 }
	 }
}
