/*
 * A window for sending a table gift in a poker room, either to one user or to everyone in the
 * room. setOptions must run first: it records the target user and table, publishes the window as
 * the static instance, and renders the TABLE_GIFTS items. Gift items join the gifts list through
 * addToGifts and report a choice through clearSelection. That call unselects the other items and
 * enables each send button only if the user's chips cover the cost. A send looks up the selected
 * gift, posts it to the rooms API, and either closes the window or shows the mapped error.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;
using Hash = Boo.Lang.Hash;

[Serializable]
public class GiftWindowCtrl : ClosableWindowCtrl
{
	#region global variables
	[NonSerialized] public static GiftWindowCtrl instance;
	public GameObject GiftTable;
	public GameObject GiftItem;
	public GameObject ScrollView;
	public UIButton BtnSend;
	public UIButton BtnTable;
	Array gifts = new Array();
	string selected_gift;
	string user_id;
	string table_id;
	#endregion global variables

	public virtual void setOptions(Hashtable options) {
		base.setOptions(options);
		instance = this;
		user_id = (string)options["u"];
		table_id = (string)options["tbid"];
		createGiftItems();
	}

	void createGiftItems() {
		Hashtable group = Items.getGroup("TABLE_GIFTS") as Hashtable;
		Array gift_items = (Array)group["items"];
		// Sorts by the parsed "C.v", larger value first. Because costs are stored negated, -50
		// comes before -100, so cheaper gifts are listed first.
		gift_items.Sort(delegate (Hashtable a, Hashtable b) {
			string aV = (a["C"] as Hashtable)["v"] as string;
			string bV = (b["C"] as Hashtable)["v"] as string;
			return UnityBuiltins.parseInt(bV) - UnityBuiltins.parseInt(aV);
		});
		// Each gift item receives the table id under "options" so it can price itself for this
		// table.
		Hash renderOptions = new Hash();
		renderOptions.Add("items", gift_items);
		renderOptions.Add("componentType", GiftItem);
		Hash itemOptions = new Hash();
		itemOptions.Add("tbid", table_id);
		renderOptions.Add("options", itemOptions);
		GiftTable.SendMessage("renderItems", renderOptions);
	}

	public virtual void addToGifts(GameObject inst) => gifts.Push(inst);
	/// <summary>
	/// Both buttons are re-enabled first, so an earlier cost check cannot leave them disabled for a
	/// cheaper gift. Each gift item other than the chosen one is then unselected.
	/// </summary>
	public virtual void clearSelection(Hashtable item) {
		BtnSend.isEnabled = true;
		BtnTable.isEnabled = true;

		string item_id = item["item_id"] as string;
		selected_gift = item_id;
		foreach (GameObject giftItem in gifts) {
			if (((GiftItemCtrl)giftItem.GetComponent(typeof(GiftItemCtrl)))._item["item_id"] as string != item_id) {
				((GiftItemCtrl)giftItem.GetComponent(typeof(GiftItemCtrl))).setUnselected();
			}
		}

		long chips = Main.instance.user.stats("c");
		// The cost is stored negated and multiplied by the table's "C.gm", as the gift items show it:
		// a "C.v" of -50 at a "C.gm" of 10 costs 500.
		int cost = UnityBuiltins.parseInt((item["C"] as Hashtable)["v"] as string) * -1 * Util.getInt(Items.getItem(table_id), "C.gm", 1);
		// The room's user count minus one is the number of others at the table. Example: with 1200
		// chips, a cost of 500 and 3 others, Send stays enabled, but Table is disabled because
		// 1500 is more than 1200.
		int users = PokerRoomPanelCtrl.instance._room.getUsers().length - 1;
		if (chips < cost)
			BtnSend.isEnabled = false;
		if (chips < cost * users)
			BtnTable.isEnabled = false;
	}

	public virtual void onClickBtnSend() {
		sendGift(new Array(new string[] { user_id }));
	}
	public virtual void onClickBtnTable() {
		// The full room user list is passed, and sendGift joins it into a comma-separated uids
		// parameter.
		Array users = PokerRoomPanelCtrl.instance._room.getUsers();
		sendGift(users);
	}

	/// <summary>
	/// Returns the item_id of the first gift item whose component reports selected, or null if none
	/// is selected. With null, sendGift shows "Select Gift" in place of calling the API.
	/// </summary>
	string getGift() {
		foreach (GameObject gift in gifts) {
			if (((GiftItemCtrl)gift.GetComponent(typeof(GiftItemCtrl))).selected) {
				return ((GiftItemCtrl)gift.GetComponent(typeof(GiftItemCtrl)))._item["item_id"] as string;
			}
		}
		return null;
	}

	public virtual void sendGift(Array to_uids) {
		string uids = to_uids.Join(",");
		string rmid = PokerRoomPanelCtrl.instance._room.room_id;
		string gid = getGift();
		if (gid != null) {
			Hashtable p = new Hash();
			p.Add("uids", uids);
			p.Add("rmid", rmid);
			p.Add("gid", gid);

			IO.api("rooms/send_table_gift", p, onSendGiftResponse, new Hash());
		}
		else {
			Hashtable message = new Hash();
			message.Add("msg", "Select Gift");
			message.Add("hide_close", false);
			Util.showMessage(message);
		}
	}

	/// <summary>
	/// The scroll view's panel is set one depth above the window so the gift list draws over the
	/// window background.
	/// </summary>
	public override void updateDepth(int depth) {
		((UIPanel)gameObject.GetComponent(typeof(UIPanel))).depth = depth;
		((UIPanel)ScrollView.GetComponent(typeof(UIPanel))).depth = depth + 1;
	}

	/// <summary>
	/// The guard drops a reply that arrives after Unity has destroyed the window.
	/// </summary>
	void onSendGiftResponse(Hashtable response) {
		if (this == null)
			return;

		if ("s".Equals(response["status"])) {
			((ClosableWindowCtrl)gameObject.GetComponent(typeof(ClosableWindowCtrl))).close();
		}
		else {
			Hashtable errors = new Hash();
			errors.Add("room", "User not in room");
			errors.Add("gift", "Unknown gift");
			errors.Add("chips", "You do not have enough chips");
			Hash message = new Hash();
			// The error code from the response is the lookup key. An unlisted code gives a null
			// message text.
			message.Add("msg", errors[response["error"]]);
			message.Add("hide_close", false);
			Util.showMessage(message);
		}
	}
}
