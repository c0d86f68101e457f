/*
 * Gives the IO handler interface a polling backend. init starts a coroutine on Main.instance that
 * waits five seconds, asks the server for queued emits with a signed request, and then starts a
 * fresh copy of itself, so polling continues as long as Main keeps running coroutines. Each
 * returned emit's 'd' value goes to the callback set by setCallback, which has to be set before
 * the first response arrives. isConnected always reports true.
 */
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
		// The callback is called right away because there is no connection to wait for; the
		// address is not used.
		init();
		if (callback != null)
		{
			callback.Call(new object[0]);
		}
	}

	public virtual void leaveRoom()
	{
		leaveRoom(new Hash());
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
		Hashtable options = new Hash {
			{
				"signed",
				true
			}
		};
		IO.api("polling_io/get_emits", new Hash(), onEmitsResponse, options);
		// Each round starts a new coroutine instead of looping, so every round waits the full five
		// seconds again.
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
		Hashtable options = new Hash {
			{
				"signed",
				true
			}
		};
		// Writes into the caller's table to tag the action as 'join'.
		@params["a"] = "join";
		IO.api("polling_io/update_room", @params, delegate(Hashtable response)
		{
		}, options);
	}

	public virtual void leaveRoom(Hashtable @params)
	{
		Hashtable options = new Hash {
			{
				"signed",
				true
			}
		};
		@params["a"] = "leave";
		IO.api("polling_io/leave_room", @params, delegate(Hashtable response)
		{
		}, options);
	}

	internal void onEmitsResponse(Hashtable response)
	{
		// A missing or falsy 'emits' value skips delivery entirely.
		if (RuntimeServices.ToBool(response["emits"]))
		{
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(response["emits"]);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Hashtable))
				{
					current = RuntimeServices.Coerce(current, typeof(Hashtable));
				}
				Hashtable emit = (Hashtable)current;
				_callback.Call(new object[] { emit["d"] });
				UnityRuntimeServices.Update(enumerator, emit);
			}
		}
	}
}
