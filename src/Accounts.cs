/*
 * Runs the account actions against the server's account endpoints through IO.api. linkAccount and
 * unlinkAccount report a true or false result to an ICallable. Failures are shown through
 * Util.alert. checkUpdateUserInfo reads the current login's user info, then starts a coroutine
 * that waits and sends the info only when it differs from what the User already stores.
 * unlinkAccount sends its request only after the user confirms in a message dialog, and on success
 * it reloads the application rather than calling back.
 */
using System.Collections;
using Boo.Lang;
using UnityEngine;

public static class Accounts {
	
	public static void linkAccount(string otherUIDKey, ICallable callback ) {
		
		Hashtable param = new Hash();
		param.Add("otherUIDKey", otherUIDKey );
		Hashtable options = new Hash();
		options.Add("signed", true );
		
		// The link request goes out with the "signed" option; the unlink request below does not.
		// The callback gets false before any alert is shown.
		IO.api( "accounts/link" , param, delegate(Hashtable response) {
			if (object.Equals(response["status"], "s")) {
				callback.Call(new object[] { true });
			}
			else {
				callback.Call(new object[] { false });
				if (object.Equals(response["err"], "exists")) {
					// On "exists" the server returns the id of the account already using this
					// login, and the user store supplies that account's name for the alert.
					string oauid = response["oauid"] as string;
					
					UserBase user = Main.instance.userStore.getUser( oauid );
					
					Util.alert("Login Already In Use!",  "Account is already getting used for '" + user.name() + "'" ); 
				}
				else {
					Util.alert("Error",  "ErrorCode: " + response["err"] ); 
				}
				
			}
			
			
		} , options );
	}
	
	
	public static void checkUpdateUserInfo() {
		ILoginHandler login = Login.handler;
		
		login.get_user_info( new CallableAction<Hashtable>(delegate(Hashtable data) {
				
			Hashtable newInfo = new Hash();
		
			// The key joins auth type and user id. For example, type "fb" and id "42" give
			// "fb:42". updateUserInfo uses the same key to find the stored info.
			newInfo["uk"] = login.getAuthType() + ":" + login.getUserID();
			newInfo["e"] = data["email"];
			// The name is URL-escaped here, so the comparison in updateUserInfo is against the
			// escaped text.
			newInfo["n"] = WWW.EscapeURL(data["name"] as string);			
			newInfo["osn"] = SystemInfo.operatingSystem;
			
			Main.instance.StartCoroutine( updateUserInfo(newInfo) );
		}));
		
	}
	
	private static IEnumerator updateUserInfo(Hashtable newInfo) {
		yield return new WaitForSeconds(2); // important, to avoid recursive call of checkUpdateUserInfo
		
		User user = Main.instance.user; 
		// When the account has no stored info, accInfo is null and the new info is sent.
		Hashtable accInfo = user.accounts( newInfo["uk"] as string, null ) as Hashtable;
		// Defaults to sending, which covers an account with no stored info.
		bool update = true;
		
		if (accInfo != null) {
			update = false;
			
			// One differing field is enough to send. Keys that exist only in the stored info are
			// not checked.
			foreach (DictionaryEntry entry in newInfo) {
				if (!object.Equals(entry.Value, accInfo[entry.Key])) {
					update = true;
					break;
				}
			}

		}
		
		if (update) {
			Hashtable @params = new Hash();
			@params.Add("data", JSONUtils.HashtableToJSON(newInfo) );
			
			Hashtable options = new Hash();
			options.Add("signed", true );
			
			// The response is ignored, so a failed update is never reported.
			IO.api("accounts/update_info" , @params, delegate(Hashtable response) {
			} , options );
		}
		
		
	}
	
	public static void unlinkAccount(string otherUIDKey, ICallable callback ) {
		
		Hashtable options = new Hash();
		options.Add("msg", "Are you sure you want unlink this account?");
		options.Add("buttons", "Cancel | Yes. Continue");
		options.Add("hide_close", true);
		// Index 0 is "Cancel" and index 1 is "Yes. Continue", following their order in the buttons
		// string.
		options.Add("callback", new CallableAction<int>(delegate(int btn_index) {
			
			if (btn_index == 1) {
				Hashtable param = new Hash();
				param.Add("otherUIDKey", otherUIDKey);
				
				IO.api( "accounts/unlink" , param, delegate(Hashtable response) {
					
					if (object.Equals(response["status"], "s")) {
						
						// force reload application will be the best option here
						Main.ReloadApplication();
					}
					else {
						Hashtable alertMessages = new Hash();
						alertMessages.Add("isp", "This is your PRIMARY account access... can't be removed");
						alertMessages.Add("nol", "Access not linked anymore");
						alertMessages.Add("nof", "Access information not found");
						alertMessages.Add("onefb", "You need to keep at least one FB or Google login for Account Recovery");
						// An unknown error code shows no alert but still reports false.
						if ( alertMessages[response["err"]] != null )
							Util.alert(  "Account",  alertMessages[response["err"]] as string);
						
						callback.Call(new object[] { false });
					}
					
				} , new Hash() );
			}
			else {
				callback.Call(new object[] { false });
			}
			
			
		}));
		
		Util.showMessage(options);

	}
	
}
