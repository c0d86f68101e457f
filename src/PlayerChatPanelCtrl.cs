/*
 * Table chat window with two views in one scroll area: a list of game-action and chat rows, and a
 * grid of preset chat-pack phrases. init fetches recent "game_action" feeds from the server and
 * builds rows from them. It also renders the phrase grid and opens on the message view. Sending a
 * typed or preset message posts it to the current room and, on success, destroys the window.
 * Callbacks skip their work if the window has already been destroyed.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class PlayerChatPanelCtrl : MonoBehaviour
{
	public GameObject ChatPackItem;
	public GameObject PlayerChatItem;
	public UIPanel ScrollView;
	public UITable MessageTable;
	public UITable ChatPackTable;
	public UIInput TxtMessage;
	public GameObject Loader;
	
	/// <summary>
	/// Collected feed entries; rows are built from it by renderPlayerChat.
	/// </summary>
	private UnityScript.Lang.Array _chats = new UnityScript.Lang.Array();
	
	public virtual void Awake () {
		updateDepth();
	}
	
	public virtual void init () {
		getFeeds();
		renderChatPack();
		showMessage(true);
	}
	
	private void showMessage(bool state){
		MessageTable.gameObject.SetActive(state);
		ChatPackTable.gameObject.SetActive(!state);
		// Messages are pinned to the bottom so the latest rows show first; the phrase grid is
		// pinned to the top.
		if(state)
			ScrollView.gameObject.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.BottomLeft;
		else
			ScrollView.gameObject.GetComponent<UIScrollView>().contentPivot = UIWidget.Pivot.TopLeft;
		Reposition();
	}
	
	public virtual void renderChatPack(){
		Hashtable items = (Hashtable)Items.getGroup("CHAT_PACK");
		UnityScript.Lang.Array items_arr = (UnityScript.Lang.Array)items["items"];
		items_arr.Sort(
			(a, b) => {
				// Compares b to a, so phrases sort by their "o" value from highest to lowest.
				return int.Parse(((b as Hashtable)["C"] as Hashtable)["o"] as string) - int.Parse(((a as Hashtable)["C"] as Hashtable)["o"] as string);
			}
		);
		ChatPackTable.SendMessage("renderItems", new Boo.Lang.Hash { { "items", items_arr }, { "componentType", ChatPackItem } } );
	}
	
	public virtual void renderPlayerChat(){
		// Adds a row for every stored entry; calling this again would add the same rows a second
		// time.
		foreach(Hashtable chat in _chats){
			addToChat(chat);
		}
	}
	
	public virtual void addToChat(Hashtable feed){
		GameObject item = Util.createInstance(PlayerChatItem, MessageTable.gameObject);
		item.GetComponent<PlayerChatItemCtrl>().setData(feed);
		Reposition();
		// Each added row also hides the loader, in case rows arrive without going through
		// getFeeds.
		Loader.SetActive(false);
	}
	
	public virtual void Reposition(){
		ScrollView.gameObject.GetComponent<UIScrollView>().ResetPosition();
		MessageTable.Reposition();
		ChatPackTable.Reposition();
		// The same reset and reposition runs again 0.01 seconds later through _Reposition.
		StartCoroutine(_Reposition());
	}
	
	public virtual IEnumerator _Reposition(){
			yield return new WaitForSeconds(0.01f);
			ScrollView.gameObject.GetComponent<UIScrollView>().ResetPosition();
			MessageTable.Reposition();
			ChatPackTable.Reposition();
	}
	
	public virtual void setTxtMessage(string msg){
		TxtMessage.text = msg;
		showMessage(true);
	}
	
	public virtual void onClickBtnSendMessage(){
		string message = TxtMessage.text;
		if(!string.IsNullOrEmpty(message))
			sendMessage(message);
	}
	
	public virtual void sendMessage(string msg){
		// Reads the room id from the static room panel instance, so sending needs an open poker
		// room.
		Hashtable @params = new Boo.Lang.Hash { { "msg", msg }, { "rmid", PokerRoomPanelCtrl.instance._room.room_id } };
		IO.api("rooms/send_message", @params, (Hashtable response) => {
				// A destroyed Unity object compares equal to null, so a late reply after the
				// window closed does nothing.
				if(this == null) return;
				if(Equals(response["status"], "s")){
					showMessage(true);
					TxtMessage.text = string.Empty;
					Util.updateAppstats("oscm");
					// A successful send clears the text and closes the whole window.
					onClickBtnClose();
				}
			}, new Boo.Lang.Hash());
	}
	
	public virtual void updateChat(Hashtable chat_info){
		// Only stores the entry; nothing is drawn until renderPlayerChat runs.
		_chats.Push(chat_info);
	}
	
	public virtual void getFeeds(){
		Hashtable @params = new Hashtable { { "type", "game_action" } };
		// Feeds are filtered to the current room only when a room panel exists.
		if(PokerRoomPanelCtrl.instance) @params["touid"] = PokerRoomPanelCtrl.instance._room.room_id;
		IO.api("feed/get_feeds", @params, (Hashtable response) => {
			if(this == null) return;
			Loader.SetActive(false);
	 		foreach(Hashtable feed in (IEnumerable)response["game_action"]){
	 			updateChat(feed);
	 		}
	 		renderPlayerChat();
		}, new Boo.Lang.Hash());
	}
	
	public virtual void updateDepth(){
		// Two depths are claimed, panel first and scroll view second.
		UIPanel panel = this.GetComponent<UIPanel>();
		panel.depth = WindowManager.instance.claimDepth();
		ScrollView.depth = WindowManager.instance.claimDepth();
	}
	
	public virtual void onClickChatPack(){
		// Toggles between the message list and the phrase grid, using which table is active as the
		// state.
		if(MessageTable.gameObject.activeSelf)
			showMessage(false);
		else
			showMessage(true);
	}
	
	public virtual void onClickBtnClose(){
		Destroy(this.gameObject);
	}
}
