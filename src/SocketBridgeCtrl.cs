/*
 * Bridges socket traffic to the page hosting a web build through Application.ExternalCall:
 * Connect, Emit and Close call page functions, and OnEvent takes incoming packets as JSON text.
 * Room updates are queued in responses and handed to _callback by a coroutine that checks every
 * 0.1 seconds, so delivery happens on Unity's main loop. The owner sets _callback directly;
 * Connect does not take it.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class SocketBridgeCtrl : MonoBehaviour
{
	public ICallable _callback;
	
	public UnityScript.Lang.Array responses;

	public SocketBridgeCtrl()
	{
		responses = new UnityScript.Lang.Array();
	}

	public virtual void Connect(string socket_address, ICallable callback)
	{
		Debug.Log("SocketConnect");
		Application.ExternalCall("SocketConnect", new object[]
		{
			socket_address.Replace("/socket.io/", string.Empty)
		});
		StartCoroutine(checkResponseQueue());
		// The callback fires as soon as the request is handed to the page, not when a connection
		// is confirmed.
		callback.Call(new object[0]);
	}

	public virtual void Emit(string @event, Hashtable @params)
	{
		Application.ExternalCall("SocketEmit", new object[]
		{
			@event,
			JSONUtils.HashtableToJSON(@params)
		});
	}

	public virtual void Close()
	{
		Application.ExternalCall("SocketClose", new object[0]);
		// The queue check is the only coroutine here, and it restarts itself by enumerator.
		StopAllCoroutines();
	}

	public virtual void OnEvent(string packet)
	{
		Hashtable hash = JSONUtils.ParseJSON(packet);
		object eventName = hash["event"];
		if (!(eventName is string))
		{
			eventName = RuntimeServices.Coerce(eventName, typeof(string));
		}
		object data = hash["data"];
		if (!(data is Hashtable))
		{
			data = RuntimeServices.Coerce(data, typeof(Hashtable));
		}
		if ((string)eventName == "room_update")
		{
			onRoomUpdate((Hashtable)data);
		}
	}

	public virtual IEnumerator checkResponseQueue()
	{
		yield return new WaitForSeconds(0.1f);
		// While no callback is set, updates stay queued and nothing is dropped.
		if (responses.Count > 0 && !RuntimeServices.EqualityOperator(_callback, null))
		{
			for (int i = 0; i < responses.Count; i++)
			{
				_callback.Call(new object[] { responses[i] });
			}
			responses.Clear();
		}
		_checkResponseQueue();
	}

	public virtual void _checkResponseQueue()
	{
		StartCoroutine(checkResponseQueue());
	}

	private void onRoomUpdate(Hashtable data)
	{
		responses.Add(new Hash {
			{
				"event",
				"room_update"
			},
			{
				"msg",
				data
			}
		});
	}
}
