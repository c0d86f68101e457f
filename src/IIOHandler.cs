/*
 * Network connection contract: set up with an address and a callback, then join or leave rooms.
 */
using UnityEngine;
using System.Collections;
using Boo.Lang;

public interface IIOHandler {
	void init(string address, ICallable callback);
	void joinRoom(Hashtable @params);
	void leaveRoom();
	void setCallback(ICallable callback);
	void OnDestroy();
	bool isConnected();
}
