/*
 * Shows one achievement series from the hash built by AchievementWidgetCtrl.getAchievementItem:
 * the viewed user, the levels sorted by ascending threshold under "all", and the first unearned
 * level under "next". The first level supplies the title stat key and thumbnail. Earned levels are
 * listed by name, and a progress line toward the next level appears only on the signed-in user's
 * own profile.
 */
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;

[System.Serializable]
public class AchievementItemCtrl : MonoEventDispatcher
{
	public ThumbCtrl Thumb;
	public UILabel Title;
	public UILabel Achievements;
	public UILabel Next;

	public virtual void setData(object data)
	{
		object itemValue = (data as Hashtable)["item"];
		if (!(itemValue is Hashtable))
		{
			itemValue = RuntimeServices.Coerce(itemValue, typeof(Hashtable));
		}
		Hashtable item = (Hashtable)itemValue;
		UserBase user = item["user"] as UserBase;
		Hashtable first = (item["all"] as UnityScript.Lang.Array)[0] as Hashtable;
		object statKeyValue = (first["C"] as Hashtable)["ac"];
		if (!(statKeyValue is string))
		{
			statKeyValue = RuntimeServices.Coerce(statKeyValue, typeof(string));
		}
		string statKey = (string)statKeyValue;
		Title.text = Util.getPropertyName(statKey);
		Thumb.setUrl(Util.getThumb(first));
		Hashtable next = item["next"] as Hashtable;
		UnityScript.Lang.Array all = item["all"] as UnityScript.Lang.Array;
		// Both labels are cleared first, so a reused row shows nothing stale when the user is null
		// or no level matches.
		Achievements.text = string.Empty;
		Next.text = string.Empty;
		if (user != null)
		{
			if (next != null && !string.IsNullOrEmpty(statKey) && RuntimeServices.EqualityOperator(user, Main.instance.user))
			{
				// Example: a next level whose LEN.n is Gold and whose C.cfm is 100, with a stat of
				// 40, gives "Next >> Gold: 40 / 100".
				Next.text = "Next >> " + (next["LEN"] as Hashtable)["n"] + ": " + user.stats(statKey) + " / " + (next["C"] as Hashtable)["cfm"];
			}
			if (all != null)
			{
				UnityScript.Lang.Array names = new UnityScript.Lang.Array();
				IEnumerator enumerator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(all);
				while (enumerator.MoveNext())
				{
					object current = enumerator.Current;
					if (!(current is Hashtable))
					{
						current = RuntimeServices.Coerce(current, typeof(Hashtable));
					}
					Hashtable achievement = (Hashtable)current;
					object itemId = achievement["item_id"];
					if (!(itemId is string))
					{
						itemId = RuntimeServices.Coerce(itemId, typeof(string));
					}
					// Every earned level is listed, not only the highest, and the names are joined
					// with " | ".
					if (user.hasAchievement((string)itemId))
					{
						names.Push((achievement["LEN"] as Hashtable)["n"]);
						UnityScript.Lang.UnityRuntimeServices.Update(enumerator, achievement);
					}
				}
				if (names.length > 0)
				{
					Achievements.text = "Reps: " + names.join(" | ");
				}
			}
		}
	}
}
