/*
 * Shows one friend search result: the avatar and the name shortened by Util.ellipsis with a limit
 * of 29. Clicking opens that user's profile and closes this widget.
 */
using UnityEngine;
using System;
using System.Collections;
using Boo.Lang.Runtime;

[Serializable]
public class FriendSearchItemCtrl : ScrollWidgetCtrl
{
	public ThumbCtrl Thumb;
	public UILabel Name;

	UserBase user;

	public virtual void setData( object data )
	{
		var item = (data as System.Collections.Hashtable)["item"] as System.Collections.Hashtable;
		var user_id = item["uid"] as string;

		// The user is kept so the visit click can read its id.
		user = Main.instance.userStore.getUser( user_id );
		Thumb.setAvatar(user);

		this.Name.text = Util.ellipsis( (string)user.name(), 29);
	}

	public virtual void onClickVisitProfile ()
	{
		var uid = user.user_id;
		UIController.instance.showProfileWindow( uid );

		close ();
	}

}
