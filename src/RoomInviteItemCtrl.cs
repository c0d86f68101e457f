/*
 * A row in the room invite list that shows one user and sends that user an invite to the current
 * poker room. setData reads a user id from the row's data, looks the user up in the shared user
 * store and draws the avatar and name. onClickBtnInvite posts the room id and user id to the
 * server. When the reply arrives, it closes the row and shows a notification.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
[Serializable]
public class RoomInviteItemCtrl : ScrollWidgetCtrl
{
	public ThumbCtrl Thumb;
	public UILabel Name;
	private Hashtable _data;
	private UserBase _user;
	/// <summary>
	/// Expects a Hashtable that holds the user's id under "item". Values of any other type go
	/// through the runtime coercion before they are cast.
	/// </summary>
	public virtual void setData(object data)
	{
		object dataValue = data;
		if (!(data is Hashtable))
		{
			dataValue = RuntimeServices.Coerce(dataValue, typeof(Hashtable));
		}
		_data = (Hashtable)dataValue;
		object userIdValue = _data["item"];
		if (!(userIdValue is string))
		{
			userIdValue = RuntimeServices.Coerce(userIdValue, typeof(string));
		}
		_user = Main.instance.userStore.getUser((string)userIdValue);
		renderItem();
	}
	private void renderItem()
	{
		Thumb.setAvatar(_user);
		object name = _user.name();
		if (!(name is string))
		{
			name = RuntimeServices.Coerce(name, typeof(string));
		}
		Name.text = (string)name;
	}
	/// <summary>
	/// Returns at once when no poker room panel exists, because the room id is read from it. The
	/// callback treats only a "status" of "s" as success, and it closes the row before it shows
	/// either message.
	/// </summary>
	public virtual void onClickBtnInvite()
	{
		if (PokerRoomPanelCtrl.instance == null)
		{
			return;
		}
		Hashtable vars = new Boo.Lang.Hash();
		vars.Add("rmid", PokerRoomPanelCtrl.instance._room.room_id);
		vars.Add("uid", _user.user_id);
		IO.api("rooms/invite_to_room", vars, delegate(Hashtable response)
		{
			string message;
			if (RuntimeServices.EqualityOperator(response["status"], "s"))
			{
				// The [FFFF00] ... [-] markup colours the user's name yellow in the NGUI
				// notification label.
				message = "You have invited [FFFF00]" + _user.name() + "[-] to join the room!";
			}
			else
			{
				message = "Your request cannot be completed!";
			}
			close();
			Util.showNotification(message, "gf");
		}, new Boo.Lang.Hash());
	}
}
