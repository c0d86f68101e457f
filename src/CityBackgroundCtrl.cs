/*
 * Reads the item id and atlas name under the "item" key of the passed hashtable, looks the item up
 * and loads its thumbnail into ThumbCtrl.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;
using Boo.Lang;

[Serializable]
public class CityBackgroundCtrl : ScrollWidgetCtrl
{
	public virtual void setData(object data)
	{
		Hashtable options = (Hashtable) (data as Hashtable)["item"];
		Hashtable item = Items.getItem((string) options["id"]);
		ThumbCtrl ctrl = (ThumbCtrl) this.gameObject.GetComponent(typeof(ThumbCtrl));
		ctrl.atlas_name = (string) options["atlas_name"];
		ctrl.setUrl(Util.getThumb(item));
	}
}
