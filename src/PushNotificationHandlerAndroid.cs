/*
 * Handles Android push events raised through the base class. A new registration id is sent to the
 * server, signed, together with the platform name. An incoming message is shown as a notification,
 * and its optional JSON 'd' payload can mark it as one that increments the user's 'n' counter.
 * Delete, unregister and error events are ignored.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class PushNotificationHandlerAndroid : PushNotificationHandlerAndroidC
{
	public override void onEventDelete(int total)
	{
	}

	public override void onEventUnRegister(string registrationId)
	{
	}

	public override void onEventRegister(string registrationId)
	{
		Hashtable options = new Hash {
			{
				"signed",
				true
			}
		};
		Hashtable post_data = new Hash {
			{
				"p",
				__Config.platform
			},
			{
				"id",
				registrationId
			}
		};
		IO.api("push/register", post_data, delegate(Hashtable response)
		{
		}, options);
	}

	public override void onEventMessage(Hashtable table)
	{
		string icon = "icon-notify";
		bool is_notification = false;
		if (!RuntimeServices.EqualityOperator(table["d"], null))
		{
			object data_json = table["d"];
			if (!(data_json is string))
			{
				data_json = RuntimeServices.Coerce(data_json, typeof(string));
			}
			Hashtable data = JSONUtils.ParseJSON((string)data_json);
			if (data != null && !RuntimeServices.EqualityOperator(data["icon"], null) && RuntimeServices.EqualityOperator(data["icon"], "gf"))
			{
				icon = "icon-gf";
			}
			// Example: a payload of {"isn":1} sets is_notification; the counter changes only when
			// Main.instance and its user both exist.
			if (data != null && RuntimeServices.EqualityOperator(data["isn"], 1))
			{
				is_notification = true;
			}
		}
		object content_text = table["content_text"];
		if (!(content_text is string))
		{
			content_text = RuntimeServices.Coerce(content_text, typeof(string));
		}
		Util.showNotification((string)content_text, "notifications");
		if (is_notification && Main.instance && Main.instance.user != null)
		{
			Main.instance.user.incrAtomicCount("n");
		}
	}

	public override void onEventError(string errId)
	{
	}
}
