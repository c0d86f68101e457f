/*
 * One chat-pack entry: setData shows the preset text from the item's config "C.v", and a click
 * sends that text through the nearest parent PlayerChatPanelCtrl.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class ChatPackItemCtrl : MonoEventDispatcher
{
	private Hashtable _item = new Hashtable();
	
	public virtual void setData(object data) {
		_item = (Hashtable)(data as Hashtable)["item"];
		UILabel lChat = this.gameObject.GetComponent<UILabel>();
		lChat.text = (string)(_item["C"] as Hashtable)["v"];
	}
	
	public virtual void onClick(){
		PlayerChatPanelCtrl playerChatPanel = this.gameObject.GetComponentInParent<PlayerChatPanelCtrl>();
		playerChatPanel.sendMessage((string)(_item["C"] as Hashtable)["v"]);
	}
	
}
