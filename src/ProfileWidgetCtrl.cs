/*
 * Shows a player profile for the uid option: avatar, name, rank title, chips, level, wins,
 * winnings and best hand. It adds the edit controls and XP on one's own profile, or an add-friend
 * button for another player. setOptions resolves the user and subscribes to stat and info updates
 * only for the signed-in user, then calls renderComponents. renderComponents rebuilds every label
 * from the user's stats and info and runs again on those events. OnDestroy removes the listeners.
 * The button handlers open the name or avatar window on one's own profile, or send a friend invite
 * whose reply updates the button.
 */
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class ProfileWidgetCtrl : ScrollWidgetCtrl
{
	public UIButton PhotoFrame;
	public ThumbCtrl Thumb;
	public GameObject PhotoEdit;
	public UILabel Name;
	public UILabel RankName;
	public UILabel Chips;
	public UILabel Level;
	public UILabel XP;
	public GameObject BtnEditName;
	public GameObject BtnAddFriend;
	public UILabel BtnAddFriendLabel;
	public UILabel Wins;
	public UILabel Winnings;
	public UILabel BestHandLabel;
	public GameObject BestHandPanel;
	public GameObject XPPanel;
	private UserBase _user;

	public override void setOptions(Hashtable options)
	{
		base.setOptions(options);
		if (RuntimeServices.EqualityOperator(_options["uid"], Main.instance.user.user_id))
		{
			_user = Main.instance.user;
		}
		else
		{
			UserStore userStore = Main.instance.userStore;
			object uid = _options["uid"];
			if (!(uid is string))
			{
				uid = RuntimeServices.Coerce(uid, typeof(string));
			}
			_user = userStore.getUser((string)uid);
		}
		// Listeners are added only when the profile is the signed-in user's, so another player's
		// profile is rendered once and not refreshed.
		if (_user == Main.instance.user)
		{
			Main.instance.user.addEventListener("ON_STATS_UPDATE", new CallableAction<Hashtable>(onUserUpdate));
			Main.instance.user.addEventListener("ON_INFO_UPDATE", new CallableAction<Hashtable>(onUserUpdate));
		}
		renderComponents();
	}

	public virtual void OnDestroy()
	{
		Main.instance.user.removeEventListener("ON_STATS_UPDATE", new CallableAction<Hashtable>(onUserUpdate));
		Main.instance.user.removeEventListener("ON_INFO_UPDATE", new CallableAction<Hashtable>(onUserUpdate));
	}

	private void onUserUpdate(Hashtable @event)
	{
		renderComponents();
	}

	private void renderComponents()
	{
		// The level number is also the item key in the LEVELS group: level 7 reads LEVELS item
		// "7", whose C.xp is shown as the XP target.
		int level = (int)_user.stats("l");
		object levelValue = Items.getGroupItem("LEVELS", level.ToString());
		if (!(levelValue is Hashtable))
		{
			levelValue = RuntimeServices.Coerce(levelValue, typeof(Hashtable));
		}
		Hashtable levelItem = (Hashtable)levelValue;
		Thumb.setAvatar(_user);
		UILabel nameLabel = Name;
		object userName = _user.name();
		if (!(userName is string))
		{
			userName = RuntimeServices.Coerce(userName, typeof(string));
		}
		nameLabel.text = (string)userName;
		RankName.text = getLevelAchievement(level);
		Chips.text = "$" + Util.formatCash(_user.stats("c"));
		Level.text = level.ToString();
		if (RuntimeServices.EqualityOperator(_options["uid"], Main.instance.user.user_id))
		{
			BtnEditName.SetActive(true);
			PhotoEdit.SetActive(true);
			string levelXp = (levelItem["C"] as Hashtable)["xp"] as string;
			XPPanel.SetActive(true);
			XP.text = _user.stats("xp").ToString() + "/" + levelXp;
			BtnAddFriend.SetActive(false);
		}
		else
		{
			XPPanel.SetActive(false);
			BtnEditName.SetActive(false);
			PhotoFrame.isEnabled = false;
			BtnAddFriend.SetActive(true);
			// The friend flag counts when it is present and not 0. In that case the add-friend
			// button is disabled and relabelled.
			if (!RuntimeServices.EqualityOperator(_user.info("isf", null), null) && !RuntimeServices.EqualityOperator(_user.info("isf", null), 0))
			{
				((UIButton)BtnAddFriend.GetComponent(typeof(UIButton))).isEnabled = false;
				BtnAddFriendLabel.text = "Already Friends";
			}
		}
		Wins.text = Util.formatCash(_user.stats("wc"));
		Winnings.text = "$" + Util.formatCash(_user.stats("bw"));
		// Best-hand info has the form "hand:card,card,…". The part before the colon is the hand
		// item id, and the part after it is split into card item ids. When it is empty, nothing
		// here changes the panel's active state.
		object bestHandValue = _user.info("bh", string.Empty);
		if (!(bestHandValue is string))
		{
			bestHandValue = RuntimeServices.Coerce(bestHandValue, typeof(string));
		}
		string bestHand = (string)bestHandValue;
		if (bestHand != string.Empty)
		{
			BestHandPanel.SetActive(true);
			string handId = bestHand.Split(':')[0];
			UnityScript.Lang.Array cards = bestHand.Split(':')[1].Split(',');
			Hashtable hand = Items.getItem(handId);
			BestHandLabel.text = "[b8b8b8]Best Hand \n[-]" + ((hand["LEN"] as Hashtable)["n"] as string);
			// Card i goes into child Cards/Card(i+1), so "H:a,b" puts a in Card1 and b in Card2.
			// The panel needs one such child for each card in the string.
			for (int i = 0; i < cards.length; i++)
			{
				string cardPath = "Cards/Card" + (i + 1);
				GameObject cardObject = BestHandPanel.transform.Find(cardPath).gameObject;
				object cardId = cards[i];
				if (!(cardId is string))
				{
					cardId = RuntimeServices.Coerce(cardId, typeof(string));
				}
				Hashtable card = Items.getItem((string)cardId);
				((ThumbCtrl)cardObject.GetComponent(typeof(ThumbCtrl))).setUrl(Util.getThumb(card));
			}
		}
	}

	/// <summary>
	/// The invite is sent for the uid option, and the button stays enabled until onInviteResponse
	/// handles the reply.
	/// </summary>
	public virtual void onClickBtnAddFriend()
	{
		Hashtable parameters = new Hash();
		parameters.Add("oid", _options["uid"]);
		IO.api("friend/send_invite", parameters, onInviteResponse, new Hash());
	}

	public virtual void onClickEditAvatar()
	{
		// Editing opens only on one's own profile, and no_queue is passed to the window manager
		// with the window.
		if (_user.user_id == Main.instance.user.user_id)
		{
			Hash options = new Hash();
			options.Add("no_queue", true);
			WindowManager.instance.showWindow(UIController.instance.AvatarWindow, options);
		}
	}

	public virtual void onClickEditName()
	{
		if (_user.user_id == Main.instance.user.user_id)
		{
			Hash options = new Hash();
			options.Add("no_queue", true);
			WindowManager.instance.showWindow(UIController.instance.NameWindow, options);
		}
	}

	/// <summary>
	/// Sorts the LEVEL_ACHIEVEMENT items by descending integer C.cfm and returns the localized name
	/// of the first one whose threshold the level reaches, which is the highest reached. Example:
	/// thresholds 1, 10, 20 and level 15 give the item at 10. A level below every threshold gives
	/// an empty string.
	/// </summary>
	private string getLevelAchievement(int level)
	{
		object groupValue = Items.getGroup("LEVEL_ACHIEVEMENT");
		if (!(groupValue is Hashtable))
		{
			groupValue = RuntimeServices.Coerce(groupValue, typeof(Hashtable));
		}
		Hashtable group = (Hashtable)groupValue;
		object itemsValue = group["items"];
		if (!(itemsValue is UnityScript.Lang.Array))
		{
			itemsValue = RuntimeServices.Coerce(itemsValue, typeof(UnityScript.Lang.Array));
		}
		UnityScript.Lang.Array items = (UnityScript.Lang.Array)itemsValue;
		// The comparator subtracts a's threshold from b's, which gives descending order.
		items.Sort((object a, object b) => UnityScript.Lang.UnityBuiltins.parseInt((((Hashtable)b)["C"] as Hashtable)["cfm"] as string) - UnityScript.Lang.UnityBuiltins.parseInt((((Hashtable)a)["C"] as Hashtable)["cfm"] as string));
		IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(group["items"]);
		while (enumerator.MoveNext())
		{
			object current = enumerator.Current;
			if (!(current is Hashtable))
			{
				current = RuntimeServices.Coerce(current, typeof(Hashtable));
			}
			Hashtable item = (Hashtable)current;
			int requiredLevel = UnityScript.Lang.UnityBuiltins.parseInt((item["C"] as Hashtable)["cfm"] as string);
			UnityScript.Lang.UnityRuntimeServices.Update(enumerator, item);
			if (level >= requiredLevel)
			{
				return Util.locale(item, "n");
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Status "s" confirms the invite. Status "f" maps the err code to a message and also disables
	/// the button. Any other status changes nothing, and an err code missing from the table shows
	/// an empty message.
	/// </summary>
	private void onInviteResponse(Hashtable response)
	{
		if (RuntimeServices.EqualityOperator(response["status"], "s"))
		{
			UserStore userStore = Main.instance.userStore;
			object uid = _options["uid"];
			if (!(uid is string))
			{
				uid = RuntimeServices.Coerce(uid, typeof(string));
			}
			UserBase invitedUser = userStore.getUser((string)uid);
			Util.showNotification("You have invited [ffff66]" + invitedUser.name() + "[-] to be your friend", "friends");
			((UIButton)BtnAddFriend.GetComponent(typeof(UIButton))).isEnabled = false;
		}
		else if (RuntimeServices.EqualityOperator(response["status"], "f"))
		{
			string error = Util.getStr(response, "err", string.Empty);
			Hash hash = new Hash();
			hash.Add("isf", "This user is already your friend");
			hash.Add("ias", "An invite has already been sent to this user");
			Hashtable errorMessages = hash;
			Util.showNotification("[ff5050]" + errorMessages[error] + "[-]", "close_x");
			((UIButton)BtnAddFriend.GetComponent(typeof(UIButton))).isEnabled = false;
		}
	}
}
