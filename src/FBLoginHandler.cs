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
		_callback = null;
	}

	public virtual string getAuthType()
	{
		return _auth_type;
	}

	public virtual string onFBUserData(Hashtable options)
	{
		FBLoginHandler fBLoginHandler = this;
		object obj = options[(object)"response"];
		if (!(obj is string))
		{
			obj = RuntimeServices.Coerce(obj, typeof(string));
		}
		fBLoginHandler._userData = JSONUtils.ParseJSON((string)obj);
		FBLoginHandler fBLoginHandler2 = this;
		object obj2 = options[(object)"accessToken"];
		if (!(obj2 is string))
		{
			obj2 = RuntimeServices.Coerce(obj2, typeof(string));
		}
		fBLoginHandler2._accessToken = (string)obj2;
		if (_callback != null)
		{
			_callback.Call(new object[0]);
		}
		return null;
	}

	public virtual void get_user_info(ICallable callback)
	{
		callback.Call(new object[1]
		{
			(object)new global::Boo.Lang.Hash {
				{
					"id",
					getUserID()
				},
				{
					"name",
					_userData[(object)"name"]
				}
			}
		});
	}

	public virtual string getSessionData()
	{
		return _auth_type + ":" + getUserID() + "::" + _accessToken + "::";
	}

	public virtual string getUserID()
	{
		object obj;
		if (_userData != null && !RuntimeServices.EqualityOperator(_userData[(object)"id"], (object)null))
		{
			obj = _userData[(object)"id"];
			if (!(obj is string))
			{
				obj = RuntimeServices.Coerce(obj, typeof(string));
			}
		}
		else
		{
			obj = null;
		}
		return (string)obj;
	}

	public virtual Hashtable getDataForStorage()
	{
		return new Hashtable((IDictionary)new global::Boo.Lang.Hash {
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
		FBLoginHandler fBLoginHandler = this;
		object obj = data[(object)"u"];
		if (!(obj is Hashtable))
		{
			obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
		}
		fBLoginHandler._userData = (Hashtable)obj;
		FBLoginHandler fBLoginHandler2 = this;
		object obj2 = data[(object)"t"];
		if (!(obj2 is string))
		{
			obj2 = RuntimeServices.Coerce(obj2, typeof(string));
		}
		fBLoginHandler2._accessToken = (string)obj2;
	}
}
