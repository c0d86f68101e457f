/*
 * Keeps the signed-in player's session and account data on top of the shared user model, and keeps
 * it in step with the server. init must run first: it asks the server for the user, stores the
 * auth token and clock offset, loads the data, registers onIOResponse for later IO responses and
 * adds the user to the store. After that, onIOResponse merges the delta keys each response carries
 * into stats, info, atomic counters, offers, accounts and achievements, and fires the matching
 * events. The other methods send single requests and report back through ICallable callbacks,
 * which CallableDelegate builds from plain delegates.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class User : UserBase
{
    /// <summary>
    /// Offer data by key. initData replaces it, and so does an updateData for this user. "_lof"
    /// deltas merge into it key by key.
    /// </summary>
    public Hashtable _offers;
    public Hashtable _accounts;
    /// <summary>
    /// Server-side settings. getSettings reads them, and setSettings writes locally before telling
    /// the server.
    /// </summary>
    private Hashtable _settings;
    /// <summary>
    /// Per-user counters read as long through atomic(). They are merged from "_lat" deltas or
    /// bumped locally by incrAtomicCount.
    /// </summary>
    public Hashtable _atomic;
    /// <summary>
    /// Set when init finds a non-empty "_uid" URL parameter.
    /// </summary>
    private bool _is_simulated;
    /// <summary>
    /// Set by init when the server reports "_newin" as 1; nothing in this class clears it.
    /// </summary>
    public bool new_install;
    
    /**
     *   Constructor
     */
    public User() {
        this._offers = new System.Collections.Hashtable();
        this._accounts = new Hash();
        this._settings = new Hash();
        this._atomic = new Hashtable();
    }

    /**
     *   Atomic data properties
     *   - atomic(property, default_value)
     */
    public virtual long atomic(string property) {
        return this.atomic( property, 0 );
    }
    /// <summary>
    /// A missing key yields def. Any stored value is converted to long, so a numeric string such as
    /// "7" reads as 7.
    /// </summary>
    public virtual long atomic(string property, long def) {
        return (this._atomic[property]==null) ? def : Convert.ToInt64(this._atomic[property]);
    }

    public virtual System.Object accounts(string key, Hashtable def) {
        return (this._accounts[key]==null) ? def : this._accounts[key];
    }

    /// <summary>
    /// Account keys are split at the first colon, and the part before it is compared with
    /// login_type; a key without a colon is compared whole. The first match in Hashtable
    /// enumeration order is returned, so with several keys of one type the result is not fixed. No
    /// match gives null.
    /// </summary>
    public virtual string getAccountKey(string login_type) {
        foreach (DictionaryEntry a_p_entry in this._accounts)
        {
            string key = (string)a_p_entry.Key;
            string prefix = key.Split(":"[0])[0];
            if (prefix == login_type)
            {
                return key;
            }
        }
        return (String)null;
    }

    public virtual string getSig() {
        // Joins user id and session token with a colon, e.g. "42:abc"; the token is only set after
        // a successful init.
        string key = this.user_id + ":" + this.config["token"];
        return key;
    }

    /**
     *   Handshake with server to resume session
     *   @callback
     */
    virtual public void init(string UIDKey, ICallable callback) {
        var parameters = new Hash() {
            {"UIDKey", UIDKey}
        };
        // A non-empty "_uid" URL parameter marks the session as simulated and forwards the "_s"
        // parameter with the request.
        if ( Util.getUrlParam("_uid", String.Empty)!=String.Empty ) {
            parameters["_s"] = Util.getUrlParam("_s", String.Empty);
            this._is_simulated = true;
        }

        var options = new Hash() {
            {"signed", false}
        };

        Action<Hashtable> func = delegate(Hashtable response) {
            if ( (string)response["status"]=="s" ) {
                if ( Convert.ToInt64(response["_newin"])==1 ) this.new_install = true;
                long server_time = Convert.ToInt64(response["server_time"]);

                // The offset is local minus server time: local 1000 and server 990 give 10, which
                // now() subtracts again.
                this.config["_server_time_offset"] = Util.getCurrentTimeStamp() - server_time;

                this.config["token"] = ((Hashtable)response["_auth"])["t"];
                this.config["token_uid1"] = ((Hashtable)response["_auth"])["u1"];

                // initData runs before user_id is assigned, so the id from "_auth" wins over any
                // "uid" the base class copied from the response.
                this.initData(response);

                this.user_id = (string)((Hashtable)response["_auth"])["u"];
                // Settings and accounts are replaced by the server's tables, not merged.
                this._settings = (Hashtable)response["settings"];
                this._accounts = (Hashtable)response["accounts"];

                this.fireEvent("ON_STATS_UPDATE");

                // From here on, IO responses also pass through onIOResponse.
                Main.instance.io.addEventListener("ON_IO_RESPONSE", new CallableDelegate(new Action<Hashtable>(this.onIOResponse)));

                Main.instance.userStore.addUser(this);
                callback.Call(new object[] { true });
            }
            else
            {
                // Any status other than "s" reports false and leaves the user's data untouched.
                callback.Call(new object[] { false });
            }
        };
        IO.api("user/get", parameters, new CallableDelegate(func), options);
    }

    /**
     *   Handle IO centrally.
     */
    private void onIOResponse(Hashtable @event) {
        // Each block below checks one delta key in the response. They run in this order, and
        // several can apply to one response.
        Hashtable response = (((Hashtable)@event["params"])["response"] as Hashtable);

        // check for "_ls"
        if ( response["_ls"]!=null ) {
            // Stat values merge key by key; stats the delta does not mention keep their values.
            foreach ( DictionaryEntry i in (Hashtable)response["_ls"] )
                this._stats[i.Key] = i.Value;

            this.fireEvent("ON_STATS_UPDATE");
            // The check runs right after the merge, so a stat that just crossed a threshold can
            // trigger validation.
            this.checkForAchievements();
        }

        // check for "_lacct"
        if ( response["_lacct"]!=null ) {
            // Unlike the other deltas, accounts are replaced as a whole table.
            this._accounts = (Hashtable)response["_lacct"];
        }

        // check for "_lui"
        if ( RuntimeServices.ToBool(response["_lui"]) ) {
            foreach ( DictionaryEntry i in (Hashtable)response["_lui"] )
                this._info[i.Key] = i.Value;

            this.fireEvent("ON_INFO_UPDATE");
        }

        // level updata
        if(RuntimeServices.ToBool(response["_lvu"]))
        {
            fireEvent("ON_LEVEL_UPDATE");
            // The bonus is read from the nested path "_olu._dbup.c" with a default of 0, so no
            // message appears when the server sends no bonus.
            long free_chip_count = Util.getLong(response, "_olu._dbup.c", 0);
            if (free_chip_count > 0)
            {
                Hash messageHash = new Hash();
                // The level shown comes from the stats, which the "_ls" block above has already
                // updated if this response carried it.
                messageHash["msg"] = "You reached [28a9ff]LEVEL-" + 
                    Main.instance.user.stats("l") + "[-]. Received [28a9ff]" + 
                    free_chip_count + " chips[-] FREE as reward!";
                messageHash["buttons"] = " Ok ";
                messageHash["timeout"] = 5;
                Util.showCharacterMessage(messageHash);
            }
        }

        // check for "_lat"
        if(RuntimeServices.ToBool(response["_lat"])) {
            foreach ( DictionaryEntry i in (Hashtable)response["_lat"] )
                this._atomic[i.Key] = i.Value;

            this.fireEvent("ON_ATOMIC_UPDATE");
        }

        // check for achievements
        if ( RuntimeServices.ToBool(response["_lna"]) ) {
            // Each new id is appended to the achievements and announced with its reward. For
            // example, a dbup table {c: 500} becomes "500 " followed by the property name. The
            // update event fires once after all of them.
            foreach ( string id in (IEnumerable)response["_lna"] )
            {
                this._achievements.push(id);

                Hashtable item = Items.getItem(id);
                
                UnityScript.Lang.Array msg_array = new UnityScript.Lang.Array();
                Hashtable reward = item["OR"] as Hashtable;
                foreach ( string key in ((Hashtable)reward["dbup"]).Keys )
                    msg_array.push( ((Hashtable)reward["dbup"])[key] + " " + Util.getPropertyName(key, true));

                Util.showNotification(
                    "Achievement Unlocked: [ffff66]" + 
                    Util.locale(item, "n") + 
                    "[-]\nReward: [99ff33]" +
                    msg_array.Join(", ") + "[-]",
                    "trophy"
                );
            }

            this.fireEvent("ON_ACHIEVEMENTS_UPDATE");
        }

        // check for offer updates
        if ( RuntimeServices.ToBool(response["_lof"]) ) {
            // Offer entries merge key by key; offers the delta does not mention stay as they were.
            foreach ( DictionaryEntry i in (Hashtable)response["_lof"] )
                this._offers[i.Key] = i.Value;

            this.fireEvent("ON_OFFERS_UPDATE");
        }

    }

    /**
     *   Simple user settings storage
     *   - getSettings(key, default_value)
     */
    virtual public string getSettings(string key, string def_value) {
        // Missing keys give def_value; stored values of any type come back as their ToString text.
        return (this._settings[key]==null) ? def_value : this._settings[key].ToString();
    }

    virtual public void setSettings(string key, string val) {
        // The local value is written first and kept whatever the server answers, since the
        // response handler does nothing.
        this._settings[key] = val;

        var parameters = new Hash() {
            {"k", key},
            {"v", val}
        };
        Action<Hashtable> func = delegate(Hashtable response) {
        };
        IO.api("settings/set", parameters, new CallableDelegate(func), new Hash());
    }

    /**
     *   Return adjusted now
     */
    public virtual long now() {
        // Before init stores an offset the entry is null, which Convert.ToInt64 reads as 0, so the
        // local clock is returned unchanged.
        long adjust = Convert.ToInt64(this.config["_server_time_offset"]);
        return Util.getCurrentTimeStamp() - adjust;
    }

    /**
     *   Level Update
     *   @callback
     */
    public virtual void checkLevelUpdate(ICallable callback) {
        // The callback gets no arguments, only the signal that the server answered. Its return
        // value becomes the handler's return value.
        Func<Hashtable, object> func = delegate(Hashtable response) {
            return callback.Call(new object[0]);
        };
        IO.api("user/callback_update_level", new Hash(), new CallableDelegate(func), new Hash());
    }

    /**
     *   Check for achievements
     */
    private bool checkForAchievements() {
        // Looks for an achievement that is not yet unlocked and whose stat has reached its target.
        // For example, stat "w" at 12 against a "cfm" of "10" qualifies.
        Hashtable list = Items.getGroup("ACHIEVEMENTS_LIST") as Hashtable;
        var your_acm_items = new Hash();

        // Unlocked ids become keys of a lookup table, so each candidate is checked without
        // rescanning the list.
        foreach ( string id in this._achievements ) {
            your_acm_items[id] = 1;
        }

        foreach ( Hashtable item in (IEnumerable)list["items"] ) {
            Hashtable acm_list = (Hashtable)((Hashtable)item["C"])["al"];
            foreach ( string id in acm_list.Keys ) {
                Hashtable conf = Items.getItem(id);
                // skip if already unlocked
                if ( your_acm_items[conf["item_id"]]!=null ) continue;

                string ac = (string)((Hashtable)conf["C"])["ac"];
                // The target "cfm" is stored as a string and parsed to int before the comparison
                // with the long stat.
                if ( this.stats(ac) >= int.Parse((string)(conf["C"] as Hashtable)["cfm"]) ) {
                    Action<Hashtable> func = delegate(Hashtable response) {
                    };
                    // The request carries no ids, and the method stops at the first qualifying
                    // achievement, so one call sends at most one validation request.
                    IO.api("achievements/validate", new Hash(), new CallableDelegate(func), new Hash());
                    return true;
                }
            }
        }
        return false;
    }

    /**
     *   Atomic
     */
    public virtual void incrAtomicCount(string property) {
        // A missing counter starts from 0, so the first call stores 1. Only the local table
        // changes, and the stats event fires rather than the atomic one.
        _atomic[property] = (long)this.atomic(property, 0) + 1;
        this.fireEvent("ON_STATS_UPDATE");
    }

    /**
     *   Claim offer item (daily chip etc)
     *   @callback
     */
    public virtual void claimOffer(Hashtable offerConf, ICallable callback) {
        // Without an item_id nothing happens and the callback is never called.
        if ( offerConf["item_id"]!=null ) {
            // special case to redirect to shop
            if ( "1".Equals(((Hashtable)offerConf["C"])["bnr"]) ) {
                WindowManager.instance.onClickWindowMask();
                PlayModeComponentsCtrl.instance.onShowMarket();
                callback.Call(new object[1]);
            }
            else
            {
                var parameters = new Hash() {
                    {"ofid", offerConf["item_id"]}
                };
                Action<Hashtable> func = delegate(Hashtable response) {
                    // The raw response is handed on, whatever its status.
                    callback.Call(new object[] { response });
                };
                IO.api("offers/claim", parameters, new CallableDelegate(func), new Hash());
            }
        }
    }

    public virtual void resetAvatar(string val, ICallable callback) {
        // A null value returns before any request, so the callback is not called.
        if (val == null) return;
        var parameters = new Hash() {
            {"v", val}
        };
        Action<Hashtable> func = delegate(Hashtable response) {
            if ( (string)response["status"]=="s" ) {
                if ( callback!=null ) callback.Call(new object[0]);
            }
            else
            {
                // On failure only a message is shown; the callback is not called.
                var msg_param = new Hash() {
                    {"msg", "Invalid Avatar"},
                    {"hide_close", false}
                };
                Util.showMessage(msg_param);
            }
        };
        IO.api("edit_profile/reset_avatar", parameters, new CallableDelegate(func), new Hash());
    }

    /**
     *   Object data update from server
     */
    override public void updateData(Hashtable response) { 
        // Offers are refreshed only when the response is for this user's own id, matching the base
        // class check.
        base.updateData( response );
        if ( object.Equals(this.user_id, response["uid"]) )
            this._offers = response["offers"] as Hashtable;
    }
    override public void initData(Hashtable response) { 
        base.initData( response );
        // Unlike updateData, offers are always replaced here, and become null if the response has
        // none.
        this._offers = response["offers"] as Hashtable;
    }
}

/**
 *   Callable wrapper for response handlers
 */
internal class CallableDelegate : ICallable
{
    /// <summary>
    /// All three constructors wrap their delegate into this one shape, so Call treats them alike.
    /// </summary>
    private readonly Func<object[], object> _body;

    public CallableDelegate(Action body) {
        // The arguments are ignored and Call returns null.
        this._body = delegate(object[] args) { body(); return null; };
    }
    public CallableDelegate(Action<Hashtable> body) {
        this._body = delegate(object[] args) { body(firstArg(args)); return null; };
    }
    public CallableDelegate(Func<Hashtable, object> body) {
        this._body = delegate(object[] args) { return body(firstArg(args)); };
    }

    public object Call(object[] args) {
        return this._body(args);
    }

    /// <summary>
    /// Returns the first argument as a Hashtable, or null when there are no arguments or the first
    /// one is of another type.
    /// </summary>
    private static Hashtable firstArg(object[] args) {
        return (args != null && args.Length > 0) ? args[0] as Hashtable : null;
    }
}
