/*
 * Wraps one of three delegate shapes as a Boo ICallable. Call runs a parameterless Action directly
 * and passes any other delegate only the first argument, or null.
 */
using System;
using System.Collections;

public class DelegateCallable : Boo.Lang.ICallable
{
	private readonly Delegate _target;

	public DelegateCallable (Action action)
	{
		_target = action;
	}

	public DelegateCallable (Action<System.Collections.Hashtable> action)
	{
		_target = action;
	}

	public DelegateCallable (Action<UnityScript.Lang.Array> action)
	{
		_target = action;
	}

	public object Call (object[] args)
	{
		var action = _target as Action;
		if (action != null) {
			action ();
			return null;
		}
		return _target.DynamicInvoke (args != null && args.Length > 0 ? args [0] : null);
	}

	public override bool Equals (object obj)
	{
		var other = obj as DelegateCallable;
		// Equality follows the wrapped delegate, so a new wrapper around the same method of the
		// same instance equals an earlier one.
		return other != null && _target.Equals (other._target);
	}

	public override int GetHashCode ()
	{
		return _target.GetHashCode ();
	}
}
