/*
 * Shows one free-chips offer as a button and claims it when clicked. setData must run first: it
 * stores the offer's config in _conf, which the click, claim and disable steps all read. A click
 * waits, may open the game's social or store page, waits again, then asks the user object to claim
 * the offer. When that reply arrives, any collected chips are announced and the button is locked
 * with a Claimed label.
 */
using System;
using System.Collections;
using UnityEngine;
using Hash = Boo.Lang.Hash;

[Serializable]
public class FreeChipsButtonCtrl : ScrollWidgetCtrl
{
	#region global variables
	public UILabel Label;
	public ThumbCtrl Thumb;
	Hashtable _data;
	Hashtable _conf;
	#endregion global variables

	/// <summary>
	/// The row data holds the offer under "item". The label shows the localized name, then the chip
	/// amount in yellow using NGUI colour markup. For example, a name of "Like us" with 500 chips
	/// gives "Like us\n[FFFF00]$500[-]", and a missing amount shows $0.
	/// </summary>
	public virtual void setData(object data) {
		_data = data as Hashtable;
		_conf = _data["item"] as Hashtable;
		string name = Util.locale(_conf, "n");
		string chips = Util.getStr(_conf, "OC.dbup.c", "0");
		Label.text = name + "\n[FFFF00]$" + chips + "[-]";
		Thumb.setUrl(Util.getThumb(_conf));
	}

	public virtual void onClickButton() {
		Util.showNotification("Please wait...", "gf");
		Util.lazyExec("claim_offer", 1f, new CallableAction(delegate () {
			string name = (string)_conf["name"];
		// Only the LIKE_GAME and RATE_GAME offers open a page first. Any other offer goes straight
		// on to the second delayed step.
		if (name == "LIKE_GAME")
			UnityEngine.Application.OpenURL(__Config.FB_PAGE_URL);
		else if (name == "RATE_GAME")
			UnityEngine.Application.OpenURL(__Config.ANDROID_PAGE_URL);

		Util.showNotification("Please wait...", "gf");
		Util.lazyExec("claim_offer", 1f, new CallableAction(delegate () {
				_claim_offer();
			}), this);
		}), this);
	}

	void setDisabled() {
		((UIButton)GetComponent(typeof(UIButton))).isEnabled = false;
		string name = Util.locale(_conf, "n");
		Label.text = name + "\n[FFFF00]Claimed[-]";
	}
	void _claim_offer() {
		Main.instance.user.claimOffer(_conf, new CallableAction<Hashtable>(delegate (Hashtable response) {
			// Unity reports a destroyed component as null, so a reply that comes after the button
			// is gone is dropped.
			if (this == null)
				return;
			// The popup appears only when the response reports a positive chip amount. The button
			// is disabled either way.
			long chips = Util.getLong(response, "_ofcl.dbup.c", 0L);
			if (chips > 0) {
				Hash message = new Hash();
				message.Add("msg", "You have collected \n [ffff66]" + chips + " Chips!");
				message.Add("buttons", " Ok ");
				message.Add("no_queue", true);
				Util.showCharacterMessage(message);
			}
			setDisabled();
		}));
	}
}
