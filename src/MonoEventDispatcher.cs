/*
 * Lets a MonoBehaviour fire and listen for named events. It does this by forwarding every call to
 * one EventDispatcher, whose target is set to this component in Awake. A subclass that overrides
 * Awake without calling base leaves that target unset.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class MonoEventDispatcher : MonoBehaviour
{
	 private EventDispatcher dispatcher = new EventDispatcher();
	
	 public virtual void  Awake ()
	 {
		 this.dispatcher.setTarget(this);
	 }
	
	 public virtual void  fireEvent (String eventName)
	 {
		 dispatcher.fireEvent(eventName);
	 }
	
	 public virtual void  fireEvent (String eventName, Hashtable @params)
	 {
		 dispatcher.fireEvent(eventName, @params);
	 }
	
	 public virtual void  addEventListener (String eventName, ICallable callback)
	 {
		 dispatcher.addEventListener(eventName, callback);
	 }
	
	 public virtual void  removeEventListener (String eventName, ICallable callback)
	 {
		dispatcher.removeEventListener(eventName, callback);
	 }
}
