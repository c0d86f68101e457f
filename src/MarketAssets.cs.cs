/*
 * Supplies the Soomla store with its catalogue. There is a single Chips currency, no goods or
 * categories, and one currency pack for each item in the INAPP_PURCHASES group. Each pack takes
 * its localized name and description, item id, chip amount ("OB.dbup.c"), market product id
 * ("C.prid") and price ("OB.dbue.rm") from the item's config. Packs are paid for through the
 * market and credit the chips currency.
 */
using System;
using System.Collections;
using Soomla.Store;
using Array = UnityScript.Lang.Array;

[Serializable]
public class MarketAssets : IStoreAssets
{
	#region global variables
	/// <summary>
	/// The id is shared by the currency and every pack, so that buying a pack credits this
	/// currency.
	/// </summary>
	[NonSerialized] public static string CHIPS_CURRENCY_ITEM_ID = "chips";
	[NonSerialized] public static VirtualCurrency CHIPS_CURRENCY = new VirtualCurrency("Chips", "Chips are the currency used in the game", CHIPS_CURRENCY_ITEM_ID);
	#endregion global variables


	public virtual int GetVersion() {
		return 0;
	}

	public virtual VirtualCurrency[] GetCurrencies() {
		return new VirtualCurrency[] { CHIPS_CURRENCY };
	}

	public virtual VirtualGood[] GetGoods() {
		return new VirtualGood[0];
	}

	public virtual VirtualCurrencyPack[] GetCurrencyPacks() {
		Hashtable offers = Items.getGroup("INAPP_PURCHASES") as Hashtable;
		Array items = (Array)offers["items"];
		VirtualCurrencyPack[] mItems = new VirtualCurrencyPack[0];
		foreach (Hashtable item in items) {
			VirtualCurrencyPack currencyPack = new VirtualCurrencyPack(
				Util.locale(item, "n"),
				Util.locale(item, "d"),
				Util.getStr(item, "item_id", string.Empty),
				Util.getInt(item, "OB.dbup.c", 0),
				CHIPS_CURRENCY_ITEM_ID,
				new PurchaseWithMarket(Util.getStr(item, "C.prid", string.Empty), (double)Util.getFloat(item, "OB.dbue.rm", 0)));
			// The array grows by one element per item through the Boo runtime, so the order of the
			// packs follows the order of the group's items.
			mItems = (VirtualCurrencyPack[])Boo.Lang.Runtime.RuntimeServices.AddArrays(typeof(VirtualCurrencyPack), mItems, new VirtualCurrencyPack[] { currencyPack });
		}
		return mItems;
	}

	public virtual VirtualCategory[] GetCategories() {
	 	return new VirtualCategory[0];
	}
}
