/*
 * Fills one leaderboard row from the list data. It shows the rank, the user's avatar and shortened
 * name, and the value of the statistic the widget chose. Clicking the avatar opens that user's
 * profile and closes the widget.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class LeaderboardlItemCtrl : ScrollWidgetCtrl
{
	#region global variables
	public UILabel SlNo;
	public ThumbCtrl Thumb;
	public UILabel Name;
	public UILabel Value;
	Hashtable _data;
	#endregion global variables

	public virtual void setData(object data) {
		_data = data as Hashtable;
		Hashtable item = (Hashtable)(data as Hashtable)["item"];
		string uid = item["uid"] as string;
		UserBase user = Main.instance.userStore.getUser(uid);

		int index = Convert.ToInt32((data as Hashtable)["index"]);
		// The list index starts at zero, so index 0 shows "Rank 1".
		SlNo.text = "Rank " + (index + 1);

		Thumb.setAvatar(user);
		Name.text = Util.ellipsis((string)(user.name()), 24);
		// The current user's own row gets a distinct name colour.
		if (user == Main.instance.user) {
			Name.color = Util.getColor(8, 245, 255, 255);
		}
		Hashtable _options = (data as Hashtable)["options"] as Hashtable;
		// The options' "s" entry names which field of the leader record to show. That field's
		// value is formatted as cash.
		Value.text = Util.formatCash(Convert.ToInt64(item[_options["s"]]));
	}

	public virtual void onClickUserAvatar() {
		Hashtable item = _data["item"] as Hashtable;
		UIController.instance.showProfileWindow((string)item["uid"]);
		close();
	}

}
