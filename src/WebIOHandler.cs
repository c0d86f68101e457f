/*
 * Implements the IO handler interface on top of the SocketBridgeCtrl found at
 * UIController.instance.SocketBridge. init gives that controller the current callback and
 * connects. It wraps the caller's callback in ConnectedCallback so SocketConnected logs before the
 * caller is told. Being connected here just means holding a controller reference, which leaveRoom
 * and OnDestroy clear.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class WebIOHandler : IIOHandler
{
	private ICallable _callback;
	
	private SocketBridgeCtrl _client;
	
	private Hashtable _join_params;

	public WebIOHandler()
	{
	}

	public virtual void init(string socket_address, ICallable callback)
	{
		_client = UIController.instance.SocketBridge;
		// The reference is copied once, so setCallback must be called before init for the bridge
		// to deliver events to it.
		_client._callback = _callback;
		_client.Connect(socket_address, new ConnectedCallback(this, callback));
	}

	public virtual void setCallback(ICallable callback)
	{
		_callback = callback;
	}

	private void SocketConnected()
	{
		Debug.Log((object)"SocketConnected");
	}

	private void SocketOpened()
	{
		Debug.Log((object)"SocketOpened");
	}

	private void SocketMessage()
	{
		Debug.Log((object)"SocketMessage");
	}

	private void SocketConnectionClosed()
	{
		Debug.Log((object)"SocketConnectionClosed");
		_client = null;
	}

	private void SocketError()
	{
		Debug.Log((object)"SocketError");
		_client = null;
	}

	public virtual void joinRoom(Hashtable @params)
	{
		Debug.Log((object)"Join Room");
		if (_client != null)
		{
			_join_params = @params;
			_client.Emit("join", @params);
		}
	}

	public virtual void leaveRoom()
	{
		Debug.Log((object)"Leave Room");
		if (_client != null)
		{
			if (!RuntimeServices.EqualityOperator((object)_join_params, (object)null))
			{
				_client.Emit("leave", _join_params);
			}
			_client.Close();
			_client = null;
		}
	}

	public virtual void OnDestroy()
	{
		if (_client != null)
		{
			_client.Close();
		}
		// Resets the remembered parameters, so a later leaveRoom without a join sends an empty
		// table.
		_join_params = new Hashtable();
		_client = null;
	}

	public virtual bool isConnected()
	{
		if (_client != null)
		{
			return true;
		}
		return false;
	}

	[Serializable]
	internal class ConnectedCallback : ICallable
	{
		private WebIOHandler _handler;

		private ICallable _callback;

		public ConnectedCallback(WebIOHandler handler, ICallable callback)
		{
			_handler = handler;
			_callback = callback;
		}

		/// <summary>
		/// Ignores the arguments it receives and calls the wrapped callback with none.
		/// </summary>
		public object Call(object[] args)
		{
			_handler.SocketConnected();
			_callback.Call(new object[0]);
			return null;
		}
	}
}
