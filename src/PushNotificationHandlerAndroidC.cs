using System;
using System.Collections;

/// <summary>
/// The C# bridge to the Android push plugin: register asks the plugin for a registration id,
/// and the plugin's events arrive through the onEvent* methods.
/// </summary>
[Serializable]
public class PushNotificationHandlerAndroidC
{
	public virtual void register(string[] senderIds)
	{
		GCM.Register(senderIds, onEventRegister, onEventError);
	}

	public virtual void onEventDelete(int total)
	{
	}

	public virtual void onEventUnRegister(string registrationId)
	{
	}

	public virtual void onEventRegister(string registrationId)
	{
	}

	public virtual void onEventMessage(Hashtable table)
	{
	}

	public virtual void onEventError(string errId)
	{
	}
}
