/*
 * Shows the refer-a-friend promotion text, the signed-in user's own promo code, and either the
 * referral code already recorded or a form to enter one. renderWidget reads these from the
 * PROMOTIONS/REFER_FRIEND item and the user's info. onClickBtnSubmitCode sends the typed code to
 * the server and, when the reply has no error, reruns renderWidget so the view is rebuilt from the
 * user's current info.
 */
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class PromoWidgetCtrl : ScrollWidgetCtrl
{
	public UILabel Message;
	public UILabel ReferralCode;
	public GameObject Form;
	public UIInput InputReferralCode;
	public UILabel PromoCode;

	public PromoWidgetCtrl()
	{
	}

	public override void setOptions(Hashtable options)
	{
		base.setOptions(options);
		renderWidget();
	}

	private void renderWidget()
	{
		object promotionValue = Items.getGroupItem("PROMOTIONS", "REFER_FRIEND");
		if (!(promotionValue is Hashtable))
		{
			promotionValue = RuntimeServices.Coerce(promotionValue, typeof(Hashtable));
		}
		Hashtable promotion = (Hashtable)promotionValue;
		Message.text = Util.locale(promotion, "d");
		// When _rfpcd is the empty string, the entry form is shown; otherwise the form is hidden
		// and the stored code is formatted and shown.
		if (RuntimeServices.EqualityOperator(((UserBase)Main.instance.user).info("_rfpcd"), string.Empty))
		{
			ReferralCode.gameObject.SetActive(false);
			Form.SetActive(true);
		}
		else
		{
			Form.SetActive(false);
			UILabel referralCode = ReferralCode;
			object referralValue = ((UserBase)Main.instance.user).info("_rfpcd");
			if (!(referralValue is string))
			{
				referralValue = RuntimeServices.Coerce(referralValue, typeof(string));
			}
			referralCode.text = Util.formatPromoCode((string)referralValue);
			ReferralCode.gameObject.SetActive(true);
		}
		UILabel promoCode = PromoCode;
		object promoValue = ((UserBase)Main.instance.user).info("pcd");
		if (!(promoValue is string))
		{
			promoValue = RuntimeServices.Coerce(promoValue, typeof(string));
		}
		// The user's own promo code is shown in both branches.
		promoCode.text = Util.formatPromoCode((string)promoValue);
	}

	public virtual void onClickBtnSubmitCode()
	{
		Hashtable hashtable = new Hash();
		hashtable.Add("pcd", InputReferralCode.value);
		Hashtable parameters = hashtable;
		// An empty field is rejected with an alert, and no request is made.
		if (InputReferralCode.value != string.Empty)
		{
			IO.api("offers/refer_friend", parameters, (Hashtable response) =>
			{
				Hashtable hash = new Hash();
				hash.Add("inr", "Invalid request");
				hash.Add("inpcd", "You seem to have entered an invalid refer code");
				hash.Add("ouid", "You can't refer yourself");
				hash.Add("_rfpcd", "You already have a reference");
				hash.Add("RFMC", "This user has reached his maximum refer count");
				Hashtable errorMessages = hash;
				// Any non-null err shows an "Error" alert with the text mapped from the table.
				// Only a reply without err re-renders the widget.
				if (response["err"] != null)
				{
					string title = "Error";
					object message = errorMessages[response["err"]];
					if (!(message is string))
					{
						message = RuntimeServices.Coerce(message, typeof(string));
					}
					Util.alert(title, (string)message);
				}
				else
				{
					renderWidget();
				}
			}, new Hash());
		}
		else
		{
			Util.alert(null, "You need to enter a promo code!");
		}
	}
}
