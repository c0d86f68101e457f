/*
 * Logs in without any remote service: authorize completes at once, and the user id is the stored
 * override or, if that is empty, the device's unique identifier. The session string pairs that id
 * with the result of SecureHash.sha256 on the id and Login._the_thing. Storage keeps only the
 * override, which lives in the static login_user_id and is shared by every instance.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class DeviceLoginHandler : ILoginHandler
{
	private string _auth_type;
	
	[NonSerialized]
	public static string login_user_id = string.Empty;

	public string auth_name;

	public DeviceLoginHandler()
	{
		_auth_type = "uu";
		auth_name = "Device Session";
	}

	public virtual void authorize(Boo.Lang.ICallable callback)
	{
		callback.Call(new object[0]);
	}

	public virtual void logOut()
	{
	}

	public virtual void cancel()
	{
	}

	public virtual string getAuthType()
	{
		return _auth_type;
	}

	public virtual void get_user_info(Boo.Lang.ICallable callback)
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
					SystemInfo.deviceModel
				}
			}
		});
	}

	public virtual string getSessionData()
	{
		// Format is type:id::hash::, so an id of ABC gives uu:ABC:: followed by the hash and a
		// closing ::.
		return _auth_type + ":" + getUserID() + "::" + SecureHash.sha256(getUserID(), Login._the_thing) + "::";
	}

	public virtual string getUserID()
	{
		// An empty override falls back to the device identifier, and restoreDataFromStorage is the
		// only shown method that sets the override.
		if (login_user_id != string.Empty)
		{
			return login_user_id;
		}
		return SystemInfo.deviceUniqueIdentifier;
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
				login_user_id
			}
		});
	}

	public virtual void restoreDataFromStorage(Hashtable data)
	{
		// Only 'u' is read back; the 'at' entry from getDataForStorage is ignored here.
		object user_id = data["u"];
		if (!(user_id is string))
		{
			user_id = RuntimeServices.Coerce(user_id, typeof(string));
		}
		login_user_id = (string)user_id;
	}
}
