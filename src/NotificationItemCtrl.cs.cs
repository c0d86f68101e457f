/*
 * Builds one notification row from a feed entry. The n.t type picks the message text, button label
 * and thumbnail sprite, and the button later routes to the matching screen before closing. setData
 * must run before onClickBtnAction, which reads the entry it stores.
 */
using UnityEngine;
using System;
using System.Collections;
using Boo.Lang.Runtime;

[Serializable]
public class NotificationItemCtrl : ScrollWidgetCtrl
{
	public UILabel Message;
	public UISprite Thumb;
	public UILabel TimeLabel;
	public UILabel BtnActionLabel;

	public System.Collections.Hashtable _data;

	public virtual void setData(object data)
	{

		this._data 			= data as System.Collections.Hashtable;
		var indexN				= Boo.Lang.Runtime.RuntimeServices.UnboxInt32( this._data["index"] );
		var item 				= this._data["item"] as System.Collections.Hashtable;
		var from_uid 		= item["f"] as string;


		this.TimeLabel.text =  Util.timeAgo( Boo.Lang.Runtime.RuntimeServices.UnboxInt64(item["t"]) ) ;

		// The sender is looked up only when the entry carries an f id.
		UserBase from_user = null;
		if ( !string.IsNullOrEmpty( from_uid ) ){
			from_user = Main.instance.userStore.getUser(from_uid);

		}


		var ntype 			= Util.getStr( item, "n.t", string.Empty);

		var message 		= string.Empty;
		var action_label = string.Empty;
		// Cases that don't override these keep the defaults: no button label and the notifications
		// sprite.
		var thumb_sprite = "notifications";


		// The switch covers only the listed types; any other type destroys this item and stops.
		switch ( ntype ){

			case "cmt": {
					message 		= "[00ffff]" + from_user.name() + "[-] posted a message on your wall.";
					action_label	= "Goto Wall";
				}
				break;

			case "fr": {
					message 		= "[00ffff]" + from_user.name() + "[-] sent you a friend request.";
					action_label	= "Goto Friends";
					thumb_sprite	= "friends";
				}
				break;

			case "fa": {
					message 		= "[00ffff]" + from_user.name() + "[-] accepted your friend request.";
					action_label	= "Goto Friends";
					thumb_sprite	= "friends";
				}
				break;

			case "fg": {
					message 		= "[00ffff]" + from_user.name() + "[-] has sent you a gift.";
					action_label	= "Goto Gifts";
					thumb_sprite	= "chips";
				}
				break;

			case "ri": {
				
					var tbid   	= Util.getStr( item, "n.tbid", string.Empty);

					var tbdesc 	= string.Empty;

					// The table description stays empty when no tbid is given; otherwise it is the
					// localized n field of that item.
					if ( tbid != string.Empty ){
						var tb 			= Items.getItem( tbid ) as System.Collections.Hashtable;
						tbdesc 			= Util.locale( tb, "n") ;
					}


					message 		= "[00ffff]" + from_user.name() + "[-] has invited you to play with him in [ffff00]" + tbdesc + "[-]";
					action_label	= "Goto Room";
					thumb_sprite	= "friends";
				}
				break;


			case "pcd": { // referral accepted
					var value_obj = Items.getGroupItem( "PROMOTIONS", "REFER_FRIEND" );
					// The reward amount comes from the REFER_FRIEND promotion config as a string,
					// defaulting to 0, and is parsed as a long for formatting.
					var pc     = Util.getStr( value_obj as System.Collections.Hashtable , "OC.dbup.c", "0");
					message	= "You have recieved [ffff00]$"+ Util.formatCashPostFix( long.Parse(pc) ) +"[-] for referring [00ffff]" + from_user.name() + "[-]";

					thumb_sprite	= "friends";
				}
				break;

			default:
				// DestroyImmediate removes the row at once, and the return skips the sprite and
				// label updates below.
				GameObject.DestroyImmediate( this.gameObject );
				return;
		}

		this.Thumb.spriteName = thumb_sprite;

		// Only pcd leaves the label empty, so its row has no action button.
		if ( action_label == string.Empty ){
			this.BtnActionLabel.gameObject.SetActive( false );
		}
		else {
			this.BtnActionLabel.text = action_label;
		}
		this.Message.text 		= message;

	}


	public virtual void onClickBtnAction ()
	{
		var item 				= this._data["item"] as System.Collections.Hashtable;
		var ntype 			= Util.getStr( item, "n.t", string.Empty);


		// Routes by the same type: wall entries open the current user's own profile, friend
		// entries open the friends tab, and gift entries open the gift tab.
		switch ( ntype ){
			case "cmt":
				UIController.instance.showProfileWindow( Main.instance.user.user_id );
				break;

			case "fr": 
				PlayModeComponentsCtrl.instance.showFriends("friends");
				break;

			case "fa":
				PlayModeComponentsCtrl.instance.showFriends("friends");
				break;

			case "fg": 
				PlayModeComponentsCtrl.instance.showFriends("gift");
				break;

			case "ri": {
					var rmid 		= Util.getStr( item, "n.rmid", string.Empty);
					var tbid   	= Util.getStr( item, "n.tbid", string.Empty);

					// Without a room id, the click only closes the row.
					if ( rmid != string.Empty ){
						UIController.instance.loadPokerRoomPanel( new Boo.Lang.Hash{ 
								{ "rmid",rmid },
								{ "tbid",tbid }
							}
						);
					}
					break;			
				}
		}

		// Every type, including unknown ones, closes the row afterwards.
		close ();
	}

}
