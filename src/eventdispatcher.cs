/*
 * Keeps named events, each with a table of callbacks keyed by "c" plus the callback's hash code.
 * fireEvent calls each of them with one info table holding the event name, a target and the
 * params. The target is whatever was passed to setTarget, or the dispatcher itself if no target
 * was set.
 */
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public class EventDispatcher : IBase
{
	private Hashtable _callbacks;
	private object _target;
	
	public EventDispatcher() {
		_callbacks = new Hash();
	}
	
	public virtual void setTarget(object target) {
		_target = target;
	}
	
	public virtual void fireEvent(string eventName) {
		Hashtable _params = new Hash();
		fireEvent(eventName, _params);

	}
	public virtual void fireEvent(string eventName, Hashtable _params) {
		if(!object.ReferenceEquals(_callbacks[eventName], null)) {
			Hashtable __callbacks = Util.deepCopy_hash(_callbacks[eventName], true);
			
			Hashtable _info = new Hashtable();
			_info["name"] = eventName;
			if(!object.ReferenceEquals(_target, null)) {
				_info["target"] = _target;
			} else {
				_info["target"] = this;
			}
			// Every listener receives this same info table, so a change one listener makes to it
			// is visible to the listeners called after it.
			_info["params"] = _params;
			
			foreach(DictionaryEntry callback in __callbacks) {
				if(!object.ReferenceEquals(callback, null)) {
					(__callbacks[callback.Key] as Boo.Lang.ICallable).Call(new object[]{_info});
				}
			}
		}
	}
	
	public virtual void addEventListener(string eventName, Boo.Lang.ICallable callback) {
		if(object.ReferenceEquals(_callbacks[eventName], null)) {
			_callbacks[eventName] = new Hashtable();
		}
		
		Hashtable _referenceHolder = _callbacks[eventName] as Hashtable;
		// The key comes from GetHashCode, so adding the same callback twice keeps a single entry.
		// Two different callbacks with equal hash codes overwrite each other.
		string callback_name = "c" + callback.GetHashCode().ToString();
		_referenceHolder[callback_name] = callback;
	}
	
	/// <summary>
	/// Removing from an unknown event, or removing a callback that was never added, leaves
	/// everything unchanged.
	/// </summary>
	public virtual void removeEventListener(string eventName, Boo.Lang.ICallable callback) {
		if(!object.ReferenceEquals(_callbacks[eventName], null)) {
			string callback_name = "c" + callback.GetHashCode().ToString();
			Hashtable _referenceHolder = _callbacks[eventName] as Hashtable;
			_referenceHolder.Remove(callback_name);
		}
	}
}
