/*
 * Drives the in-game HUD. `init` subscribes five handlers to events on `Main.instance.user`, then
 * fills the HUD at once by calling two of them with a null event; `OnDestroy` removes the same
 * five listeners. The handlers refresh the coin value, level label, XP bar, avatar, name,
 * notification badge and hour-bonus panel. The XP bar's fill is the bar's x scale, animated by
 * iTween through `TweenXPFill`, and `updateXP` can re-enter itself to carry the bar past a
 * level-up. Button handlers either pick a poker table for quick play or open tabbed windows, each
 * described to `WindowManager` as nested `Hash` data of tabs and widget prefabs.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using Array = UnityScript.Lang.Array;

[Serializable]
public class PlayModeComponentsCtrl : MonoBehaviour
{
    /// <summary>
    /// Static handle set in `Awake`, so other code can reach the HUD; whichever component wakes
    /// last overwrites it.
    /// </summary>
    [NonSerialized]
    public static PlayModeComponentsCtrl instance;
    public GameObject CoinsPanel;
    public GameObject Value;
    public GameObject LevelPanel;
    public GameObject ProgressBackground;
    public ThumbCtrl Photo;
    public UILabel Name;
    public UILabel Level;
    public UISprite XP;
    public HourBonusPanelCtrl HourBonusPanel;
    public GameObject ValueChange;
    public UILabel NotificationCount;
    public GameObject Top;
    public GameObject TopLeft;
    public GameObject TopRight;
    public GameObject Bottom;
    public GameObject BottomLeft;
    public GameObject BottomRight;
    [NonSerialized]
    static int user_xp;
    Hashtable _go = new Hashtable();
    bool top_shown = true;
    public virtual void Awake()
    {
        instance = this;
    }
    public virtual void init()
    {
        ((ResourcePanelCtrl) CoinsPanel.GetComponent(typeof(ResourcePanelCtrl))).Reset();
        // Each registration here has a matching removal in `OnDestroy`.
        Main.instance.user.addEventListener("ON_STATS_UPDATE", new CallableAction<Hashtable>(onStatsUpdate));
        Main.instance.user.addEventListener("ON_INFO_UPDATE", new CallableAction<Hashtable>(onInfoUpdate));
        Main.instance.user.addEventListener("ON_LEVEL_UPDATE", new CallableAction<Hashtable>(onLevelUpdate));
        Main.instance.user.addEventListener("ON_ATOMIC_UPDATE", new CallableAction<Hashtable>(onAtomicUpdate));
        Main.instance.user.addEventListener("ON_OFFERS_UPDATE", new CallableAction<Hashtable>(onOfferUpdate));
        // Collapses the XP bar to empty so the first `updateXP` tween grows it from zero.
        Vector3 xpScale = XP.gameObject.transform.localScale;
        xpScale.x = 0f;
        XP.gameObject.transform.localScale = xpScale;
        HourBonusPanel.init();
        user_xp = ((int) Main.instance.user.stats("xp"));
        // Calling the handlers directly with a null event fills the HUD now instead of waiting for
        // the first event; neither handler reads its argument.
        onStatsUpdate(null);
        onInfoUpdate(null);
    }
    void onStatsUpdate(Hashtable @event)
    {
        // Checks only this object's own active flag; stat updates that arrive while it is switched
        // off are dropped and not queued.
        if (gameObject.activeSelf)
        {
            ((ResourcePanelCtrl) CoinsPanel.GetComponent(typeof(ResourcePanelCtrl))).updateValue(new Hash() {{"value", Main.instance.user.stats("c")}});
            // Level entries are keyed by the level number as a string; "n" holds the name that
            // `Util.locale` localizes.
            Hashtable level_info = ((Hashtable) Items.getGroupItem("LEVELS", Main.instance.user.stats("l").ToString()));
            Level.text = Util.locale(level_info, "n");
            updateXP();
        }
    }
    /// <summary>
    /// Animates the XP bar toward the user's progress within the current level, measured from the
    /// previous level's XP threshold to this level's threshold.
    /// </summary>
    public virtual void updateXP()
    {
        float duration = 1f;
        float delay = 0.3f;
        int level = ((int) Main.instance.user.stats("l"));
        Hashtable levelInfo = ((Hashtable) Items.getGroupItem("LEVELS", level.ToString()));
        // When no entry exists for level − 1, this is null and progress is counted from zero XP.
        Hashtable previousLevelInfo = ((Hashtable) Items.getGroupItem("LEVELS", (level - 1).ToString()));
        float previousXP = 0f;
        if (previousLevelInfo != null)
        {
            previousXP = UnityBuiltins.parseFloat(((Hashtable) previousLevelInfo["C"])["xp"] as string);
        }
        float nextXP = UnityBuiltins.parseFloat(((Hashtable) levelInfo["C"])["xp"] as string);
        float currentXP = Main.instance.user.stats("xp");
        float currentFill = XP.gameObject.transform.localScale.x;
        // The +1 keeps the divisor from reaching zero when both thresholds are equal. Example:
        // previous 100, next 300, current 200 gives 100 / 201 ≈ 0.4975.
        float targetFill = (currentXP - previousXP) / (nextXP - previousXP + 1);
        // A bar left exactly full by a level-up animation restarts from empty.
        if (currentFill == 1)
        {
            currentFill = 0f;
        }
        Hashtable tweenArgs = new Hash();
        tweenArgs["delay"] = delay;
        // iTween calls `TweenXPFill` by name on this `gameObject` with each interpolated value,
        // after the 0.3 s delay.
        tweenArgs["onUpdate"] = "TweenXPFill";
        // Written as a negated comparison so both negative values and NaN clamp to zero.
        if (!(targetFill >= 0))
        {
            targetFill = 0f;
        }
        if (!(currentFill > targetFill))
        {
            // Duration equals the distance to cover, so the bar moves at one full width per
            // second. Moving from 0.2 to 0.7 takes 0.5 s.
            duration = (targetFill - currentFill);
            tweenArgs["from"] = currentFill;
            tweenArgs["to"] = targetFill;
            tweenArgs["time"] = duration;
            iTween.ValueTo(gameObject, tweenArgs);
        }
        else
        {
            // The bar is ahead of the target, which means the level went up. It fills to 1 first,
            // and `oncomplete` calls `updateXP` again, which resets the bar to 0 and tweens to the
            // new target. Example: 0.8 to 0.2 becomes 0.8→1 over 0.2 s, then 0→0.2 over 0.2 s.
            duration = (1 - currentFill);
            tweenArgs["from"] = currentFill;
            tweenArgs["to"] = 1;
            tweenArgs["time"] = duration;
            tweenArgs["oncomplete"] = "updateXP";
            iTween.ValueTo(gameObject, tweenArgs);
        }
    }
    void onInfoUpdate(Hashtable @event)
    {
        Photo.setAvatar(Main.instance.user);
        Name.text = ((string) Main.instance.user.name());
    }
    void onLevelUpdate(Hashtable @event)
    {
        SoundController.instance.Play("LEVEL_UPDATE");
    }
    void onAtomicUpdate(Hashtable @event)
    {
        // The badge shows the count stored under "n" in the user's atomic data.
        setNotificationCount(Main.instance.user.atomic("n"));
    }
    void onOfferUpdate(Hashtable @event)
    {
        // Changed offers rebuild the hour-bonus panel from scratch.
        HourBonusPanel.init();
    }
    public virtual void onClickUserAvatar()
    {
        UIController.instance.showProfileWindow(Main.instance.user.user_id);
    }
    public virtual void onClickBtnPlayNow()
    {
        // Chooses the table with the highest minimum buy-in that the user can both afford and meet
        // the level requirement for.
        Hashtable group = ((Hashtable) Items.getGroup("LAS_VEGAS_TABLES"));
        Array tables = ((Array) group["items"]);
        // Sorts by "mnbi" descending, since b is compared against a. The loop below walks
        // `group["items"]`, which is the same object as `tables`. Example: minimums 10000, 1000,
        // 100 with 5000 chips; 10000 fails and 1000 is picked.
        tables.Sort((object a, object b) =>
               long.Parse(((Hashtable)((Hashtable)b)["C"])["mnbi"] as string).CompareTo(long.Parse(((Hashtable)((Hashtable)a)["C"])["mnbi"] as string))
               );
        string item_id = null;
        Hashtable table;
        int requiredLevel;
        long minBuyIn;
        IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(group["items"]);
        while (enumerator.MoveNext())
        {
            table = ((Hashtable) enumerator.Current);
            requiredLevel = UnityBuiltins.parseInt(((Hashtable) table["C"])["lrq"] as string);
            UnityRuntimeServices.Update(enumerator, table);
            minBuyIn = long.Parse(((Hashtable) table["C"])["mnbi"] as string);
            UnityRuntimeServices.Update(enumerator, table);
            // Both conditions must hold: chips ("c") at least the table's "mnbi", and level ("l")
            // at least its "lrq".
            if (Main.instance.user.stats("c") >= minBuyIn && Main.instance.user.stats("l") >= requiredLevel)
            {
                item_id = ((string) table["item_id"]);
                UnityRuntimeServices.Update(enumerator, table);
                break;
            }
        }
        // No table qualified, so an alert is shown and no room is loaded.
        if (item_id == null)
        {
            Util.alert("Too Bad!", "You do not have enough chips to join any of the casinos.");
            return;
        }
        // Asks the room to seat the user with the minimum buy-in.
        Hashtable data = new Hash() {{"tbid", item_id}, {"buyin", "min"}};
        UIController.instance.loadPokerRoomPanel(data);
    }
    public virtual void onShowMarket()
    {
        UIController.instance.showMarket();
    }
    public virtual void onShowSettings()
    {
        showSettings();
    }
    public virtual void onShowHelp()
    {
        showHelp();
    }
    public virtual void onShowLeaderboard()
    {
        showLeaderboard();
    }
    public virtual void onShowFriends()
    {
        showFriends("friends");
    }
    public virtual void onShowNotifications()
    {
        showNotifications();
    }
    public virtual void onShowFeedback()
    {
        showFeedback();
    }
    public virtual void onShowCityMap()
    {
        Hashtable message = new Hash() {{"title", "City Map"}, {"msg", "Feature not yet available!"}, {"hide_close", true}, {"buttons", "Okay"}};
        Util.showMessage(message);
    }
    public virtual void refreshView()
    {
        // The HUD hides while a poker room panel instance exists and shows otherwise.
        if (PokerRoomPanelCtrl.instance != null && PokerRoomPanelCtrl.instance.gameObject != null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }
    /// <summary>
    /// The bar's x scale doubles as its fill fraction from 0 to 1; `updateXP` reads it back as the
    /// starting point.
    /// </summary>
    public virtual void TweenXPFill(float val)
    {
        Vector3 xpScale = XP.gameObject.transform.localScale;
        xpScale.x = val;
        XP.gameObject.transform.localScale = xpScale;
    }
    public virtual void showLeaderboard()
    {
        WindowManager windowManager = WindowManager.instance;
        GameObject window = UIController.instance.ScrollWindowFSWTT;
        // Two tabs share one leaderboard widget prefab; the "s" option picks which statistic it
        // lists.
        Hashtable data = new Hash() {{"title", "DAILY LEADERBOARD"}, {"tabs", new Array(new object[]{new Hash() {{"id", "wins"}, {"label", "WINS"}, {"selected", true}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.LeaderboardWidget}, {"options", new Hash() {{"s", "wc_d"}}}}})}}, new Hash() {{"id", "winnings"}, {"label", "BEST WINS"}, {"selected", false}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.LeaderboardWidget}, {"options", new Hash() {{"s", "bw_d"}}}}})}}})}};
        windowManager.showWindow(window, data);
    }
    public virtual void showFriends(string selected)
    {
        // Exactly one tab ends up selected. "friends" and any unrecognized value both fall through
        // to the default friends tab.
        Hashtable selectedTabs = new Hashtable() {{"friends", false}, {"gift", false}, {"promo", false}, {"search", false}};
        switch(selected){
            case "gift": 
            selectedTabs[selected] = true;
            break;
            case "promo": 
            selectedTabs[selected] = true;
            break;
            case "search": 
            selectedTabs[selected] = true;
            break;
            default: 
            selectedTabs["friends"] = true;
            break;
        }
        WindowManager windowManager = WindowManager.instance;
        GameObject window = UIController.instance.ScrollWindowFSWT;
        // The gift tab stacks two widgets: the gift widget above a friends list opened with type
        // "gift".
        Hashtable data = new Hash() {{"tabs", new Array(new object[]{new Hash() {{"id", "friends"}, {"label", "FRIENDS"}, {"selected", selectedTabs["friends"]}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.FriendsWidget}, {"options", new Hash() {{"type", "friends"}}}}})}}, new Hash() {{"id", "gift"}, {"label", "GIFT"}, {"selected", selectedTabs["gift"]}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.FriendsGiftWidget}}, new Hash() {{"prefab", UIController.instance.FriendsWidget}, {"options", new Hash() {{"type", "gift"}}}}})}}, new Hash() {{"id", "promo"}, {"label", "RECOMMEND"}, {"selected", selectedTabs["promo"]}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.PromoWidget}}})}}, new Hash() {{"id", "search"}, {"label", "SEARCH"}, {"selected", selectedTabs["search"]}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.FriendsSearchWidget}}})}}})}};
        windowManager.showWindow(window, data);
    }
    public virtual void showNotifications()
    {
        WindowManager windowManager = WindowManager.instance;
        GameObject window = UIController.instance.ScrollWindowFSWT;
        // Shows the current user's own notification feed with posting turned off.
        Hashtable data = new Hash() {{"tabs", new Array(new object[]{new Hash() {{"id", "notifications"}, {"label", "NOTIFICATIONS"}, {"selected", true}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.FeedWidget}, {"options", new Hash() {{"touid", Main.instance.user.user_id}, {"show_post", false}, {"feed_type", "notifications"}}}}})}}})}};
        windowManager.showWindow(window, data);
    }
    public virtual void showSettings()
    {
        WindowManager windowManager = WindowManager.instance;
        GameObject window = UIController.instance.ScrollWindowFSWT;
        // One tab stacking the settings widget above the accounts widget.
        Hashtable data = new Hash() {{"tabs", new Array(new object[]{new Hash() {{"id", "options"}, {"label", "OPTIONS"}, {"selected", true}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.SettingsWidget}}, new Hash() {{"prefab", UIController.instance.AccountsWidget}}})}}})}};
        windowManager.showWindow(window, data);
    }
    public virtual void showHelp()
    {
        WindowManager windowManager = WindowManager.instance;
        GameObject window = UIController.instance.ScrollWindowFSWT;
        // Four help tabs, with the first one selected.
        Hashtable data = new Hash() {{"tabs", new Array(new object[]{new Hash() {{"id", "poker_hands"}, {"label", "POKER HANDS"}, {"selected", true}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.PokerHandsWidget}}})}}, new Hash() {{"id", "table_help"}, {"label", "TABLE"}, {"selected", false}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.TableHelpWidget}}})}}, new Hash() {{"id", "button_help"}, {"label", "BUTTONS"}, {"selected", false}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.ButtonHelpWidget}}})}}, new Hash() {{"id", "faq"}, {"label", "FAQ"}, {"selected", false}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.FAQWidget}}})}}})}};
        windowManager.showWindow(window, data);
    }
    public virtual void showFeedback()
    {
        // Both feed owners come from game configuration, so the feeds shown depend on it.
        string devWallUid = ((string) Util.getGameConf("DEV_WALL_UID"));
        string releaseNotesUid = ((string) Util.getGameConf("RELEASE_NOTES_UID"));
        WindowManager windowManager = WindowManager.instance;
        GameObject window = UIController.instance.ScrollWindowFSWT;
        // The release-notes tab pairs game info with a read-only feed drawn with the
        // "ReleaseNoteItem" prefab; the feedbacks tab allows posting to the configured wall.
        Hashtable data = new Hash() {{"tabs", new Array(new object[]{new Hash() {{"id", "release_notes"}, {"label", "RELEASE NOTES"}, {"selected", true}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.GameInfoWidget}}, new Hash() {{"prefab", UIController.instance.FeedWidget}, {"options", new Hash() {{"touid", releaseNotesUid}, {"show_post", false}, {"feed_type", "profile_comments"}, {"prefab_name", "ReleaseNoteItem"}}}}})}}, new Hash() {{"id", "feedbacks"}, {"label", "FEEDBACKS"}, {"selected", false}, {"widgets", new Array(new object[]{new Hash() {{"prefab", UIController.instance.FeedWidget}, {"options", new Hash() {{"touid", devWallUid}, {"show_post", true}, {"feed_type", "profile_comments"}}}}})}}})}};
        windowManager.showWindow(window, data);
    }
    /// <summary>
    /// Spawns a floating value-change label at the HUD element for the given stat type.
    /// </summary>
    public virtual void showChange(long diff, string type)
    {
        Vector3 position = default(Vector3);
        switch(type){
            case "c":
            // Position is built by adding the local offsets of nested panels. For coins it is then
            // moved left by half the label's width.
            position = Top.transform.localPosition + CoinsPanel.transform.localPosition + Value.transform.localPosition;
            position.x = position.x - ((UILabel) Value.GetComponent(typeof(UILabel))).width / 2;
            break;
            case "xp":
            position = (TopLeft.transform.localPosition + LevelPanel.transform.localPosition + ProgressBackground.transform.localPosition);
            break;
        }
        // A zero change creates no label.
        if (diff != 0)
        {
            GameObject change = Util.createInstance(ValueChange, gameObject);
            ((ValueChangeCtrl) change.GetComponent(typeof(ValueChangeCtrl))).show(diff, position);
        }
    }
    public virtual void setNotificationCount(long count)
    {
        // Zero or negative counts hide the badge instead of showing the number.
        if (count <= 0)
        {
            NotificationCount.gameObject.SetActive(false);
        }
        else
        {
            if (!NotificationCount.gameObject.activeSelf)
            {
                NotificationCount.gameObject.SetActive(true);
            }
            NotificationCount.text = count.ToString();
        }
    }
    /// <summary>
    /// Removes the listeners added in `init`, so user events no longer call into this destroyed
    /// component.
    /// </summary>
    public virtual void OnDestroy()
    {
        Main.instance.user.removeEventListener("ON_STATS_UPDATE", new CallableAction<Hashtable>(onStatsUpdate));
        Main.instance.user.removeEventListener("ON_INFO_UPDATE", new CallableAction<Hashtable>(onInfoUpdate));
        Main.instance.user.removeEventListener("ON_LEVEL_UPDATE", new CallableAction<Hashtable>(onLevelUpdate));
        Main.instance.user.removeEventListener("ON_ATOMIC_UPDATE", new CallableAction<Hashtable>(onAtomicUpdate));
        Main.instance.user.removeEventListener("ON_OFFERS_UPDATE", new CallableAction<Hashtable>(onOfferUpdate));
    }
}
