/*
 * Chooses how the user signs in and reports the resulting session through a callback set with
 * setCallback, which must be set before init runs. init tries, in order, a _uid URL parameter, a
 * saved session under "_ss" whose "at" field names the auth type, an automatic device login on
 * Android, and then the login window. A successful authorization saves the handler's storage data
 * under "_ss" so the next start can restore it.
 */
using UnityEngine;
using System.Collections;
using System;
using Boo.Lang;


public static class Login 
{
	
	[System.NonSerialized]
	public static bool AUTO_LOGIN = true;

	[System.NonSerialized]
	private static string _auth_type;

	[System.NonSerialized]
	public static ILoginHandler handler;
	
	[System.NonSerialized]
	private static Boo.Lang.ICallable _callback;

	[System.NonSerialized]
	public static string _the_thing = new UnityScript.Lang.Array(new object[] {
		"SECRET_PART_1",
	 	"SECRET_PART_2",
	  	"SECRET_PART_3",
	   	"SECRET_PART_4",
		"SECRET_PART_5"}).join(String.Empty);

	
	
	public static void init()
	{
		
		if (Util.getUrlParam("_uid", string.Empty) != string.Empty)
		{
			_callback.Call(new object[] { Util.getUrlParam("_uid", string.Empty) });
		}
		else
		{
			Hashtable session = LocalStore.getValue("_ss");


			if (AUTO_LOGIN && (session != null) && (session["at"] != null))
			{
				_createLoginHandler((String)session["at"]);
				handler.restoreDataFromStorage(session);
				_callback.Call(new object[] { handler.getSessionData() });
			}
			else if (AUTO_LOGIN && (Application.platform == RuntimePlatform.Android))
			{
				onClickLogin("uu");
			}
			else
			{
				showLogin(new Hash());
			}
		}
		
	}
	
	public static void showLogin(Hashtable options)
	{
		
		// Mutates the caller's options so the login window cannot be closed or queued.
		options["no_close"] = true;
		options["no_queue"] = true;
		
		WindowManager.instance.showWindow(UIController.instance.LoginWindow, options);
	}
	

	public static void onClickLogin(string auth_type)
	{
		
		Util.showNotification("Please wait...", "gf");
		
		_createLoginHandler(auth_type);
		
		handler.authorize(new CallableAction(onAuthorize));
		
	}
	
	/// <summary>
	/// Cancels any previous handler first; "fb", "uu" and "gg" choose FBLoginHandler,
	/// DeviceLoginHandler and GoogleLoginHandler, and any other type leaves handler unchanged.
	/// </summary>
	private static void _createLoginHandler(string auth_type)
	{
		_auth_type = auth_type;
		if (handler != null) handler.cancel();

		switch(auth_type)
		{

            case "fb":
    			handler = new FBLoginHandler();
    			break;
    			
    		case "uu":
    			handler = new DeviceLoginHandler();
    			break;

    		case "gg":
                handler = new GoogleLoginHandler();
                break;
		}
	}
	
	private static void onAuthorize()
	{
		if (LoginWindowCtrl.instance != null)
		{
			LoginWindowCtrl.instance.onAuthorize();
		}
		
		LocalStore.setValue("_ss", handler.getDataForStorage());
		
		if (_callback != null)
		{
			_callback.Call(new object[] { handler.getSessionData() });
		}
	}
	
	
	public static void setCallback(Boo.Lang.ICallable callback)
	{
		_callback = callback;
	}
	

	public static void logOut()
	{
        AUTO_LOGIN = false;
		// An empty session has no "at" key, so init will not restore it, and AUTO_LOGIN false also
		// skips the Android auto-login.
		LocalStore.setValue("_ss", new Hash());
		
		
		if (handler != null) handler.logOut();
		
		Main.ReloadApplication();
		
	}
}
