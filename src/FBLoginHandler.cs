/*
 * Runs a login through a separate scene object. authorize saves the callback and sends 'authorize'
 * to CommBridge.instance.FBRoot. The result comes back through onFBUserData, which parses the JSON
 * user record, keeps the access token and then fires the saved callback. The user record and token
 * supply the id, display name and session string, and can be saved and restored as a table so a
 * later run skips the round trip. CommBridge.Awake must have run before authorize or logOut is
 * called.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class FBLoginHandler : ILoginHandler
{
	private ICallable _callback;
	
	private string auth_name;
	
	private Hashtable _userData;
	
	private string _accessToken;
	
	private string _auth_type;

	public FBLoginHandler()
	{
		_auth_type = "fb";
		auth_name = "Facebook";
	}

	public virtual void authorize(ICallable callback)
	{
		_callback = callback;
		CommBridge.instance.FBRoot.SendMessage("authorize");
	}

	public virtual void logOut()
	{
		CommBridge.instance.FBRoot.SendMessage("logOut");
	}

	public virtual void cancel()
	{
		// With the callback dropped, a late onFBUserData still stores the user data and token but
		// notifies no one.
		_callback = null;
	}

	public virtual string getAuthType()
	{
		return _auth_type;
	}

	public virtual string onFBUserData(Hashtable options)
	{
		object response = options["response"];
		if (!(response is string))
		{
			response = RuntimeServices.Coerce(response, typeof(string));
		}
		_userData = JSONUtils.ParseJSON((string)response);
		object accessToken = options["accessToken"];
		if (!(accessToken is string))
		{
			accessToken = RuntimeServices.Coerce(accessToken, typeof(string));
		}
		_accessToken = (string)accessToken;
		if (_callback != null)
		{
			_callback.Call(new object[0]);
		}
		return null;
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

	public virtual string getSessionData()
	{
		// Example: an id of 123 and a token T give fb:123::T::.
		return _auth_type + ":" + getUserID() + "::" + _accessToken + "::";
	}

	public virtual string getUserID()
	{
		object userId;
		// Until user data arrives, or when it has no 'id', the result is null; a numeric id is
		// coerced to text.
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
			},
			{
				"t",
				_accessToken
			}
		});
	}

	public virtual void restoreDataFromStorage(Hashtable data)
	{
		// Keys 'u' and 't' match getDataForStorage; 'at' is not read back.
		object userData = data["u"];
		if (!(userData is Hashtable))
		{
			userData = RuntimeServices.Coerce(userData, typeof(Hashtable));
		}
		_userData = (Hashtable)userData;
		object accessToken = data["t"];
		if (!(accessToken is string))
		{
			accessToken = RuntimeServices.Coerce(accessToken, typeof(string));
		}
		_accessToken = (string)accessToken;
	}
}
