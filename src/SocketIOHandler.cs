/*
 * Connects to a Socket.IO server through BestHTTP's SocketManager and turns its events into tables
 * for the callback given to setCallback. init opens the manager, which is created only when none
 * exists and has auto-connect off. On the first 'connect' it registers handlers for 'room_update',
 * 'close' and 'error' and starts the delivery coroutine on Main.instance. Those handlers only
 * append to responses, and the coroutine hands queued items to the callback every 0.1 seconds on
 * Unity's main loop. A close or error clears _client, so a later init builds a new manager.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using BestHTTP.SocketIO;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class SocketIOHandler : IIOHandler
{
	private ICallable _callback;
	
	private SocketManager _client;
	
	private Hashtable _join_params;

	public UnityScript.Lang.Array responses;

	public SocketIOHandler()
	{
		responses = new UnityScript.Lang.Array();
	}

	public virtual void init(string socket_address, ICallable callback)
	{
		if (RuntimeServices.EqualityOperator(_client, null))
		{
			SocketOptions socketOptions = new SocketOptions();
			socketOptions.AutoConnect = false;
			_client = new SocketManager(new System.Uri(socket_address), socketOptions);
		}
		// Once makes the init callback fire only for the first connect after this call; each init
		// adds its own one-shot listener.
		_client.Socket.Once("connect", (socket, packet, args) =>
		{
			SocketConnected(socket, packet, args);
			callback.Call(new object[0]);
		});
		_client.Open();
	}

	public virtual IEnumerator checkResponseQueue()
	{
		yield return new WaitForSeconds(0.1f);
		if (responses.Count > 0 && !RuntimeServices.EqualityOperator(_callback, null))
		{
			for (int i = 0; i < responses.Count; i++)
			{
				_callback.Call(new object[] { responses[i] });
			}
			responses.Clear();
		}
		// The check ends once OnDestroy has let the handler go.
		if (_callback != null) _checkResponseQueue();
	}

	public virtual void _checkResponseQueue()
	{
		Main.instance.StartCoroutine(checkResponseQueue());
	}

	private void SocketConnected(Socket socket, Packet packet, object args)
	{
		Debug.Log("SocketConnected");
		_client.Socket.On("room_update", (s, p, a) => onRoomUpdate(s, p, a));
		_client.Socket.On("close", (s, p, a) => SocketConnectionClosed(s, p, a));
		_client.Socket.On("error", (s, p, a) => SocketError(s, p, a));
		Main.instance.StartCoroutine(checkResponseQueue());
	}

	private void onRoomUpdate(Socket socket, Packet packet, object args)
	{
		// Removes the event name from the packet, leaving the JSON payload that is parsed into
		// 'msg'.
		string text = packet.RemoveEventName(true);
		Debug.Log(("room_update: " + text));
		responses.Add(new Hash {
			{
				"event",
				"room_update"
			},
			{
				"msg",
				JSONUtils.ParseJSON(text)
			}
		});
	}

	private void SocketOpened(Socket socket, Packet packet, object args)
	{
		Debug.Log("SocketOpened");
	}

	private void SocketMessage(Socket socket, Packet packet, object args)
	{
		Debug.Log("SocketMessage");
	}

	private void SocketConnectionClosed(Socket socket, Packet packet, object args)
	{
		Debug.Log("SocketConnectionClosed");
		_client = null;
		responses.Add(new Hash { { "event", "socket_close" } });
	}

	private void SocketError(Socket socket, Packet packet, object args)
	{
		Debug.Log("SocketError");
		_client = null;
		responses.Add(new Hash { { "event", "socket_error" } });
	}

	public virtual void setCallback(ICallable callback)
	{
		_callback = callback;
	}

	public virtual void joinRoom(Hashtable @params)
	{
		Debug.Log("Join Room");
		// Emits only on an open socket, and only then remembers the parameters for leaveRoom.
		if (_client != null && _client.Socket.IsOpen)
		{
			_join_params = @params;
			_client.Socket.Emit("join", @params);
		}
	}

	public virtual void leaveRoom()
	{
		Debug.Log("Leave Room");
		if (_client != null && _client.Socket.IsOpen)
		{
			// The 'leave' emit reuses the last joined parameters and is skipped if no join was
			// ever sent.
			if (!RuntimeServices.EqualityOperator(_join_params, null))
			{
				_client.Socket.Emit("leave", _join_params);
			}
			_client.Close();
		}
	}

	public virtual void OnDestroy()
	{
		_callback = null;
		if (_client != null && _client.Socket.IsOpen)
		{
			_client.Close();
		}
		_client = null;
	}

	public virtual bool isConnected()
	{
		if (_client != null && _client.Socket.IsOpen)
		{
			return true;
		}
		return false;
	}
}
