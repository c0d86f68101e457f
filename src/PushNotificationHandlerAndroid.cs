using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class PushNotificationHandlerAndroid : PushNotificationHandlerAndroidC
{
	public PushNotificationHandlerAndroid()
	{
	}

	public override void onEventDelete(int total)
	{
	}

	public override void onEventUnRegister(string registrationId)
	{
	}

	public override void onEventRegister(string registrationId)
	{
		Hashtable options = new global::Boo.Lang.Hash {
			{
				"signed",
				true
			}
		};
		Hashtable hashtable = new global::Boo.Lang.Hash {
			{
				"p",
				__Config.platform
			},
			{
				"id",
				registrationId
			}
		};
		IO.api("push/register", hashtable, delegate(Hashtable response)
		{
		}, options);
	}

	public override void onEventMessage(Hashtable table)
	{
		string text = "icon-notify";
		bool flag = false;
		if (!RuntimeServices.EqualityOperator(table[(object)"d"], (object)null))
		{
			object obj = table[(object)"d"];
			if (!(obj is string))
			{
				obj = RuntimeServices.Coerce(obj, typeof(string));
			}
			Hashtable hash = JSONUtils.ParseJSON((string)obj);
			if (hash != null && !RuntimeServices.EqualityOperator(hash[(object)"icon"], (object)null) && RuntimeServices.EqualityOperator(hash[(object)"icon"], (object)"gf"))
			{
				text = "icon-gf";
			}
			if (hash != null && RuntimeServices.EqualityOperator(hash[(object)"isn"], (object)1))
			{
				flag = true;
			}
		}
		object obj2 = table[(object)"content_text"];
		if (!(obj2 is string))
		{
			obj2 = RuntimeServices.Coerce(obj2, typeof(string));
		}
		Util.showNotification((string)obj2, "notifications");
		if (flag && Main.instance && Main.instance.user != null)
		{
			Main.instance.user.incrAtomicCount("n");
		}
	}

	public override void onEventError(string errId)
	{
	}
}
