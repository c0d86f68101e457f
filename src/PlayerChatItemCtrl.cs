/*
 * Renders one feed row in the table chat from a feed's "n" data. The "a" code picks the layout:
 * new hand, cards, a win with amount and optional hand name, or a player message. A row names its
 * user when one is found, otherwise it falls back to the table's name, and its avatar click opens
 * that user's profile.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class PlayerChatItemCtrl : MonoEventDispatcher
{
	public UIButton PhotoFrame;
	public ThumbCtrl Thumb;
	public UILabel Name;
	public UILabel Message;
	public UILabel Cards;
	
	private UserBase _user;

	public virtual void Awake () {
		// Labels start empty, so a row with an unknown "a" code shows no text.
		Name.text = string.Empty;
		Message.text = string.Empty;
		Cards.text = string.Empty;
	}
	
	public virtual void setData(Hashtable feed){
		Hashtable data = feed["n"] as Hashtable;
		string type = (string)data["a"];
		switch(type){
			case "nh":
				Cards.gameObject.SetActive(false);
				Message.text = "Starting new hand";
				break;
			case "tc":
				Message.gameObject.SetActive(false);
				// "tc" rows hide the message and list the card names separated by spaces.
				Cards.text = Util.getCardNames((UnityScript.Lang.Array)data["c"]).join(" ");
				break;
			case "w":
				if((data["w"] as Hashtable)["crds"] != null)
					Cards.text = Util.getCardNames((UnityScript.Lang.Array)(data["w"] as Hashtable)["crds"]).join(" ");
				else
					Cards.gameObject.SetActive(false);
				// Win amount is read from "w.w"; a hand id in "w.h" adds its localized name in
				// colored brackets.
				string message = "Wins $" + Util.formatCashPostFix(System.Convert.ToInt64((data["w"] as Hashtable)["w"])) + " ";
				if((data["w"] as Hashtable)["h"] != null){
					Hashtable itemConf = Items.getItem((string)(data["w"] as Hashtable)["h"]);
					message += "[4DDBFF](" + Util.locale(itemConf, "n") + ")[-] ";
				}
				Message.text = message;
				// The winner's id comes from the "w.u" path, with an empty string when absent.
				_user = Main.instance.userStore.getUser(Util.getStr(data, "w.u", string.Empty));
				break;
			case "pc":
				Cards.gameObject.SetActive(false);
				Message.text = (string)data["m"];
				_user = Main.instance.userStore.getUser(data["u"].ToString());
				break;
		}
		
		// Only "w" and "pc" rows look up a user; other rows, or ids the store cannot resolve, get
		// the default image, a disabled frame and the grey table name.
		if(_user == null){
			PhotoFrame.isEnabled = false;
			Thumb.setUrl(Util.getThumb(Util.getImageConf("DN")));
			if(PokerRoomPanelCtrl.instance)
				Name.text = "[cecece]" + Util.locale(PokerRoomPanelCtrl.instance._itemConf, "n") + "[-]";
			else
				Name.text = "[cecece]Table[-]";
		}else{
			Thumb.setAvatar(_user);
			Name.text = (string)_user.info("n");
		}
	}
	
	public virtual void onClickUserAvatar(){
		if(_user != null)
			UIController.instance.showProfileWindow(_user.user_id);
	}

}
