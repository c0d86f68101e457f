using System;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class PushNotificationHandler
{
	private PushNotificationHandlerAndroid handlerAndroid;

	public PushNotificationHandler()
	{
	}

	public virtual void register()
	{
		if (__Config.platform == "android")
		{
			handlerAndroid = new PushNotificationHandlerAndroid();
			global::UnityScript.Lang.Array array = new global::UnityScript.Lang.Array();
			array.Add((object)__Config.GCM_SENDER_ID);
			handlerAndroid.register(array.ToBuiltin(typeof(string)) as string[]);
		}
	}
}
