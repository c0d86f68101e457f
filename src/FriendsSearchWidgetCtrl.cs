/*
 * Searches users by name. onClickBtnSearch sends the typed name to "user/search" and shows the
 * loader while it waits. It then hands the returned list to renderItems, which rebuilds the rows
 * with the FriendSearchItem prefab or shows the "no result" label.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class FriendsSearchWidgetCtrl : ScrollWidgetCtrl {

	public GameObject FriendSearchItem;
	public GameObject Loader;
	public UIInput InputName;
	public DataListCtrl List;
	public UILabel AlertLabel;

	override public void setOptions(Hashtable options) {
		base.setOptions(options);
		Loader.gameObject.SetActive(false);
	}

	virtual public void Reposition() {
		(List.GetComponent<UITable>() as UITable).Reposition();
		// The table is laid out again 0.01 seconds later, after the frame in which rows were
		// removed and added.
		StartCoroutine(_Reposition());
	}

	virtual public System.Collections.IEnumerator _Reposition() {
		yield return new WaitForSeconds(0.01f);
		(List.GetComponent<UITable>() as UITable).Reposition();
	}

	virtual public void onClickBtnSearch() {
		if (InputName.value == string.Empty) {
			Util.alert("Error", "Enter the name!");
		} else {
			// hide "no result" label
			AlertLabel.gameObject.SetActive(false);

			Hashtable data = new Hashtable();
			data.Add("n", InputName.value);
			
			Loader.gameObject.SetActive(true);
			
			IO.api("user/search",
				data,
				// success
				delegate(Hashtable response) {
					// The loader is hidden before the error check, so an error reply also hides it
					// and leaves the old rows in place.
					Loader.gameObject.SetActive(false);
					if (response["err"] == null) {
						Array user_list = response["_lsui"] as Array;
						renderItems(user_list);
					}
				},
				new Hashtable()
			);
		}
	}

	void renderItems(Array user_list) {
		Util.destroyAllChildren(List.gameObject);
		if (user_list.length > 0) {
			AlertLabel.gameObject.SetActive(false);
			List.renderItems(new Hashtable { { "items", user_list }, { "componentType", FriendSearchItem } });
		}
		else
			AlertLabel.gameObject.SetActive(true);
		Reposition();
	}

}
