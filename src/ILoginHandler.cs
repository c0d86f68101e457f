/*
 * Login provider contract: authorize and fetch user info through callbacks, and save or restore
 * its state as a Hashtable.
 */
using System;
using System.Collections;
using Boo.Lang;

public interface ILoginHandler{
	void authorize(ICallable callback);
	void cancel();
	void logOut();
	String getSessionData();
	String getUserID();
	Hashtable getDataForStorage();
	void restoreDataFromStorage(Hashtable data);
	void get_user_info(ICallable callback);
	String getAuthType();
}
