/*
 * Loads a feed from the server, lists it, and handles posting, deleting and blocking for its
 * items. setOptions drives setup: it adds the post row, decides whether block management shows,
 * then requests the feed. The response picks an item prefab by feed type and renders the records
 * through FeedsList. The received list is cached in _feed_items, and later posts and deletes edit
 * that cache, so the view is re-rendered or repositioned without a new request.
 * currentFeedTargetId is static and is read by every FeedItemCtrl for its delete button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Boo.Lang.Runtime;

[Serializable]
public class FeedWidgetCtrl : ScrollWidgetCtrl
{
	public GameObject FeedItem;
	public GameObject NotificationItem;
	public GameObject FeedPostWidget;
	public GameObject ReleaseNoteItem;

	public DataListCtrl FeedsList;
	public UIWidget PostWidgetContainer;
	public UILabel AlertLabel;
	public GameObject Loader;
	public GameObject ListContainer;
	public GameObject BtnManageBlocks;
	/// <summary>
	/// Each render sets this to the feed's touid; because it is static, it holds the value of
	/// whichever feed rendered last.
	/// </summary>
	[NonSerialized]
	public static string currentFeedTargetId;

	private UnityScript.Lang.Array _feed_items;

	public virtual void Awake ()
	{
		AlertLabel.gameObject.SetActive (false);
	}

	public override void setOptions (System.Collections.Hashtable options)
	{
		base.setOptions (options);

		// A missing show_post key counts as true, so the post row appears unless the option is
		// explicitly false.
		if (options ["show_post"] == null || Boo.Lang.Runtime.RuntimeServices.ToBool (options ["show_post"])) {
			addFeedPostWidget ();
		} else {
			PostWidgetContainer.gameObject.SetActive (false);
		}

		// Block management appears only on the profile comments feed whose target is the current
		// user.
		if (object.Equals (_options ["feed_type"], "profile_comments") && object.Equals (_options ["touid"], Main.instance.user.user_id)) {
			BtnManageBlocks.SetActive (true);
		} else {
			BtnManageBlocks.SetActive (false);
		}

		renderFeed ();
	}

	void addFeedPostWidget ()
	{
		GameObject item = Util.createInstance (FeedPostWidget, PostWidgetContainer.gameObject);

		// The post row takes the top of the widget, so the list moves down to a local y of -90 to
		// sit below it.
		var offset = -90;
		var currPos = ListContainer.transform.localPosition;
		currPos.y = offset;
		ListContainer.transform.localPosition = currPos;
	}

	void renderFeed ()
	{
		var touid = _options ["touid"] as string;
		var feed_type = _options ["feed_type"] as string;

		getFeedItems (touid, feed_type, new DelegateCallable (renderFeed_response));
	}

	void renderFeed_response (UnityScript.Lang.Array items)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// response that arrives after the widget is gone is dropped.
		if ( this == null || this.gameObject == null ){
			return;
		}

		currentFeedTargetId = _options ["touid"] as string;

		this._feed_items = items;

		GameObject prefab = null;

		var feed_type = _options ["feed_type"];
		if ( object.Equals (feed_type, "notifications") ){
			prefab = NotificationItem;
		} else if ( object.Equals (_options["prefab_name"], "ReleaseNoteItem") ) {
			prefab = ReleaseNoteItem;
		} else {
			prefab = FeedItem;
		}


		Loader.SetActive (false);

		// An empty list shows the alert label instead of rendering any items.
		if (items.length > 0) {
			FeedsList.SendMessage ("renderItems", new Boo.Lang.Hash{
				{
					"items",
					items
				},
				{
					"componentType",
					prefab
				}
			});
			AlertLabel.gameObject.SetActive (false);
		} else {
			AlertLabel.gameObject.SetActive (true);
		}

		// delay for a while so the collided boxes can detect the scroll mask
		Reposition ();
	}

	public virtual void Reposition ()
	{
		UITable table = (UITable)FeedsList.GetComponent (typeof(UITable));
		table.Reposition ();

		StartCoroutine (_Reposition ());
	}

	public virtual System.Collections.IEnumerator _Reposition ()
	{
		yield return new WaitForSeconds (0.01f);
		if (this.gameObject == null)
			yield break;
		UITable table = (UITable)FeedsList.GetComponent (typeof(UITable));
		table.Reposition ();
	}

	void getFeedItems (string touid, string feed_type, Boo.Lang.ICallable callback)
	{
		var data = new System.Collections.Hashtable {
			{ "touid", touid },
			{ "type", feed_type },
		};

		// Only a non-null response reaches the callback. The records sit under a key named after
		// the feed type and are reversed before rendering.
		IO.api ("feed/get_feeds", data, new DelegateCallable (delegate(System.Collections.Hashtable response) {

			if (response != null) {
				UnityScript.Lang.Array record_set = response [feed_type] as UnityScript.Lang.Array;
				record_set.Reverse ();
				callback.Call (new object[] { record_set });

			}
		}), new Boo.Lang.Hash{

		});
	}


	public virtual void onClickBtnPostComment (FeedPostWidgetCtrl post_widget)
	{
		var msg = post_widget.TxtMessage.text;
		msg = Util.stripText (msg);

		// The check runs on the stripped text, so input that strips to nothing is refused before
		// any request is sent.
		if (msg == string.Empty) {
			Util.showMessage (new Boo.Lang.Hash {
				{ "msg", "Please enter the message first!" },
				{ "buttons", "Ok" }
			});
			return;
		}

		var data = new System.Collections.Hashtable {
			{ "touid", _options ["touid"] },
			{ "type", _options ["feed_type"] },
			{ "m", msg }
		};


		// The post button stays disabled until the response arrives, whatever the outcome.
		post_widget.BtnPostComment.isEnabled = false;
		IO.api ("feed/add_feed", data, new DelegateCallable (delegate(System.Collections.Hashtable response) {

			post_widget.BtnPostComment.isEnabled = true;
			if (response != null && object.Equals (response ["status"], "s")) {
				post_widget.TxtMessage.text = string.Empty;
				// The new entry from the response goes to the front of the cached list, and the
				// whole list renders again without a refetch.
				_feed_items.Unshift (response ["nfo"]);
				renderFeed_response (_feed_items);

			} else {
				// A null response falls through to the generic error; otherwise the err code
				// selects which alert is shown.
				var err = response != null ? response ["err"] : null;
				if (object.Equals (err, "devblk")) {
					Util.alert ("Not Allowed", "You are not allowed to post messages on this feed");
				} else if (object.Equals (err, "blk")) {
					Util.alert ("Blocked", "You are blocked from posting messages on this feed");
				} else if (object.Equals (err, "blku")) {
					Util.alert ("Blocked", "The player has blocked you from posting messages on this feed");
				} else {
					Util.alert ("Error", "Unable to post feed now! Please try again later.");
				}
			}

		}), new Boo.Lang.Hash ());
	}

	void updateListOnRemove (string key)
	{
		var index = 0;
		// Only the first entry with a matching key is removed, and the loop stops right away so it
		// never keeps enumerating the list it just changed.
		foreach (System.Collections.Hashtable item in _feed_items) {
			if (object.Equals (item ["k"], key)) {
				_feed_items.RemoveAt(index);
				break;
			}
			index++;
		}

		Reposition();
	}

	public virtual void onClickBtnDelete (FeedItemCtrl feedItem)
	{


		var key = feedItem.getKey () as string;

		var data = new System.Collections.Hashtable {
			{ "touid", _options ["touid"] },
			{ "type", _options ["feed_type"] },
			{ "k", key }
		};

		IO.api ("feed/delete_feed", data, new DelegateCallable (delegate(System.Collections.Hashtable response) {

			if (response != null && object.Equals (response ["status"], "s")) {
				// The item stays in place marked deleted, and its entry leaves the cached list.
				feedItem.setDeleted ();
				updateListOnRemove (key);
			}
		}), new Boo.Lang.Hash ());
	}


	public virtual void onClickBtnBlockUser (UserBase from_user)
	{
		var data = new System.Collections.Hashtable {
			{ "touid", _options ["touid"] },
			{ "type", _options ["feed_type"] },
			{ "f", from_user.user_id },
		};

		IO.api ("feed/block_user", data, new DelegateCallable (delegate(System.Collections.Hashtable response) {

			if (response != null && object.Equals (response ["status"], "s")) {
				Util.showNotification ("[ff5050]You have blocked " + from_user.name() + " from posting on your wall[-]", "close_x");
			}
		}), new Boo.Lang.Hash ());
	}


	public virtual void onClickBtnManageBlocks ()
	{
		var wm = WindowManager.instance;
		var container = UIController.instance.ScrollWindowFSWT;

		// Opens a window with a single selected tab holding the blocked users widget, then closes
		// this widget.
		wm.showWindow (container, new Boo.Lang.Hash {
			{
				"tabs", 
				new UnityScript.Lang.Array (new Boo.Lang.Hash[] {

					new Boo.Lang.Hash {
						{ "id", "manage_blocks" },
						{ "label", "MANAGE BLOCKS" },
						{ "selected", true },
						{ "widgets", new UnityScript.Lang.Array (new Boo.Lang.Hash[] {
								new Boo.Lang.Hash{ 
									{ "prefab", UIController.instance.BlockedUsersWidget } 
								},
							})
						},
					},
				}) 
			},
		});

		close ();
	}
}
