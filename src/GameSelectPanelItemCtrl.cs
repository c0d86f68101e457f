/*
 * Draws one game row: setData stores the row table and its "item" config, then sets the localized
 * name and the thumbnail, and a click is passed to the parent GameSelectPanelCtrl.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class GameSelectPanelItemCtrl : MonoEventDispatcher {
	
	public Hashtable _data;
	public Hashtable _itemConf;
	public GameObject	Name;
	public ThumbCtrl Thumb;
	
	virtual public string getItemId() {
		// Valid only after setData has stored _itemConf.
		return (string)_itemConf["item_id"];
	}
	
	virtual public void setData(object data) {
		_data = data as Hashtable;
		_itemConf = _data["item"] as Hashtable;
		((UILabel)Name.GetComponent("UILabel")).text = Util.locale(_itemConf, "n");
		Thumb.setUrl(Util.getThumb(_itemConf));
	}

	virtual public void onClick() {
		GameSelectPanelCtrl panel = GetComponentInParent(typeof(GameSelectPanelCtrl)) as GameSelectPanelCtrl;
		panel.onClickItem(this);
	}
}
