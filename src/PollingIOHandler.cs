using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class PollingIOHandler : IIOHandler
{
	private ICallable _callback;

	public PollingIOHandler()
	{
	}

	public virtual void init()
	{
		Main.instance.StartCoroutine(checkResponseQueue());
	}

	public virtual void init(string address, ICallable callback)
	{
		init();
		if (callback != null)
		{
			callback.Call(new object[0]);
		}
	}

	public virtual void leaveRoom()
	{
		leaveRoom(new global::Boo.Lang.Hash());
	}

	public virtual void OnDestroy()
	{
		_callback = null;
	}

	public virtual bool isConnected()
	{
		return true;
	}

	public virtual IEnumerator checkResponseQueue()
	{
		yield return new WaitForSeconds(5f);
		Hashtable options = new global::Boo.Lang.Hash {
			{
				"signed",
				true
			}
		};
		Hashtable hashtable = new global::Boo.Lang.Hash();
		IO.api("polling_io/get_emits", hashtable, onEmitsResponse, options);
		_checkResponseQueue();
	}

	public virtual void _checkResponseQueue()
	{
		Main.instance.StartCoroutine(checkResponseQueue());
	}

	public virtual void setCallback(ICallable callback)
	{
		_callback = callback;
	}

	public virtual void joinRoom(Hashtable @params)
	{
		Hashtable options = new global::Boo.Lang.Hash {
			{
				"signed",
				true
			}
		};
		@params[(object)"a"] = (object)"join";
		IO.api("polling_io/update_room", @params, delegate(Hashtable response)
		{
		}, options);
	}

	public virtual void leaveRoom(Hashtable @params)
	{
		Hashtable options = new global::Boo.Lang.Hash {
			{
				"signed",
				true
			}
		};
		@params[(object)"a"] = (object)"leave";
		IO.api("polling_io/leave_room", @params, delegate(Hashtable response)
		{
		}, options);
	}

	internal void onEmitsResponse(Hashtable response)
	{
		if (RuntimeServices.ToBool(response[(object)"emits"]))
		{
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(response[(object)"emits"]);
			while (enumerator.MoveNext())
			{
				object obj = enumerator.Current;
				if (!(obj is Hashtable))
				{
					obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
				}
				Hashtable hashtable = (Hashtable)obj;
				_callback.Call(new object[1] { hashtable[(object)"d"] });
				UnityRuntimeServices.Update(enumerator, (object)hashtable);
			}
		}
	}
}
