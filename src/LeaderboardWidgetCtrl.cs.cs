/*
 * Shows the daily leaderboard for today or one of the six days before it, with buttons to step
 * between days. day_count is the offset in days from now: 0 is today and -6 is the earliest day.
 * Each render clears the list, shows the loader and requests that day's leaders. A reply is
 * rendered only if its day is still the selected one. refreshDay keeps the button states and the
 * date label in line with day_count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Array = UnityScript.Lang.Array;
using Hash = Boo.Lang.Hash;

[Serializable]
public class LeaderboardWidgetCtrl : ScrollWidgetCtrl
{
	#region global variables
	public GameObject LeaderboardItem;
	public DataListCtrl List;
	public UILabel AlertLabel;
	public GameObject Loader;
	public UILabel Day;
	public UIButton BtnNextDay;
	public UIButton BtnPreviousDay;
	int day_count;
	#endregion global variables

	public virtual void Awake() {
		AlertLabel.gameObject.SetActive(false);
	}

	public override void setOptions(Hashtable options) {
		base.setOptions(options);
		refreshDay();
		// day_count starts at 0, so the first render shows today.
		renderItems(day_count);
	}

	void renderItems(int day) {
		AlertLabel.gameObject.SetActive(false);
		Loader.SetActive(true);
		Util.destroyAllChildren(List.gameObject);
		refreshDay();
		// The day offset goes to the server as the "d" parameter inside the shared options table.
		_options["d"] = day;
		getLeaderboardItems(_options, delegate(Hashtable response) {
				// A reply for a day no longer shown is dropped.
				if (day == day_count) render_response(response);
			});
	}

	void getLeaderboardItems(Hashtable @params, Action<Hashtable> callback) {
		IO.api("leaders/get_daily_leaders", @params, delegate(Hashtable response) {
			// Buttons and the date label are refreshed even on failure; a failed response shows the
			// empty list's label in place of the loader.
			refreshDay();

			if ("s".Equals(response["status"])) {
				callback(response);
			}
			else {
				Loader.SetActive(false);
				AlertLabel.gameObject.SetActive(true);
			}
		}, new Hash());
	}

	void render_response(Hashtable response) {
		// Unity's bool conversion is false for a destroyed object, so a late reply after the
		// widget is gone does nothing.
		if (!(bool)this || !(bool)gameObject)
			return;

		Array leaders = (Array)response["leaders"];
		if (leaders.length > 0) {
			Hash renderOptions = new Hash();
			renderOptions.Add("items", leaders);
			renderOptions.Add("componentType", LeaderboardItem);
			renderOptions.Add("options", _options);
			List.SendMessage("renderItems", renderOptions);

			AlertLabel.gameObject.SetActive(false);
		}
		else
			AlertLabel.gameObject.SetActive(true);

		Loader.SetActive(false);
		// The table is laid out now and again after 0.01 seconds.
		Reposition();
	}

	public virtual void Reposition() {
		((UITable)List.GetComponent(typeof(UITable))).Reposition();
		StartCoroutine(_Reposition());
	}

	public virtual IEnumerator _Reposition() {
		yield return new WaitForSeconds(0.01f);
		((UITable)List.GetComponent(typeof(UITable))).Reposition();
	}

	public virtual void onClickBtnNextDay() {
		day_count++;
		renderItems(day_count);
	}

	public virtual void onClickBtnPreviousDay() {
		day_count--;
		renderItems(day_count);
	}

	void refreshDay() {
		BtnNextDay.isEnabled = true;
		BtnPreviousDay.isEnabled = true;

		// Next is disabled at 0 or above and Previous at -6 or below, so the reachable range is 0
		// down to -6.
		if (day_count >= 0)
			BtnNextDay.isEnabled = false;
		else if (day_count <= - 6)
			BtnPreviousDay.isEnabled = false;

		// Moves from the current time by whole days. For example, a day_count of -2 subtracts
		// 172800 seconds and shows the date two days ago.
		long ts = Main.instance.user.now() + 86400 * day_count;
		DateTime date = Util.getDate(ts);
		Day.text = String.Format("{0:dd MMM yyyy}", date);
	}

}
