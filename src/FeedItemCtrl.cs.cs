/*
 * Shows one feed entry: the poster's name, the filtered message, the relative time and the avatar.
 * Delete and block buttons appear depending on who posted and whose feed it is. setData must run
 * first, because getKey, onClickUserAvatar and setDeleted read the entry or user it stores. Button
 * clicks go to the parent FeedWidgetCtrl. For the current user's own posts, an info-update
 * listener is added and then removed on destroy.
 */
using UnityEngine;
using System;
using System.Collections;
using Boo.Lang.Runtime;

[Serializable]
public class FeedItemCtrl : ScrollWidgetCtrl
{
	public UILabel Message;
	public UILabel UserName;
	public UILabel TimeLabel;
	public UIButton BtnDelete;
	public GameObject BtnBlockUser;
	public ThumbCtrl Thumb;

	private System.Collections.Hashtable _data;
	private UserBase _user;

	public virtual void setData (object data)
	{
		_data = data as System.Collections.Hashtable;
		System.Collections.Hashtable item = _data ["item"] as System.Collections.Hashtable;

		gameObject.SetActive (true);
		BtnBlockUser.SetActive (false);

		_user = Main.instance.userStore.getUser (((item ["f"]) as string));
		Message.text = Util.filterFoulLang (((item ["m"]) as string));

		if (_user != null) {
			UserName.text = (_user.name () as string);
		}

		// Only the current user's own posts listen for profile changes, so their name and avatar
		// refresh in place; they also get a different name color.
		if (_user == Main.instance.user) {

			Main.instance.user.addEventListener ("ON_INFO_UPDATE", new DelegateCallable (onUserInfoUpdate));
			this.UserName.color = Util.getColor (8, 245, 255, 255);
		} else {
			this.UserName.color = Util.getColor (241, 255, 8, 255);
		}

		TimeLabel.text = Util.timeAgo (Boo.Lang.Runtime.RuntimeServices.UnboxInt64 (item ["t"]));


		// Delete is offered on one's own posts and on every post in a feed whose target is the
		// current user. The target is the id FeedWidgetCtrl stored when the list rendered.
		var delete = false;
		if (object.Equals (item ["f"], Main.instance.user.user_id) || FeedWidgetCtrl.currentFeedTargetId == Main.instance.user.user_id) {
			delete = true;
		}
		BtnDelete.gameObject.SetActive (delete);

		Thumb.setAvatar (_user);

	}

	void onUserInfoUpdate ()
	{
		this.UserName.text = (Main.instance.user.name () as string);
		Thumb.setAvatar (Main.instance.user);
	}

	public virtual void onClickBtnDelete ()
	{
		FeedWidgetCtrl feedWidget = GetComponentInParent (typeof(FeedWidgetCtrl)) as FeedWidgetCtrl;
		feedWidget.onClickBtnDelete (this);
	}


	/// <summary>
	/// After a delete the item stays in place with a placeholder text; blocking is offered only
	/// when the poster is someone else known to the user store.
	/// </summary>
	public virtual void setDeleted ()
	{
		Message.text = "Message has been deleted!";
		if (_user != null && _user != Main.instance.user) {
			BtnBlockUser.SetActive (true);
		}
	}


	public virtual void onClickBtnBlockUser ()
	{
		FeedWidgetCtrl feedWidget = GetComponentInParent (typeof(FeedWidgetCtrl)) as FeedWidgetCtrl;
		feedWidget.onClickBtnBlockUser (_user);
	}


	public virtual object getKey ()
	{
		System.Collections.Hashtable item = _data ["item"] as System.Collections.Hashtable;
		return item ["k"];
	}

	public virtual void onClickUserAvatar ()
	{
		System.Collections.Hashtable item = _data ["item"] as System.Collections.Hashtable;

		UIController.instance.showProfileWindow (((item ["f"]) as string));
		close ();
	}

	public virtual void removeListener ()
	{
		// A new wrapper works here because DelegateCallable equality compares the wrapped
		// delegate, so it matches the one added in setData.
		Main.instance.user.removeEventListener ("ON_INFO_UPDATE", new DelegateCallable (onUserInfoUpdate));
	}

	public virtual void OnDestroy ()
	{
		removeListener ();
	}
}
