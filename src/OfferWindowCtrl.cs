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
	private Hashtable _offer_conf;
	public OfferWindowCtrl() //constructor
	{
	_offer_conf = new Hashtable();
	}

	/// <summary>
	/// Runs as a coroutine, so callers must start it with StartCoroutine or nothing below executes.
	/// </summary>
	public virtual IEnumerator setOptions(Hashtable options)
	{
		base.setOptions((object) options);
		object offerIdValue = options["ofid"];
		if (!(offerIdValue is string))
		offerIdValue = RuntimeServices.Coerce(offerIdValue, typeof(string));
		string offer_id = (string) offerIdValue;
		// The offer config must have "LEN" and "C" tables; a missing one throws on the lookups
		// below.
		Hashtable offerConf = Items.getItem(offer_id);
		_offer_conf = offerConf;
		// The claim button keeps its default label unless the config supplies "bt".
		if ((bool) !RuntimeServices.EqualityOperator((offerConf["LEN"] as Hashtable)["bt"], null))
		{
			UILabel btnLabel = BtnLabel;
			object btnText = (offerConf["LEN"] as Hashtable)["bt"];
			if (!(btnText is string))
			btnText = RuntimeServices.Coerce(btnText, typeof(string));
			btnLabel.text = (string) btnText;
		}
		UILabel titleLabel = Title;
		object titleText = (offerConf["LEN"] as Hashtable)["n"];
		if (!(titleText is string))
		titleText = RuntimeServices.Coerce(titleText, typeof(string));
		titleLabel.text = (string) titleText;
		Thumb.setUrl(Util.getThumb(offerConf));
		UILabel descriptionLabel = Description;
		object descriptionText = (offerConf["LEN"] as Hashtable)["d"];
		if (!(descriptionText is string))
		descriptionText = RuntimeServices.Coerce(descriptionText, typeof(string));
		descriptionLabel.text = (string) descriptionText;
		object configValue = offerConf["C"];
		if (!(configValue is Hashtable))
		configValue = RuntimeServices.Coerce(configValue, typeof(Hashtable));
		Hashtable offer_config = (Hashtable) configValue;
		bool valid = (bool) true;
		// One-time offers ("oto") and banners ("bnr") are marked not valid.
		if (RuntimeServices.EqualityOperator(offer_config["oto"], "1") || RuntimeServices.EqualityOperator(offer_config["bnr"], "1"))
		valid = false;
		// valid is a bool and never equals null, so this branch depends only on whether "vt" is
		// set.
		if (!RuntimeServices.EqualityOperator(valid, null) && (bool) !RuntimeServices.EqualityOperator(offer_config["vt"], null))
		{
			((UnityEngine.Component) Validity).gameObject.SetActive(true);
			StartCoroutine(updateValidity());
		}
		else
		{
			object nameValue = offerConf["name"];
			if (!(nameValue is string))
			nameValue = RuntimeServices.Coerce(nameValue, typeof(string));
			string offer_name = (string) nameValue;
			// Daily and hourly bonuses without an expiry show a fixed next-bonus hint; other
			// offers hide the label.
			if (RuntimeServices.op_Member(offer_name, new string[]{"DAILY_BONUS", "HOURLY_BONUS"}))
			{
				Hashtable messages = (Hashtable) new Hash();
				messages.Add("" + ((object) "DAILY_BONUS") + "", "" + ((object) "Next bonus in 24 Hours..") + "");
				messages.Add("" + ((object) "HOURLY_BONUS") + "", "" + ((object) "Next bonus in 1 Hour..") + "");
				Hashtable msg_map = (Hashtable) messages;
				UILabel validityLabel = Validity;
				object messageText = msg_map[offer_name];
				if (!(messageText is string))
				messageText = RuntimeServices.Coerce(messageText, typeof(string));
				validityLabel.text = (string) messageText;
			}
			else
			((UnityEngine.Component) Validity).gameObject.SetActive(false);
		}
		// Banners close themselves after 10 seconds.
		if (RuntimeServices.EqualityOperator(offer_config["bnr"], "1"))
		{
			yield return new UnityEngine.WaitForSeconds(((float) 10));
			close();
		}
	}

	private IEnumerator updateValidity()
	{
		// "vt" must be a numeric string; anything else makes long.Parse throw.
		string remaining_time = Util.formatRemainingTime(long.Parse((_offer_conf["C"] as Hashtable)["vt"] as string));
		// A null from formatRemainingTime is taken as expired and the window is dismissed through
		// the window mask.
		if (remaining_time != (string) null)
		{
			string validity_msg = "Offer expires in " + remaining_time + "[-]";
			// Stops the loop once the label has been destroyed with the window.
			if ((UnityEngine.Object) Validity != (UnityEngine.Object) null)
			{
				Validity.text = validity_msg;
				yield return new UnityEngine.WaitForSeconds(((float) 1));
				// Each tick starts a fresh coroutine, so the label refreshes once per second until
				// expiry or close.
				_updateValidity();
			}
		}
		else
		WindowManager.instance.onClickWindowMask();
	}

	private void _updateValidity()
	{
		OfferWindowCtrl self = this;
		StartCoroutine(self.updateValidity());
	}

	public virtual void onClickBtnClaim()
	{
		// The button is held pressed while the claim request is pending.
		BtnClaim.SetState(UIButtonColor.State.Pressed, true);
		Util.showNotification("" + ((object) "Please wait...") + "", "" + ((object) "gf") + "");
		Main.instance.user.claimOffer(_offer_conf, new HashtableCallable(delegate(Hashtable response) {
			// On a failed or null response the window stays open and nothing more is shown.
			if ((bool) !RuntimeServices.EqualityOperator(response, null) && RuntimeServices.EqualityOperator(response["status"], "s"))
			{
				// Chips are read from the nested path "_ofcl.dbup.c", defaulting to 0, in which
				// case no notification is shown.
				long chips = (long) Util.getInt((Hashtable) response, (string) "_ofcl.dbup.c", (int) 0);
				if (chips > 0)
				{
					object nameValue = _offer_conf["name"];
					if (!(nameValue is string))
					nameValue = RuntimeServices.Coerce(nameValue, typeof(string));
					string offer_name = (string) nameValue;
					if (RuntimeServices.op_Member(offer_name, new string[]{"DAILY_BONUS", "HOURLY_BONUS"}))
					Util.showNotification("" + ((object) "You have collected ") + "[ffff66]" + ((object) chips) + "" + ((object) " Chips![-]\n") + "" + ((object) " Collect bigger bonuses on higher levels!") + "", "" + ((object) "gf") + "");
					else
					Util.showNotification("" + ((object) "You have collected \n ") + "[ffff66]" + ((object) chips) + "" + ((object) " Chips![-]") + "", "" + ((object) "gf") + "");
				}
				close();
			}
		}));
	}

	/// <summary>
	/// Adapts a Hashtable handler to ICallable; a missing or non-Hashtable first argument arrives
	/// as null.
	/// </summary>
	private sealed class HashtableCallable : ICallable {
		private readonly Action<Hashtable> _handler;
		public HashtableCallable(Action<Hashtable> handler)
		{
			_handler = handler;
		}
		public object Call(object[] args)
		{
			_handler(args != null && args.Length > 0 ? args[0] as Hashtable : null);
			return null;
		}
	}
}
