/*
 * The in-app purchase store widget. It renders the INAPP_PURCHASES items as MarketItem rows,
 * cheapest first, or shows an alert when there are none. It also starts a Soomla purchase when a
 * row's buy button is pressed. The static instance is set in Awake and cleared in OnDestroy, so it
 * refers to a live widget or to null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;
using Array = UnityScript.Lang.Array;
using Hash = Boo.Lang.Hash;

[Serializable]
public class MarketWidgetCtrl : ScrollWidgetCtrl
{
	#region global variables
	public GameObject MarketItem;
	public DataListCtrl MarketList;
	public UILabel AlertLabel;
	public GameObject Loader;
	[NonSerialized] public static MarketWidgetCtrl instance;
	#endregion global variables

	public virtual void Awake() {
		instance = this;
	}

	public override void setOptions(Hashtable options) {
		base.setOptions(options);
		AlertLabel.gameObject.SetActive(false);
		renderItems();
	}

	void renderItems() {
		Hashtable group = Items.getGroup("INAPP_PURCHASES") as Hashtable;
		Array items = (Array)group["items"];
		// Orders the rows by the price at "OB.dbue.rm", in ascending order. For example, 0.99
		// comes before 4.99, and an item with no price counts as 0, so it comes first.
		items.sort(delegate (Hashtable a, Hashtable b) {
			return Util.getFloat(a, "OB.dbue.rm", 0).CompareTo(Util.getFloat(b, "OB.dbue.rm", 0));
		});
		if (items.length > 0) {
			Hash renderOptions = new Hash();
			renderOptions.Add("items", items);
			renderOptions.Add("componentType", MarketItem);
			renderOptions.Add("options", _options);
			MarketList.renderItems(renderOptions);
		}
		else
			AlertLabel.gameObject.SetActive(true);

		// The loader is hidden whether or not any items were rendered.
		Loader.SetActive(false);
		Reposition();
	}

	/// <summary>
	/// The table is laid out now and again after 0.01 seconds.
	/// </summary>
	public virtual void Reposition() {
		((UITable)MarketList.GetComponent(typeof(UITable))).Reposition();
		StartCoroutine(_Reposition());
	}

	public virtual IEnumerator _Reposition() {
		yield return new WaitForSeconds(0.01f);
		((UITable)MarketList.GetComponent(typeof(UITable))).Reposition();
	}

	public virtual void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// The user id is passed as the purchase payload. A failure to start the purchase is only
	/// logged, and the player sees no message.
	/// </summary>
	public virtual void onClickBuyItem(string item_id) {
		try {
			StoreInventory.BuyItem(item_id, Main.instance.user.user_id);
		}
		catch (Exception e) {
			UnityEngine.Debug.Log("STORE ERROR: " + e.Message);
		}
	}
}
