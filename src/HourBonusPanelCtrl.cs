/*
 * Counts down to the next hourly bonus, then lets the user claim it. init loads the offer config
 * and starts updateTime, which adds the regain interval to the last claim time (or to user info
 * "tj"), shows the remaining time with the button disabled, waits a second and restarts itself.
 * Once no remaining time is returned it enables the button and shows the reward; a successful
 * claim restarts the countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class HourBonusPanelCtrl : MonoBehaviour
{
    public UILabel LbTime;

    public UILabel LbTitle;

    public GameObject BtnClaim;

    private Hashtable offerConf = new Hashtable();

    private long _time;

    public virtual void init()
    {
        object offer = Items.getGroupItem("OFFERS", "HOURLY_BONUS");
        if (!(offer is Hashtable)) offer = RuntimeServices.Coerce(offer, typeof(Hashtable));
        offerConf = (Hashtable)offer;
        StartCoroutine_Auto(updateTime());
    }

    private IEnumerator updateTime()
    {
        var offer_id = offerConf["item_id"] as string;
        // The interval comes as a string under C.rgi; a missing or non-string value makes
        // long.Parse throw.
        var regain_interval = long.Parse((offerConf["C"] as Hashtable)["rgi"] as string);
        object last_claim = Main.instance.user._offers[offer_id];
        if (!RuntimeServices.ToBool(last_claim))
            last_claim = Main.instance.user.info("tj");
        var last_claim_time = RuntimeServices.UnboxInt64(last_claim);
        var remaining_time = Util.formatRemainingTime(last_claim_time + regain_interval);
        if (remaining_time != null)
        {
            ((UIButton)BtnClaim.GetComponent(typeof(UIButton))).isEnabled = false;
            LbTitle.text = "Hourly\nBonus";
            LbTime.text = remaining_time;
            yield return new WaitForSeconds(1f);
            // Starts a fresh coroutine for each tick instead of looping.
            _updateTime();
        }
        else
            enableBtnClaim();
    }

    private void _updateTime()
    {
        StartCoroutine(updateTime());
    }

    private void enableBtnClaim()
    {
        ((UIButton)BtnClaim.GetComponent(typeof(UIButton))).isEnabled = true;
        LbTitle.text = "Collect\nBonus";
        object item_count = ((offerConf["OC"] as Hashtable)["dbup"] as Hashtable)["c"];
        if (!(item_count is string)) item_count = RuntimeServices.Coerce(item_count, typeof(string));
        string item_count_str = (string)item_count;
        // The reward is OC.dbup.c times stat "l" (default 1): c "50" at l 3 shows $150.
        LbTime.text = "$" + (long.Parse(item_count_str) * Main.instance.user.stats("l", 1L));
    }

    public virtual void onClickBtnClaim()
    {
        Main.instance.user.claimOffer(offerConf, new HashtableCallable((Hashtable response) =>
        {
            if (response != null && RuntimeServices.EqualityOperator(response["status"], "s"))
                StartCoroutine_Auto(updateTime());
        }));
    }
}
