/*
 * Reports which action button was pressed to the nearest PokerRoomPanelCtrl above it in the
 * hierarchy, passing a word such as "fold" or "raise" together with itself. Unlike the
 * static-instance buttons, it finds the panel through the hierarchy.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class PokerOptionsCtrl : MonoEventDispatcher
{
	
	public GameObject btnFold;
	public GameObject btnCheck;
	public GameObject btnRaise;
	public GameObject btnAllIn;
	
	private void callParent(Hashtable @params){
		// Looks up the parent on every click; with no such parent the call has nothing to reach.
		PokerRoomPanelCtrl pokerRoomPanel = this.GetComponentInParent<PokerRoomPanelCtrl>();
		pokerRoomPanel.onClickOption(@params, this);
	}

	public virtual void onClickBtnCheck () {
		callParent(new Boo.Lang.Hash { { "action", "check" } });
	}

	public virtual void onClickBtnFold () {
		callParent(new Boo.Lang.Hash { { "action", "fold" } });
	}
	
	public virtual void onClickBtnCall () {
		callParent(new Boo.Lang.Hash { { "action", "call" } });
	}
	
	public virtual void onClickBtnRaise () {
		callParent(new Boo.Lang.Hash { { "action", "raise" } });
	}
	
	public virtual void onClickBtnAllIn () {
		callParent(new Boo.Lang.Hash { { "action", "allin" } });
	}
	
}
