/*
 * Builds the list of tables in the "LAS_VEGAS_TABLES" group each time setOptions runs. It sorts
 * the tables by minimum buy-in, cheapest first, and sends them with the TableItem prefab to the
 * DataListCtrl through SendMessage "renderItems". When the group has no items it shows AlertLabel
 * instead. The UITable layout is then run at once and again after a short wait.
 */
using System.Collections.Generic;

[System.Serializable]
public class TablesWidgetCtrl : ScrollWidgetCtrl
{
	public UnityEngine.GameObject TableItem;
	public DataListCtrl List;
	public UILabel AlertLabel;

	public virtual void Awake()
	{
		this.AlertLabel.gameObject.SetActive(false);
	}

	public override void setOptions(System.Collections.Hashtable options)
	{
		base.setOptions(options);
		this.renderItems();
	}

	private void renderItems()
	{
		System.Collections.Hashtable data = Items.getGroup("LAS_VEGAS_TABLES") as System.Collections.Hashtable;
		// The group's own array is sorted in place, so the new order persists in the group data.
		UnityScript.Lang.Array items = data["items"] as UnityScript.Lang.Array;
		items.Sort(delegate (object a, object b)
		{
			// The comparator subtracts the parsed "mnbi" values. For example, 100 and 5000 give
			// -4900, so the 100 table comes first.
			return UnityScript.Lang.UnityBuiltins.parseInt(((a as System.Collections.Hashtable)["C"] as System.Collections.Hashtable)["mnbi"] as string) - UnityScript.Lang.UnityBuiltins.parseInt(((b as System.Collections.Hashtable)["C"] as System.Collections.Hashtable)["mnbi"] as string);
		});
		if (items.length > 0)
		{
			this.List.SendMessage("renderItems", new Boo.Lang.Hash {{"items", items}, {"componentType", this.TableItem}});
			this.AlertLabel.gameObject.SetActive(false);
		}
		else
		{
			this.AlertLabel.gameObject.SetActive(true);
		}
		this.Reposition();
	}

	public virtual void Reposition()
	{
		((List.GetComponent(typeof(UITable))) as UITable).Reposition();
		// The second layout pass runs from a coroutine after 0.01 seconds, so the table is laid
		// out again from the rows' later state.
		this.StartCoroutine(this._Reposition());
	}

	public virtual System.Collections.IEnumerator  _Reposition()
	{
		yield return new UnityEngine.WaitForSeconds(0.01f);

		((List.GetComponent(typeof(UITable))) as UITable).Reposition();
	}
}
