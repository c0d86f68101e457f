/*
 * Lists the player's friends as room invite rows. setOptions starts a friend list request. When
 * the reply's "status" is "s", the "friends" array goes to the list control together with the row
 * prefab; any other reply leaves the widget unchanged. An empty array shows the alert label
 * instead of rows. In both cases the loader is hidden and the table is laid out again.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
[Serializable]
public class RoomInviteWidgetCtrl : ScrollWidgetCtrl
{
	public GameObject RoomInviteItem;
	public DataListCtrl List;
	public UILabel AlertLabel;
	public GameObject Loader;
	public virtual void Awake()
	{
		// The alert is hidden until a reply proves the friend list is empty.
		AlertLabel.gameObject.SetActive(false);
	}
	public override void setOptions(Hashtable options)
	{
		base.setOptions(options);
		getFriends();
	}
	private void getFriends()
	{
		IO.api("friend/get_friends", new Boo.Lang.Hash(), delegate(Hashtable response)
		{
			if (RuntimeServices.EqualityOperator(response["status"], "s"))
			{
				object friends = response["friends"];
				if (!(friends is UnityScript.Lang.Array))
				{
					friends = RuntimeServices.Coerce(friends, typeof(UnityScript.Lang.Array));
				}
				renderItems((UnityScript.Lang.Array)friends);
			}
		}, new Boo.Lang.Hash());
	}
	/// <summary>
	/// Unity's bool conversion is false for destroyed objects, so a reply that arrives after this
	/// widget is gone stops here instead of touching destroyed UI.
	/// </summary>
	private void renderItems(UnityScript.Lang.Array items)
	{
		if (!this || !gameObject)
		{
			return;
		}
		if (items.length > 0)
		{
			Boo.Lang.Hash options = new Boo.Lang.Hash();
			options.Add("items", items);
			options.Add("componentType", RoomInviteItem);
			// The list control receives its options through SendMessage. It creates one
			// RoomInviteItem row for each entry of "items".
			List.SendMessage("renderItems", options);
			AlertLabel.gameObject.SetActive(false);
		}
		else
		{
			AlertLabel.gameObject.SetActive(true);
		}
		Loader.SetActive(false);
		Reposition();
	}
	/// <summary>
	/// Lays out the table now and once more after about 0.01 seconds through the coroutine. This
	/// gives rows created this frame a second layout pass.
	/// </summary>
	public virtual void Reposition()
	{
		((UITable)List.GetComponent(typeof(UITable))).Reposition();
		StartCoroutine(_Reposition());
	}
	public virtual IEnumerator _Reposition()
	{
		yield return new WaitForSeconds(0.01f);
		((UITable)List.GetComponent(typeof(UITable))).Reposition();
	}
}
