/*
 * Fills one store row from an INAPP_PURCHASES item: its name, chip amount, optional promo text and
 * price. A buy click goes to the MarketWidgetCtrl that contains the row. In live mode, the item
 * named TEST_ITEM is hidden.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class MarketItemCtrl : ScrollWidgetCtrl
{
	#region global variables
	public UILabel Name;
	public UILabel Description;
	public UILabel Offer;
	public UILabel BtnBuy;
	Hashtable _data;
	#endregion global variables

	public virtual void setData(object data) {
		_data = data as Hashtable;
		Hashtable item = _data["item"] as Hashtable;
		Name.text = Util.locale(item, "n");
		long cost = Util.getLong(item, "OB.dbup.c", 0L);
		string sDescription = Util.formatCash(cost) + " Chips";
		if (sDescription == string.Empty)
			Description.gameObject.SetActive(false);
		else
			Description.text = sDescription;
		string sOffer = Util.locale(item, "po");
		// A missing promo text hides the Offer label rather than leaving it blank.
		if (sOffer == string.Empty)
			Offer.gameObject.SetActive(false);
		else
			Offer.text = sOffer;
		// The price string is shown as given, after a dollar sign. With no price, the button keeps
		// whatever text it already had.
		string price = Util.getStr(item, "OB.dbue.rm", string.Empty);
		if (price != string.Empty)
			BtnBuy.text = "$" + price;
		if ("TEST_ITEM".Equals(item["name"]) && __Config.MODE == "live")
			gameObject.SetActive(false);
	}

	public virtual void onClickBtnBuy() {
		string item_id = Util.getStr(_data, "item.item_id", string.Empty);
		// The purchase is handled by the nearest MarketWidgetCtrl up the hierarchy. It receives
		// the item id, or an empty string if the row has none.
		MarketWidgetCtrl x = (MarketWidgetCtrl)(this.GetComponentInParent(typeof(MarketWidgetCtrl)));
		x.onClickBuyItem(item_id);
	}
}
