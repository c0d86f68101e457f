/*
 * Renders one row of the friends window, with the options "type" choosing a friend, invite or gift
 * layout, and passes the row's button clicks to the FriendsWidgetCtrl above it. setData must run
 * first, because it subscribes to two user-wide gift events, stores the row data in _data and
 * fills in the avatar, the name and the gift state. getUID, getKey and showCash read that same
 * _data later. OnDestroy unsubscribes from the events.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class FriendsItemCtrl : ScrollWidgetCtrl {

	public ThumbCtrl Thumb;
	public UILabel Name;
	public UILabel Cash;
	public GameObject BtnGift;
	public GameObject BtnOpen;
	/// <summary>
	/// Row data as handed to setData; its "item" is a user id string for friend and invite rows and
	/// a gift table for gift rows.
	/// </summary>
	private Hashtable _data;

	virtual public void setData(object data) {
		Main.instance.user.addEventListener("SEND_GIFT_TO_ALL", new CallableAction<Hashtable>(onSendGift));
		Main.instance.user.addEventListener("ACCEPT_GIFT_FROM_ALL", new CallableAction<Hashtable>(onAcceptGift));
		_data = data as Hashtable;
		Hashtable options = (data as Hashtable)["options"] as Hashtable;
		string type = options["type"] as string;
		string uID = null;
		UserBase user = null;
		if (type == "friends") {
			uID = (data as Hashtable)["item"] as string;
			user = Main.instance.userStore.getUser(uID);
			renderFriendItem(user);
			checkGift(uID);
		} else if (type == "invites") {
			uID = (data as Hashtable)["item"] as string;
			user = Main.instance.userStore.getUser(uID);
			renderInviteItem(user);
		} else if (type == "gift") {
			Hashtable item = (data as Hashtable)["item"] as Hashtable;
			// In a gift table, "f" holds the sender's id.
			uID = (string)item["f"];
			user = Main.instance.userStore.getUser(uID);
			renderGiftItem(user, item);
			checkGift(uID);

			// check if the gift is expired
			long gift_time = System.Convert.ToInt64(item["t"]);
			// if the gift is older than 1 day - destroy it
			if (Main.instance.user.now() > gift_time + 86400)
				DestroyImmediate(gameObject);
		}
    }

	/// <summary>
	/// Any send-to-all event disables this row's gift button, whatever the row type.
	/// </summary>
	void onSendGift(Hashtable @event) {
		disableBtnGift();
	}

	void onAcceptGift(Hashtable @event) {
		// Only gift rows hold a table with the amount; friend and invite rows hold a plain id.
		if (_data["item"] is Hashtable) showCash();
	}

	void renderFriendItem(UserBase user) {
		Thumb.setAvatar(user);
		UILabel label = Name.GetComponent("UILabel") as UILabel;
		string name = (string)user.name();
		label.text = Util.ellipsis(name, 29);
	}

	void renderInviteItem(UserBase user) {
		Thumb.setAvatar(user);
		UILabel label = Name.GetComponent("UILabel") as UILabel;
		string name = (string)user.name();
		label.text = Util.ellipsis(name, 29);
	}

	void renderGiftItem(UserBase user, Hashtable gift) {
		Thumb.setAvatar(user);
		UILabel label = Name.GetComponent("UILabel") as UILabel;
		string name = (string)user.name();
		label.text = Util.ellipsis(name, 29);

		// "_c" must convert to a number; when it is above zero, the cash label replaces the open
		// button as soon as the row is drawn.
		int count = System.Convert.ToInt32(gift["_c"]);

		if (count > 0)
			showCash();
	}
	
	/// <summary>
	/// Disables the gift button when the user's "tlgs" info holds a time for this id and the FGRI
	/// game setting has not yet passed since that time. For example, a stored 1000 with FGRI 86400
	/// and now at 50000 gives 50000 &lt; 87400, so the button is disabled. A missing table, a
	/// missing entry or zero leaves it enabled.
	/// </summary>
	void checkGift(string user_id) {
		// check if user sent this friend a gift today
		Hashtable ud = Main.instance.user.info("tlgs", null) as Hashtable;
		if (ud != null) {
			int count = ud[user_id] != null ? System.Convert.ToInt32(ud[user_id]) : 0;
			if (count > 0) {
				long time = Main.instance.user.now();
				long delay = long.Parse(Util.getGameConf("FGRI").ToString());
				if (time < count + delay)
					disableBtnGift();
			}
		}
	}

	virtual public void disableBtnGift() {
		// The button reference may be unset, so it is checked before use.
		if(BtnGift) BtnGift.GetComponent<UIButton>().isEnabled = false;
	}

	virtual public void showCash() {
		Hashtable item = (_data as Hashtable)["item"] as Hashtable;
		BtnOpen.SetActive(false);
		Cash.gameObject.SetActive(true);
		// The amount shown comes from the gift table's "dbup" entry, under key "c".
		Cash.text = "$" + Util.formatCash(System.Convert.ToInt64((item["dbup"] as Hashtable)["c"]));
	}

	virtual public void onClickBtnDelete() {
		FriendsWidgetCtrl Parent = GetComponentInParent(typeof(FriendsWidgetCtrl)) as FriendsWidgetCtrl;
		Parent.onClickBtnDelete(this);
	}

	virtual public void onClickBtnGift() {
		FriendsWidgetCtrl Parent = GetComponentInParent(typeof(FriendsWidgetCtrl)) as FriendsWidgetCtrl;
		Parent.onClickBtnGift(this);
	}

	virtual public void onClickBtnAccept() {
		FriendsWidgetCtrl Parent = GetComponentInParent(typeof(FriendsWidgetCtrl)) as FriendsWidgetCtrl;
		Parent.onClickBtnAccept(this);
	}

	virtual public void onClickBtnReject() {
		FriendsWidgetCtrl Parent = GetComponentInParent(typeof(FriendsWidgetCtrl)) as FriendsWidgetCtrl;
		Parent.onClickBtnReject(this);
	}

	virtual public void onClickBtnOpen() {
		FriendsWidgetCtrl Parent = GetComponentInParent(typeof(FriendsWidgetCtrl)) as FriendsWidgetCtrl;
		Parent.onClickBtnOpen(this);
	}

	virtual public string getUID() {
		// Friend and invite rows give the id directly, and gift rows fall back to the sender id
		// under "f".
		string uid = _data["item"] as string;
		if (uid == null)
			uid = (string)(_data["item"] as Hashtable)["f"];
		return uid;
	}

	virtual public object getKey() {
		return (_data["item"] as Hashtable)["k"];
	}		

	virtual public void onClickUserAvatar() {
		string user_id = getUID();
		UIController.instance.showProfileWindow(user_id);
		close();
	}

	virtual public void OnDestroy() {
		Main.instance.user.removeEventListener("SEND_GIFT_TO_ALL", new CallableAction<Hashtable>(onSendGift));
		Main.instance.user.removeEventListener("ACCEPT_GIFT_FROM_ALL", new CallableAction<Hashtable>(onAcceptGift));
	}

}
