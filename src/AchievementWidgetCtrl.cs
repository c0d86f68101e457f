/*
 * Builds the achievement list for the user named by the uid option, either the signed-in user or
 * one fetched from the user store. getAchievements reads each series in the ACHIEVEMENTS_LIST
 * group and collects the series' levels from the keys of its C.al table. getAchievementItem then
 * works out which level the user holds and which comes next. The resulting hashes go to List to be
 * rendered as AchievementItem rows, and when there are none AlertLabel is shown instead.
 */
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class AchievementWidgetCtrl : ScrollWidgetCtrl
{
	public GameObject List;
	public GameObject AchievementItem;
	public UILabel AlertLabel;
	private UserBase _user;

	public AchievementWidgetCtrl()
	{
	}

	public override void setOptions(Hashtable options)
	{
		base.setOptions(options);
		AlertLabel.gameObject.SetActive(false);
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
		UnityScript.Lang.Array achievements = getAchievements(_user);
		if (achievements.length > 0)
		{
			GameObject list = List;
			string methodName = "renderItems";
			Hash hash = new Hash();
			hash.Add("items", achievements);
			hash.Add("componentType", AchievementItem);
			list.SendMessage(methodName, hash);
			((UITable)List.GetComponent(typeof(UITable))).Reposition();
			AlertLabel.gameObject.SetActive(false);
		}
		else
		{
			AlertLabel.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Returns one hash per series, ordered so that series with an earned level come first.
	/// </summary>
	private UnityScript.Lang.Array getAchievements(UserBase user)
	{
		object groupValue = Items.getGroup("ACHIEVEMENTS_LIST");
		if (!(groupValue is Hashtable))
		{
			groupValue = RuntimeServices.Coerce(groupValue, typeof(Hashtable));
		}
		Hashtable group = (Hashtable)groupValue;
		UnityScript.Lang.Array result = new UnityScript.Lang.Array();
		IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(group["items"]);
		while (enumerator.MoveNext())
		{
			object current = enumerator.Current;
			if (!(current is Hashtable))
			{
				current = RuntimeServices.Coerce(current, typeof(Hashtable));
			}
			Hashtable groupItem = (Hashtable)current;
			UnityScript.Lang.Array levels = (UnityScript.Lang.Array)(System.Array)new object[0];
			IEnumerator keyEnumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(((groupItem["C"] as Hashtable)["al"] as Hashtable).Keys);
			UnityScript.Lang.UnityRuntimeServices.Update(enumerator, groupItem);
			while (keyEnumerator.MoveNext())
			{
				object keyValue = keyEnumerator.Current;
				if (!(keyValue is string))
				{
					keyValue = RuntimeServices.Coerce(keyValue, typeof(string));
				}
				string itemId = (string)keyValue;
				levels.push(Items.getItem(itemId));
				UnityScript.Lang.UnityRuntimeServices.Update(keyEnumerator, itemId);
			}
			Hash achievementItem = getAchievementItem(levels, user);
			// The signed-in user sees every series, including unstarted ones. Another player's
			// profile shows only series where at least one level is earned, meaning current is
			// set.
			if (user.user_id == Main.instance.user.user_id)
			{
				result.push(achievementItem);
			}
			else if (achievementItem["current"] != null)
			{
				result.push(achievementItem);
			}
		}
		// The comparator puts entries that have a current level before those without one and
		// treats every other pair as equal, so it does not order by level.
		result.Sort((object a, object b) => ((Hashtable)a)["current"] == null && ((Hashtable)b)["current"] != null
			? 1
			: ((Hashtable)a)["current"] != null && ((Hashtable)b)["current"] == null ? -1 : 0);
		return result;
	}

	/// <summary>
	/// Sorts the levels by ascending integer C.cfm, then walks them. Each earned level becomes
	/// current until the first unearned one, which becomes next and stops the walk. Example:
	/// thresholds 10, 50, 100 with the first two earned give current = 50 and next = 100. If all
	/// are earned, next is null; if none are, current is null and next = 10. Earned levels after
	/// the first gap are never reached.
	/// </summary>
	private Hash getAchievementItem(UnityScript.Lang.Array items, UserBase user)
	{
		items.Sort((object a, object b) => UnityScript.Lang.UnityBuiltins.parseInt((((Hashtable)a)["C"] as Hashtable)["cfm"] as string) - UnityScript.Lang.UnityBuiltins.parseInt((((Hashtable)b)["C"] as Hashtable)["cfm"] as string));
		Hashtable current = null;
		Hashtable next = null;
		IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(items);
		while (enumerator.MoveNext())
		{
			object value = enumerator.Current;
			if (!(value is Hashtable))
			{
				value = RuntimeServices.Coerce(value, typeof(Hashtable));
			}
			Hashtable item = (Hashtable)value;
			object itemId = item["item_id"];
			if (!(itemId is string))
			{
				itemId = RuntimeServices.Coerce(itemId, typeof(string));
			}
			if (!user.hasAchievement((string)itemId))
			{
				next = item;
				UnityScript.Lang.UnityRuntimeServices.Update(enumerator, item);
				break;
			}
			current = item;
			UnityScript.Lang.UnityRuntimeServices.Update(enumerator, item);
		}
		Hash hash = new Hash();
		hash.Add("user", user);
		hash.Add("current", current);
		hash.Add("next", next);
		// "all" holds the sorted level list, which AchievementItemCtrl reads for its first level
		// and its earned names.
		hash.Add("all", items);
		return hash;
	}
}
