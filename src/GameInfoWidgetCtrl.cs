/*
 * Shows the build and the user id on wake, and its buttons open the store, mail, help desk and
 * social pages set in __Config.
 */
using UnityEngine;

[System.Serializable]
public class GameInfoWidgetCtrl : ScrollWidgetCtrl {
	public UILabel Info;

	virtual public void Awake() {
		string userID = Main.instance.user.user_id;
		Info.text = "[ff7878]Build " + __Config.version_str + "[-] [78ceff]UserID #" + userID + "[-]";
	}

	virtual public void onClickBtnRate() {
		Application.OpenURL(__Config.ANDROID_PAGE_URL);
	}

	virtual public void onClickBtnEmail() {
		// %20 and %23 are the percent-encoded space and "#" in the subject.
		string url = "mailto:"+ __Config.DEV_EMAIL+"?subject=dtcasino%20%23" + Main.instance.user.user_id + "%20contact";
		Application.OpenURL(url);
	}

	virtual public void onClickBtnWiki() {
		Application.OpenURL(__Config.HELPDESK_URL);
	}

	virtual public void onClickBtnLike() {
		Application.OpenURL(__Config.FB_PAGE_URL);
	}
}
