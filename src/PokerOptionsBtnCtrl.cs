/*
 * Sends the player's turn action for the current room. Each button builds a request with an event
 * code in "e", the room id and the user's seat id. It then hands the request to the room panel's
 * playerActivity. Raise also sends the raise slider's current amount as text in "c". Every handler
 * reads the static room panel instance, so one must exist when clicked.
 */
using System.Collections;
using UnityEngine;


[System.Serializable]
public class PokerOptionsBtnCtrl : MonoBehaviour
{
	public virtual void onClickBtnCheck () {
		// Seat id is read fresh on each click rather than cached.
		string seat_id = PokerRoomPanelCtrl.instance._room.getSeatId();
		Hashtable @params = new Boo.Lang.Hash {
			{ "e", "ch" },
			{ "rid", PokerRoomPanelCtrl.instance._room.room_id },
			{ "sid", seat_id }
			};
		PokerRoomPanelCtrl.instance.playerActivity(@params);
	}

	public virtual void onClickBtnFold () {
		string seat_id = PokerRoomPanelCtrl.instance._room.getSeatId();
		Hashtable @params = new Boo.Lang.Hash {
			{ "e", "fld" },
			{ "rid", PokerRoomPanelCtrl.instance._room.room_id },
			{ "sid", seat_id }
			};
		PokerRoomPanelCtrl.instance.playerActivity(@params);
	
	}
	
	public virtual void onClickBtnCall () {
		string seat_id = PokerRoomPanelCtrl.instance._room.getSeatId();
		Hashtable @params = new Boo.Lang.Hash {
			{ "e", "cl" },
			{ "rid", PokerRoomPanelCtrl.instance._room.room_id },
			{ "sid", seat_id }
			};
		PokerRoomPanelCtrl.instance.playerActivity(@params);
		
	}
	
	public virtual void onClickBtnRaise () {
		string seat_id = PokerRoomPanelCtrl.instance._room.getSeatId();
		Hashtable @params = new Boo.Lang.Hash {
			{ "e", "rs" },
			{ "rid", PokerRoomPanelCtrl.instance._room.room_id },
			{ "sid", seat_id },
			{ "c", PokerRoomPanelCtrl.instance.getCurrentRaiseSliderValue().ToString() }
			};
		PokerRoomPanelCtrl.instance.playerActivity(@params);
		
	}
	
	public virtual void onClickBtnAllIn () {
		string seat_id = PokerRoomPanelCtrl.instance._room.getSeatId();
		Hashtable @params = new Boo.Lang.Hash {
			{ "e", "ali" },
			{ "rid", PokerRoomPanelCtrl.instance._room.room_id },
			{ "sid", seat_id }
			};
		PokerRoomPanelCtrl.instance.playerActivity(@params);
		
	}
	
}
