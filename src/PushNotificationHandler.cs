/*
 * Registers for push notifications on Android only, passing the configured GCM_SENDER_ID as a
 * one-element string array; other platforms do nothing.
 */
using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class PushNotificationHandler
{
	private PushNotificationHandlerAndroid handlerAndroid;

	public virtual void register()
	{
		if (__Config.platform == "android")
		{
			handlerAndroid = new PushNotificationHandlerAndroid();
			UnityScript.Lang.Array sender_ids = new UnityScript.Lang.Array();
			sender_ids.Add(__Config.GCM_SENDER_ID);
			handlerAndroid.register(sender_ids.ToBuiltin(typeof(string)) as string[]);
		}
	}
}
