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

    private Hashtable offerConf;

    private long _time;

    public HourBonusPanelCtrl()
    {
        offerConf = new Hashtable();
    }

    public virtual void init()
    {
        object obj = Items.getGroupItem("OFFERS", "HOURLY_BONUS");
        if (!(obj is Hashtable)) obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
        offerConf = (Hashtable)obj;
        StartCoroutine_Auto(updateTime());
    }

    /// <summary>
    /// Re-runs once a second through _updateTime until the claim time passes, then enables the
    /// claim button.
    /// </summary>
    private IEnumerator updateTime()
    {
        var offer_id = offerConf[(object)"item_id"] as string;
        var regain_interval = long.Parse((offerConf[(object)"C"] as Hashtable)[(object)"rgi"] as string);
        object last_claim = Main.instance.user._offers[(object)offer_id];
        if (!RuntimeServices.ToBool(last_claim))
            last_claim = ((UserBase)Main.instance.user).info("tj");
        var last_claim_time = RuntimeServices.UnboxInt64(last_claim);
        // A null result means last claim plus "rgi" is already reached, so the bonus can be
        // collected.
        var remaining_time = Util.formatRemainingTime(last_claim_time + regain_interval);
        if (remaining_time != null)
        {
            ((UIButton)(object)BtnClaim.GetComponent(typeof(UIButton))).isEnabled = false;
            LbTitle.text = "Hourly\nBonus";
            LbTime.text = remaining_time;
            yield return (object)new WaitForSeconds((float)1);
            // Starts a fresh coroutine each tick rather than looping inside this one.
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
        ((UIButton)(object)BtnClaim.GetComponent(typeof(UIButton))).isEnabled = true;
        LbTitle.text = "Collect\nBonus";
        object item_count = (((offerConf[(object)"OC"] as Hashtable)[(object)"dbup"] as Hashtable)[(object)"c"]);
        if (!(item_count is string)) item_count = RuntimeServices.Coerce(item_count, typeof(string));
        string item_count_str = (string)item_count;
        // Reward shown is the configured count times the user's "l" stat, with 1 as its fallback;
        // count "50" at stat 3 shows "$150".
        LbTime.text = RuntimeServices.op_Addition("$", (long.Parse(item_count_str) * ((UserBase)Main.instance.user).stats("l", 1L)).ToString());
    }

    public virtual void onClickBtnClaim()
    {
        Main.instance.user.claimOffer(offerConf, new HashtableCallable((Hashtable response) =>
        {
            // Only a success status restarts the countdown; any other response leaves the button
            // enabled.
            if (response != null && RuntimeServices.EqualityOperator(response[(object)"status"], (object)"s"))
                StartCoroutine_Auto(updateTime());
        }));
    }
}
