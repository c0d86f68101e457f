/*
 * Lists the FEEDBACK_REWARDS offers the user has not claimed yet, one FreeChipsButton per offer,
 * through ButtonList. If every offer already has an entry in the user's _offers table, only the
 * message label is set.
 */
using System;
using System.Collections;
using UnityEngine;
using Array = UnityScript.Lang.Array;
using Hash = Boo.Lang.Hash;

[Serializable]
public class FreeChipsWidgetCtrl : ScrollWidgetCtrl
{
	#region global variables
	public GameObject FreeChipsButton;
	public UILabel Message;
	public DataListCtrl ButtonList;
	#endregion global variables
	
	public override void setOptions(Hashtable options) {
		Hashtable offers = Items.getGroup("FEEDBACK_REWARDS") as Hashtable;
		Array items = (Array)offers["items"];
		Array mItems = new Array();
		foreach (Hashtable item in items) {
			string offer_id = item["item_id"] as string;
			// An offer counts as unclaimed when its item_id has no entry in _offers. A Hashtable
			// gives null for a missing key.
			if (Main.instance.user._offers[offer_id] == null) {
				mItems.Push(item);
			}
		}
		if (mItems.length > 0) {
			Hash renderOptions = new Hash();
			renderOptions.Add("items", mItems);
			renderOptions.Add("componentType", FreeChipsButton);
			ButtonList.renderItems(renderOptions);
		}
		else
			Message.text = "You have caimed all your free chips!";
	}
}
