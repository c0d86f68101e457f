/*
 * Fills one table row with a name, a thumbnail and the minimum buy-in. The buy-in comes from the
 * item's "C"/"mnbi" entry and is shown with a "$" prefix. When the user's "c" stat is below the
 * buy-in, the row is dimmed and the thumbnail button is disabled. A click opens the buy-in window
 * for the item's "item_id", and press/release toggle the TableGlow object.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class TableItemCtrl : ScrollWidgetCtrl
{
	public UILabel Name;
	public ThumbCtrl Thumb;
	public UILabel Cash;
	public GameObject TableGlow;
	public UISprite Glow;
	private Hashtable _data;
	
	public virtual void setData(object data)
	{
		// The row keeps the data so onClickTable can read "item_id" later; setData must run before
		// any click.
		this._data = data as Hashtable;
		var table = this._data["item"] as Hashtable;
		((Name.GetComponent(typeof(UILabel))) as UILabel).text = Util.locale(table, "n");
		this.Thumb.setUrl(Util.getThumb(table));
		// "mnbi" is stored as a string; long.Parse throws if it is missing or not a whole number.
		var min_buyin = long.Parse((table["C"] as Hashtable)["mnbi"] as string);
		((Cash.GetComponent(typeof(UILabel))) as UILabel).text = "$" + Util.formatCash(min_buyin);
		// For example, a "c" of 500 against a buy-in of 1000 dims the row.
		if (Main.instance.user.stats("c") < min_buyin)
		{
			// An alpha of 0 hides the glow sprite.
			Glow.color = new Color32(255, 255, 255, 0);
			Name.color = new Color32(175, 176, 70, 255);
			Cash.color = new Color32(200, 200, 200, 255);
			((Thumb.GetComponent(typeof(UIButton))) as UIButton).isEnabled = false;
		}
		else
		{
			Name.color =  new Color32(251, 255, 0, 255);
		}
	}

	public virtual void onClickTable()
	{
		var item_id = (this._data["item"] as Hashtable)["item_id"];
		UIController.instance.showBuyInWindow(item_id as string);
	}

	public virtual void onTablePress()
	{
		this.TableGlow.SetActive(true);
	}

	public virtual void onTableRelease()
	{
		this.TableGlow.SetActive(false);
	}
}
