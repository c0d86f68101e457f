using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
/// <summary>
/// Lists the player's friends as invite rows, or shows the alert label when the list is empty.
/// </summary>
[Serializable]
public class RoomInviteWidgetCtrl : ScrollWidgetCtrl
{
	public GameObject RoomInviteItem;
	public DataListCtrl List;
	public UILabel AlertLabel;
	public GameObject Loader;
	public virtual void Awake()
	{
		AlertLabel.gameObject.SetActive(value: false);
	}
	public override void setOptions(Hashtable options)
	{
		RoomInviteWidgetCtrl roomInviteWidgetCtrl = this;
		base.setOptions(options);
		roomInviteWidgetCtrl.getFriends();
	}
	private void getFriends()
	{
		// Non-"s" responses are ignored, leaving the loader visible and the list empty.
		IO.api("friend/get_friends", new Boo.Lang.Hash(), delegate(Hashtable response)
		{
			RoomInviteWidgetCtrl roomInviteWidgetCtrl = this;
			if (RuntimeServices.EqualityOperator(response[(object)"status"], "s"))
			{
				object obj = response[(object)"friends"];
				if (!(obj is UnityScript.Lang.Array))
				{
					obj = RuntimeServices.Coerce(obj, typeof(UnityScript.Lang.Array));
				}
				UnityScript.Lang.Array items = (UnityScript.Lang.Array)obj;
				roomInviteWidgetCtrl.renderItems(items);
			}
		}, new Boo.Lang.Hash());
	}
	private void renderItems(UnityScript.Lang.Array items)
	{
		// The reply can arrive after this widget was destroyed; Unity's overloaded bool is false
		// then, so nothing is touched.
		if (!this || !base.gameObject)
		{
			return;
		}
		if (items.length > 0)
		{
			Boo.Lang.Hash options = new Boo.Lang.Hash();
			options.Add("items", items);
			options.Add("componentType", RoomInviteItem);
			List.SendMessage("renderItems", options);
			AlertLabel.gameObject.SetActive(value: false);
		}
		else
		{
			AlertLabel.gameObject.SetActive(value: true);
		}
		Loader.SetActive(value: false);
		Reposition();
	}
	public virtual void Reposition()
	{
		((UITable)List.GetComponent(typeof(UITable))).Reposition();
		// Repositions once now and again after a short wait, so rows created this frame are laid
		// out once their sizes settle.
		base.StartCoroutine(_Reposition());
	}
	public virtual IEnumerator _Reposition()
	{
		yield return new WaitForSeconds(0.01f);
		((UITable)List.GetComponent(typeof(UITable))).Reposition();
	}
}
