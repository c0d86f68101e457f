// Stand-in for the Facebook sign-in plugin's object (CommBridge.FBRoot): a plain stand-in that signs the player in
// as the id of the setting GAME_FACEBOOK_ID and hands the user data to the game's CommBridge receiver.
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook {
	public class FacebookSignIn : MonoBehaviour {
		public virtual void authorize() {
			string id = Settings.Get("GAME_FACEBOOK_ID", "facebook-player-1");
			Hashtable data = new Hashtable {
				{ "response", JsonSerializer.Serialize(new Dictionary<string, string> { { "id", id }, { "name", "Facebook Player " + id } }) },
				{ "accessToken", "standin-token-" + id },
			};
			Player.Post(() => GameObject.Find("CommBridge").SendMessage("bridge_onFBUserData", data));
		}

		public virtual void logOut() {
			Debug.Log("Facebook signed out");
		}
	}
}
