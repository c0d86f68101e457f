using UnityEngine;
using System.Collections;

#pragma warning disable 0108

[System.Serializable]
public class LoginWindowCtrl : ClosableWindowCtrl{
	
	

//----------------------------------------------
//	static accessible instance		
//----------------------------------------------	
	
	[System.NonSerialized]
	public static LoginWindowCtrl instance;
	
	
	
//----------------------------------------------
//	UI elements
//----------------------------------------------

	public GameObject TxtUserName;
	public GameObject BtnFacebookLogin;
	public GameObject BtnGoogleLogin;
	public GameObject BtnDeviceLogin;
	
	
	
//----------------------------------------------
//	Initialization
//----------------------------------------------
	
	public override void Awake() {
		base.Awake();
		// Each awakened window overwrites the static instance, so the last one wins.
		instance = this;
	}
    public virtual void setOptions (System.Collections.Hashtable options)
    {
        base.setOptions(options);

        // The user-id field is shown only when __Config.MODE is "local", and this is re-applied
        // every time options are set.
        TxtUserName.SetActive(__Config.MODE == "local");
    }


	
 //----------------------------------------------
//----------------------------------------------



//----------------------------------------------	
// Below are all runtime event callback methods. 
//----------------------------------------------

	/** 
 * 	Called when [fblogin] has been clicked. ("fblogin" : is element_id)
 */
	
	public virtual void onClickFbLogin() {
		Login.onClickLogin("fb");
	}	
	
/** 
 * 	Called when [btn_device_login] has been clicked. ("btn_device_login" : is element_id)
 */
	
	public virtual void onClickBtnDeviceLogin() {

        string user_id = ((UIInput)TxtUserName.GetComponent(typeof(UIInput))).value;
        // An empty field leaves DeviceLoginHandler.login_user_id at whatever value it already
        // held, so device sign-in then goes ahead without an override.
        if (user_id != string.Empty) DeviceLoginHandler.login_user_id = user_id;

        Login.onClickLogin("uu");
	}	
	
/** 
 * 	Called when [googlelogin] has been clicked. ("googlelogin" : is element_id)
 */
	
	public virtual void onClickBtnGoogleLogin() {
	    Login.onClickLogin("gg");
	}	
	
	
/** 
 * 	Called when authorization has been completed.
 */
	
	public virtual void onAuthorize() {
	    close();
	}	
	
//----------------------------------------------
} // class
