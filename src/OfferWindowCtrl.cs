/*
 * Shows one offer looked up by "ofid". The name, description and optional button text come from
 * its "LEN" table, and the thumbnail comes from the offer itself. When the config has "vt", the
 * validity line counts down every second. Otherwise daily and hourly bonuses get a fixed note and
 * other offers hide the line. Banner offers ("bnr" = "1") close themselves after ten seconds.
 * Claiming passes the offer to claimOffer and, on status "s", announces any chips and closes the
 * window.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boo.Lang;
using Boo.Lang.Runtime;
using System.Collections;


[System.Serializable]
public class OfferWindowCtrl : ClosableWindowCtrl {
	public UILabel Title;
	public ThumbCtrl Thumb;
	public UILabel Description;
	public UILabel Validity;
	public UILabel BtnLabel;
	public UIButton BtnClaim;
	private Hashtable _offer_conf = new Hashtable();

	/// <summary>
	/// This is an iterator, so none of its body runs, base.setOptions included, until the returned
	/// IEnumerator is advanced, for example by running it as a coroutine.
	/// </summary>
	public virtual IEnumerator setOptions(Hashtable options)
	{
		base.setOptions(options);
		object offerIdValue = options["ofid"];
		if (!(offerIdValue is string))
		offerIdValue = RuntimeServices.Coerce(offerIdValue, typeof(string));
		string offer_id = (string) offerIdValue;
		Hashtable offerConf = Items.getItem(offer_id);
		_offer_conf = offerConf;
		// "bt" is optional; without it the button keeps its existing label.
		if (!RuntimeServices.EqualityOperator((offerConf["LEN"] as Hashtable)["bt"], null))
		{
			object btnText = (offerConf["LEN"] as Hashtable)["bt"];
			if (!(btnText is string))
			btnText = RuntimeServices.Coerce(btnText, typeof(string));
			BtnLabel.text = (string) btnText;
		}
		object titleText = (offerConf["LEN"] as Hashtable)["n"];
		if (!(titleText is string))
		titleText = RuntimeServices.Coerce(titleText, typeof(string));
		Title.text = (string) titleText;
		Thumb.setUrl(Util.getThumb(offerConf));
		object descriptionText = (offerConf["LEN"] as Hashtable)["d"];
		if (!(descriptionText is string))
		descriptionText = RuntimeServices.Coerce(descriptionText, typeof(string));
		Description.text = (string) descriptionText;
		object configValue = offerConf["C"];
		if (!(configValue is Hashtable))
		configValue = RuntimeServices.Coerce(configValue, typeof(Hashtable));
		Hashtable offer_config = (Hashtable) configValue;
		bool valid = true;
		if (RuntimeServices.EqualityOperator(offer_config["oto"], "1") || RuntimeServices.EqualityOperator(offer_config["bnr"], "1"))
		valid = false;
		if (!RuntimeServices.EqualityOperator(valid, null) && !RuntimeServices.EqualityOperator(offer_config["vt"], null))
		{
			Validity.gameObject.SetActive(true);
			StartCoroutine(updateValidity());
		}
		else
		{
			object nameValue = offerConf["name"];
			if (!(nameValue is string))
			nameValue = RuntimeServices.Coerce(nameValue, typeof(string));
			string offer_name = (string) nameValue;
			// op_Member tests whether the name is one of the two listed bonus names.
			if (RuntimeServices.op_Member(offer_name, new string[]{"DAILY_BONUS", "HOURLY_BONUS"}))
			{
				Hashtable messages = new Hash();
				messages.Add("DAILY_BONUS", "Next bonus in 24 Hours..");
				messages.Add("HOURLY_BONUS", "Next bonus in 1 Hour..");
				object messageText = messages[offer_name];
				if (!(messageText is string))
				messageText = RuntimeServices.Coerce(messageText, typeof(string));
				Validity.text = (string) messageText;
			}
			else
			Validity.gameObject.SetActive(false);
		}
		if (RuntimeServices.EqualityOperator(offer_config["bnr"], "1"))
		{
			yield return new UnityEngine.WaitForSeconds(10f);
			close();
		}
	}

	private IEnumerator updateValidity()
	{
		// "vt" must be a string holding a long. When formatRemainingTime returns null, the offer
		// is treated as expired and the window-mask click handler runs.
		string remaining_time = Util.formatRemainingTime(long.Parse((_offer_conf["C"] as Hashtable)["vt"] as string));
		if (remaining_time != null)
		{
			string validity_msg = "Offer expires in " + remaining_time + "[-]";
			if (Validity != null)
			{
				Validity.text = validity_msg;
				yield return new UnityEngine.WaitForSeconds(1f);
				// Starts a fresh coroutine after each one-second wait, so the text refreshes until
				// the time runs out or Validity is gone.
				_updateValidity();
			}
		}
		else
		WindowManager.instance.onClickWindowMask();
	}

	private void _updateValidity()
	{
		StartCoroutine(updateValidity());
	}

	public virtual void onClickBtnClaim()
	{
		// Keeps the claim button shown as pressed while the request is pending.
		BtnClaim.SetState(UIButtonColor.State.Pressed, true);
		Util.showNotification("Please wait...", "gf");
		Main.instance.user.claimOffer(_offer_conf, new HashtableCallable(delegate(Hashtable response) {
			if (!RuntimeServices.EqualityOperator(response, null) && RuntimeServices.EqualityOperator(response["status"], "s"))
			{
				// The chip count is read from the nested path "_ofcl.dbup.c" and defaults to 0, in
				// which case no notification is shown.
				long chips = Util.getInt(response, "_ofcl.dbup.c", 0);
				if (chips > 0)
				{
					object nameValue = _offer_conf["name"];
					if (!(nameValue is string))
					nameValue = RuntimeServices.Coerce(nameValue, typeof(string));
					string offer_name = (string) nameValue;
					if (RuntimeServices.op_Member(offer_name, new string[]{"DAILY_BONUS", "HOURLY_BONUS"}))
					Util.showNotification("You have collected [ffff66]" + chips + " Chips![-]\n Collect bigger bonuses on higher levels!", "gf");
					else
					Util.showNotification("You have collected \n [ffff66]" + chips + " Chips![-]", "gf");
				}
				// The window closes only on a successful response; any other response leaves it
				// open.
				close();
			}
		}));
	}
}
