/*
 * Signs in through Unity's Social API. authorize keeps the callback, sends 'Activate' to
 * CommBridge.instance.GoogleRoot, then starts Social.localUser.Authenticate, whose result arrives
 * in onAuthenticated. On success, onGGUserData copies the local user's id and name into a table
 * and fires the callback; on failure the callback is never called. That table serves the id, name,
 * session string and storage, and restoring it lets getUserID answer without signing in again.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityEngine.SocialPlatforms;

[Serializable]
public class GoogleLoginHandler : ILoginHandler
{
	private ICallable _callback;
	
	private Hashtable _userData;
	
	public string auth_name;
	
	private string _auth_type;

	public GoogleLoginHandler()
	{
		_auth_type = "gg";
		auth_name = "Google";
	}

	public virtual void authorize(ICallable callback)
	{
		_callback = callback;
		// SendMessage runs the receiver's handler synchronously, so it finishes before
		// Authenticate starts.
		CommBridge.instance.GoogleRoot.SendMessage("Activate");
		Social.localUser.Authenticate(new Action<bool>(onAuthenticated));
	}

	public virtual string getAuthType()
	{
		return _auth_type;
	}

	public virtual void logOut()
	{
		CommBridge.instance.GoogleRoot.SendMessage("SignOut");
	}

	public virtual void get_user_info(ICallable callback)
	{
		callback.Call(new object[]
		{
			new Boo.Lang.Hash {
				{
					"id",
					getUserID()
				},
				{
					"name",
					_userData["name"]
				}
			}
		});
	}

	public virtual string onGGUserData()
	{
		_userData = new Boo.Lang.Hash {
			{
				"id",
				Social.localUser.id
			},
			{
				"name",
				Social.localUser.userName
			}
		};
		if (_callback != null)
		{
			_callback.Call(new object[0]);
		}
		return null;
	}

	public virtual void cancel()
	{
		_callback = null;
	}

	public virtual string getSessionData()
	{
		// No token is kept here, so the session proof is computed locally from the id and
		// Login._the_thing.
		return _auth_type + ":" + getUserID() + "::" + SecureHash.sha256(getUserID(), Login._the_thing) + "::";
	}

	public virtual string getUserID()
	{
		object userId;
		if (_userData != null && !RuntimeServices.EqualityOperator(_userData["id"], null))
		{
			userId = _userData["id"];
			if (!(userId is string))
			{
				userId = RuntimeServices.Coerce(userId, typeof(string));
			}
		}
		else
		{
			userId = null;
		}
		return (string)userId;
	}

	public virtual Hashtable getDataForStorage()
	{
		return new Hashtable(new Boo.Lang.Hash {
			{
				"at",
				_auth_type
			},
			{
				"u",
				_userData
			}
		});
	}

	public virtual void restoreDataFromStorage(Hashtable data)
	{
		object userData = data["u"];
		if (!(userData is Hashtable))
		{
			userData = RuntimeServices.Coerce(userData, typeof(Hashtable));
		}
		_userData = (Hashtable)userData;
	}

	internal void onAuthenticated(bool success)
	{
		// A failed sign-in leaves _userData unchanged and the stored callback pending.
		if (success)
		{
			onGGUserData();
		}
	}
}
