/*
 * Turns on or off the button that sends and accepts gifts for all friends, using counts from the
 * server and gift timestamps stored on the user. setOptions starts the count request, and a
 * successful response sets the button state. A click fires both bulk requests and disables the
 * button at once.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Boo.Lang.Runtime;


[Serializable]
public class FriendsGiftWidgetCtrl : ScrollWidgetCtrl
{

	public UIButton BtnSendAccept;

	public override void setOptions( System.Collections.Hashtable options )
	{
		base.setOptions( options );
		getCount();
	}

	void getCount(){
		var data = new Boo.Lang.Hash{  };

		IO.api("friend/get_count", data, new DelegateCallable(delegate(System.Collections.Hashtable response){

			if(object.Equals(response["status"], "s")){
				var count = response["count"] as System.Collections.Hashtable;
				renderButtons( count );
			}
		}), new Boo.Lang.Hash{
			
		});
	}


	private void renderButtons( System.Collections.Hashtable count ){

		// number of friends accepted
		var fc = UnityScript.Lang.UnityBuiltins.parseInt(count["f"].ToString());

		// number of gifts
		var gc = UnityScript.Lang.UnityBuiltins.parseInt(count["g"].ToString());


		// For example, 3 friends with 3 unexpired timestamps and 0 gifts disables the button. The
		// same with 2 gifts, or with only 2 unexpired timestamps, leaves it enabled.
		var enabled = true;
		// number of toblock gifts

		var tlgs = Main.instance.user.info( "tlgs", null ) as System.Collections.Hashtable;


		if ( tlgs != null ){
			var gift_count = 0;

			foreach ( string key in tlgs.Keys )  {
				var ts = Util.getInt(tlgs, key, 0);
				// count the number of toblock gifts that are not yet expired
				if ( ts > 0 ){
					var now = Main.instance.user.now();
					var expired = long.Parse( Util.getGameConf("FGRI").ToString() );
					// An entry counts while the current time is below its timestamp plus the FGRI
					// game setting; zero or missing timestamps never count.
					if ( now < ts + expired ){
						gift_count++;
					}
				}
			}

			if ( gift_count == fc ){
				enabled = false;
			}

		}


		// there are some gifts left, enable button
		if ( gc > 0 ){
			enabled = true;
		}

		BtnSendAccept.isEnabled = enabled;

	}


	public virtual void onClickBtnSendAccept ()
	{
		IO.api("gift/accept_gifts_from_all", new Boo.Lang.Hash{  }, new DelegateCallable(delegate(System.Collections.Hashtable response){
			// Status s or f both fire the event; any other status leaves listeners unnotified.
			if( new Boo.Lang.List<object>(new object[] { "s", "f"}).Contains(response["status"]) ){
				Main.instance.user.fireEvent("ACCEPT_GIFT_FROM_ALL");
			}
		}), new Boo.Lang.Hash{
		});


		IO.api("gift/send_gift_to_all", new Boo.Lang.Hash{  }, new DelegateCallable(delegate(System.Collections.Hashtable response){
			if( new Boo.Lang.List<object>(new object[] { "s", "f"}).Contains(response["status"]) ){
				Main.instance.user.fireEvent("SEND_GIFT_TO_ALL");
			}
		}), new Boo.Lang.Hash{
		});

		BtnSendAccept.isEnabled = false;
	}

}
