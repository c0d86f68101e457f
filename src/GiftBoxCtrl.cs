/*
 * Shows a gift box thumbnail taken from the given table through Util.getThumb.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class GiftBoxCtrl : MonoEventDispatcher {
	public ThumbCtrl Thumb;

	virtual public void setData (Hashtable data) {
		Thumb.setUrl(Util.getThumb(data));
    }

}
