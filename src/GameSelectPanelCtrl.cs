/*
 * init fills the panel with the casino games from Market, using GameSelectPanelItem as the row
 * prefab, and the rows report clicks back through onClickItem.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class GameSelectPanelCtrl : ClosableWindowCtrl {

	public GameObject	GameSelectPanelItem;
	public GameObject	DataList;

	virtual public void init() {
		renderGamesList();
	}

	void renderGamesList() {
		Array items = Market.getCasinoGames();
		DataList.SetActive(true);
		// SendMessage calls renderItems on a component of DataList by name.
		DataList.SendMessage("renderItems",
			new Hashtable { { "items", items }, { "componentType", GameSelectPanelItem } }
		);
	}

	virtual public void onClickItem(GameSelectPanelItemCtrl target) {
		string item_id = target.getItemId();
	}
}
