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
	
	public global::UnityScript.Lang.Array responses;

	public SocketBridgeCtrl()
	{
		responses = new global::UnityScript.Lang.Array();
	}

	public virtual void Connect(string socket_address, ICallable callback)
	{
		Debug.Log((object)"SocketConnect");
		global::UnityEngine.Application.ExternalCall("SocketConnect", new object[1]
		{
			(object)socket_address.Replace("/socket.io/", string.Empty)
		});
		StartCoroutine(checkResponseQueue());
		callback.Call(new object[0]);
	}

	public virtual void Emit(string @event, Hashtable @params)
	{
		global::UnityEngine.Application.ExternalCall("SocketEmit", new object[2]
		{
			(object)@event,
			(object)JSONUtils.HashtableToJSON(@params)
		});
	}

	public virtual void Close()
	{
		global::UnityEngine.Application.ExternalCall("SocketClose", new object[0]);
		// The queue check is the only coroutine here, and it restarts itself by enumerator.
		StopAllCoroutines();
	}

	public virtual void OnEvent(string packet)
	{
		SocketBridgeCtrl socketBridgeCtrl = this;
		Hashtable hash = JSONUtils.ParseJSON(packet);
		object obj = hash[(object)"event"];
		if (!(obj is string))
		{
			obj = RuntimeServices.Coerce(obj, typeof(string));
		}
		string text = (string)obj;
		object obj2 = hash[(object)"data"];
		if (!(obj2 is Hashtable))
		{
			obj2 = RuntimeServices.Coerce(obj2, typeof(Hashtable));
		}
		Hashtable hashtable = (Hashtable)obj2;
		string text2 = text;
		if (text2 == "room_update")
		{
			socketBridgeCtrl.onRoomUpdate(hashtable);
		}
	}

	public virtual IEnumerator checkResponseQueue()
	{
		yield return new WaitForSeconds(0.1f);
		if (((global::UnityScript.Lang.Array)responses).Count > 0 && !RuntimeServices.EqualityOperator((object)_callback, (object)null))
		{
			for (int i = 0; i < ((global::UnityScript.Lang.Array)responses).Count; i++)
			{
				_callback.Call(new object[1] { responses[i] });
			}
			((global::UnityScript.Lang.Array)responses).Clear();
		}
		_checkResponseQueue();
	}

	public virtual void _checkResponseQueue()
	{
		StartCoroutine(checkResponseQueue());
	}

	private void onRoomUpdate(Hashtable data)
	{
		((global::UnityScript.Lang.Array)responses).Add((object)new global::Boo.Lang.Hash {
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
