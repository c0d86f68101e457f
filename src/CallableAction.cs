/*
 * Wraps a System.Action taking zero, one or two arguments as an ICallable: Call runs the delegate
 * with arguments cast from the object array and returns null. The zero- and one-argument wrappers
 * compare and hash by their delegate, so a new wrapper around the same method and target equals an
 * earlier one.
 */
using Boo.Lang;

public class CallableAction : ICallable
{
	private System.Action _action;

	public CallableAction(System.Action action)
	{
		_action = action;
	}

	public object Call(object[] args)
	{
		_action();
		return null;
	}

	public override bool Equals(object other)
	{
		CallableAction callable = other as CallableAction;
		return callable != null && System.Object.Equals(_action, callable._action);
	}

	public override int GetHashCode()
	{
		return _action == null ? 0 : _action.GetHashCode();
	}
}

public class CallableAction<T> : ICallable
{
	private System.Action<T> _action;

	public CallableAction(System.Action<T> action)
	{
		_action = action;
	}

	public object Call(object[] args)
	{
		// Only args[0] is read; an empty array or an element that is not a T fails here.
		_action((T)args[0]);
		return null;
	}

	public override bool Equals(object other)
	{
		CallableAction<T> callable = other as CallableAction<T>;
		return callable != null && System.Object.Equals(_action, callable._action);
	}

	public override int GetHashCode()
	{
		return _action == null ? 0 : _action.GetHashCode();
	}
}

/// <summary>
/// Two-argument variant; Call casts args[0] to T1 and args[1] to T2.
/// </summary>
public class CallableAction<T1, T2> : ICallable
{
	private System.Action<T1, T2> _action;

	public CallableAction(System.Action<T1, T2> action)
	{
		_action = action;
	}

	public object Call(object[] args)
	{
		_action((T1)args[0], (T2)args[1]);
		return null;
	}
}
