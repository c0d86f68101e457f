/*
 * Drives the friends window in two modes set by the options "type". "friends" loads pending
 * invites and friends through two separate requests, and "gift" loads the gifts sent to the
 * current user. Each list is drawn by a DataListCtrl with a row prefab and an options table whose
 * "type" tells the FriendsItemCtrl rows how to render. The rows call the on-click methods. Each
 * sends one request with the row's id or key and, on success, hides or updates that row and lays
 * out both tables again.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class FriendsWidgetCtrl : ScrollWidgetCtrl {

	public GameObject FriendItem;
	public GameObject InviteItem;
	public GameObject GiftItem;
	public GameObject Loader;
	public DataListCtrl FriendsList;
	public DataListCtrl InvitesList;
	public UILabel AlertLabel;

	override public void setOptions(Hashtable options) {
		base.setOptions(options);

		AlertLabel.gameObject.SetActive(false);
		// Loading starts as soon as options arrive; any other type value loads nothing.
		renderItems();
	}

	void renderItems() {
		string type = _options["type"] as string;
		if (type == "friends") {
			getFriends();
		}
		else if (type == "gift") {
			AlertLabel.text = "You have not received any gifts..";
			getGifts();
		}
	}

	void getFriends() {
		IO.api("friend/get_invites",
			new Hashtable(),
			// success
			delegate(Hashtable response) {
				// The widget may be closed before the reply, as render_response checks.
				if (!this) return;
				if ((response["status"] as string) == "s") {
					Array items = response["invites"] as Array;
					if (items.length > 0) {
						// Invite rows get their own options so they render as "invites" instead of
						// taking the widget's type.
						InvitesList.renderItems(new Hashtable { { "items", items }, { "componentType", InviteItem }, { "options", new Hashtable { { "type", "invites" } } } });
					}
					Reposition();
				}
			},
			new Hashtable()
		);
		// The two requests are independent, so invites and friends may be drawn in either order.
		IO.api("friend/get_friends",
			new Hashtable(),
			// success
			delegate(Hashtable response) {
				if ((response["status"] as string) == "s") {
					Array items = response["friends"] as Array;
					render_response(items);
				}
			},
			new Hashtable()
		);
	}

	void getGifts() {
		var data = new Hashtable();
		data.Add("type", "gifts");
		// Only gifts addressed to the logged-in user are requested.
		data.Add("touid", Main.instance.user.user_id);

		IO.api("feed/get_feeds", data,
			// success
			delegate(Hashtable response) {
				if (response["gifts"] != null) {
					Array items = response["gifts"] as Array;
					render_response(items);
				}
			}, 
			new Hashtable()
		);
	}

	void render_response(Array items) {
        // Unity treats a destroyed component as false, so replies that arrive after the widget
        // closes are dropped.
        if (!this || !this.gameObject)
            return;

		GameObject item = null;
		string type = _options["type"] as string;
		if (type == "friends") {
			item = FriendItem;
		}
        else if (type == "gift") {
			item = GiftItem;
		}

		if (items.length > 0) {
			// Rows receive the widget's own options, so their "type" matches the one chosen here.
			FriendsList.renderItems(new Hashtable { { "items", items }, { "componentType", item }, { "options", _options } });
			AlertLabel.gameObject.SetActive(false);
		}
		else
			AlertLabel.gameObject.SetActive(true);

		Loader.SetActive(false);
		Reposition();
	}

	virtual public void Reposition() {
		(FriendsList.GetComponent<UITable>() as UITable).Reposition();
		(InvitesList.GetComponent<UITable>() as UITable).Reposition();
		// Both tables are laid out again 0.01 seconds later, after the frame in which rows
		// changed.
		StartCoroutine(_Reposition());
	}

	virtual public System.Collections.IEnumerator _Reposition() {
		yield return new WaitForSeconds(0.01f);
		(FriendsList.GetComponent<UITable>() as UITable).Reposition();
		(InvitesList.GetComponent<UITable>() as UITable).Reposition();
	}

	virtual public void onClickBtnDelete(FriendsItemCtrl item) {

		string UID = item.getUID();

		IO.api("friend/delete_friend",
			new Hashtable { {"oid", UID } },

			// success
			delegate(Hashtable response) {
				if ((response["status"] as string) == "s") {
					UserBase user = Main.instance.userStore.getUser(UID);
					// "[ff5050]" and "[-]" are label colour markup around the name.
					Util.showNotification("You are no more friends with [ff5050]" + user.name() + "[-]", "friends");
					item.gameObject.SetActive(false);
					Reposition();
				}
			},
			new Hashtable()
		);
	}

	virtual public void onClickBtnGift(FriendsItemCtrl item) {

		string UID = item.getUID();

		IO.api("gift/send_gift",
			new Hashtable { {"oid", UID } },

			// success
			delegate(Hashtable response) {
				if ((response["status"] as string) == "s") {
					Util.showNotification("Gift sent successfully!", "chips");
					item.disableBtnGift();
				} else {
					// Maps the server's "error" codes to messages; a code not in this table gives
					// an empty message between the colour tags.
					Hashtable errors = new Hashtable {
						{"nf", "This user is not your friend!" },
						{"dl", "You can gift a friend only once a day!" }
					};
					Util.showNotification("[ff5050]" + errors[response["error"]] + "[-]", "close_x");
					// The button is disabled on failure as well, so this row cannot send the gift
					// again.
					item.disableBtnGift();
				}
			},
			new Hashtable()
		);
	}

	virtual public void onClickBtnAccept(FriendsItemCtrl item) {
		string UID = item.getUID();

		IO.api("friend/accept_invite",
			new Hashtable { {"oid", UID } },
			// success
			delegate(Hashtable response) {
				UserBase user = Main.instance.userStore.getUser(UID);

				if ((response["status"] as string) == "s") {
					Util.showNotification("You are now friends with [99ff33]" + user.name() + "[-]", "friends");
					item.gameObject.SetActive(false);
					Reposition();
				}

				// An "isf" reply means the users are already friends, and the row is hidden just
				// as on success.
				if ((response["err"] as string) == "isf" ) {
					Util.showNotification("You are already friends with [99ff33]" + user.name() + "[-]", "friends");
					item.gameObject.SetActive(false);
					Reposition();
				}
				// The friend lists are requested again once the accept request has finished.
				getFriends();
			},
			new Hashtable()
		);
	}

	virtual public void onClickBtnReject(FriendsItemCtrl item) {
		string UID = item.getUID();

		IO.api("friend/delete_invite",
			new Hashtable { {"oid", UID } },

			// success
			delegate(Hashtable response) {
				if ((response["status"] as string) == "s") {
					item.gameObject.SetActive(false);
					Reposition();
				}
				// The lists are requested again whatever the status.
				getFriends();
			},
			new Hashtable()
		);
	}

	virtual public void onClickBtnOpen(FriendsItemCtrl item) {
		// The gift key, not the user id, tells the server which gift to open.
		string key = (string)item.getKey();

		IO.api("gift/open_gift",
			new Hashtable { {"k", key } },

			// success
			delegate(Hashtable response) {
				if ((response["status"] as string) == "s") {
					item.showCash();
				}
			},
			new Hashtable()
		);
	}

}
