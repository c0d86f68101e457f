/*
 * Draws one selectable gift in a GiftWindowCtrl. setData shows its price and thumbnail and
 * registers the row with the window. A click clears the window's selection before marking this
 * row.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class GiftItemCtrl : MonoEventDispatcher {
	public GameObject Status;
	public ThumbCtrl Thumb;
	public UILabel Value;
	public bool selected = false;
	public Hashtable _item;


	virtual public void setData(object data) {
		_item = (data as Hashtable)["item"] as Hashtable;
		string tbid = ((data as Hashtable)["options"] as Hashtable)["tbid"].ToString();
		Hashtable item_conf = Items.getItem(tbid);
		int multiplier = Util.getInt(item_conf, "C.gm", 1);
        int count = Util.getInt(_item, "C.v", -1)*-1;
        // The stored value is negated and scaled by the item's "C.gm", which defaults to 1; for
        // example, "C.v" -5 with "C.gm" 100 gives 500.
        int cost = count * multiplier;

		Value.text = "$"+Util.formatCashPostFix(cost);
		Thumb.setUrl(Util.getThumb(_item));

		GiftWindowCtrl window = GetComponentInParent(typeof(GiftWindowCtrl)) as GiftWindowCtrl;
		window.addToGifts(gameObject);
	}

	virtual public void onClick() {
		(gameObject.GetComponentInParent(typeof(GiftWindowCtrl)) as GiftWindowCtrl).clearSelection(_item);
		setSelected();
	}

	virtual public void setSelected() {
		selected = true;
		Status.SetActive(true);
	}

	virtual public void setUnselected() {
		selected = false;
		Status.SetActive(false);
	}
}
