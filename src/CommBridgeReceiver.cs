/*
 * Receives Facebook user data from a bridge call and passes it, as a Hashtable, to the login
 * handler only when that handler's runtime type is exactly FBLoginHandler.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class CommBridgeReceiver : MonoBehaviour
{
    public virtual void bridge_onFBUserData(  object options  ) 
    {
		if (Login.handler != null && object.ReferenceEquals(UnityScript.Lang.UnityRuntimeServices.GetTypeOf(Login.handler), typeof(FBLoginHandler))) {
			(Login.handler as FBLoginHandler).onFBUserData((System.Collections.Hashtable) options);
		}
    }
}
