using System;
using System.Collections;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;

/// <summary>
/// Cache of other players and computer opponents keyed by user_id; the signed-in user is also added
/// by User.init.
/// </summary>
[Serializable]
public class UserStore : EventDispatcher
{
    // { user_id : user }
    private System.Collections.Hashtable _user_index;

    /**
     *   Constructor
     */
    public UserStore() {
        this._user_index = new System.Collections.Hashtable();
    }

    /**
     *   Init
     */
    public virtual void init() { 
        Main.instance.io.addEventListener("ON_IO_RESPONSE", new CallableDelegate(new Action<Hashtable>(this.onIOResponse)));
    }

    /**
     *   Called once to setup NPCs
     */
    public virtual void _populateNpcs() { 
        Hashtable npcList = Items.getGroup("NPCS") as Hashtable;
        UserBase user = null;
        foreach(Hashtable npc in (IEnumerable)npcList["items"]) {
            // Opponent ids get an "npc:" prefix so they cannot collide with server player ids.
            var user_id = "npc:" + npc["item_id"];
            var data = new Hashtable() {
                {"uid", user_id}
            };
            data["info"] = this._make_npc_info((string)(npc["C"] as Hashtable)["av"]);
            user = new UserBase();
            user.initData(data);
            this._user_index[user.user_id] = user;
        }
    }

    /**
     *   Updates NPC stats.
     *   - Gives every npc a random level between the table's required
     *     level and the number of configured levels
     */
    public virtual void _updateNpcLevel(string table_id) { 
        Hashtable loc = Items.getItem(table_id);
        int level = Util.getInt(loc, "C.lrq", 0);
        Hashtable level_global_config = Items.getGroup("LEVELS") as Hashtable;
        UnityScript.Lang.Array level_array = (UnityScript.Lang.Array)level_global_config["items"];
        int array_size = level_array.length;
        Hashtable npcList = Items.getGroup("NPCS") as Hashtable;
        foreach(Hashtable npc in (IEnumerable)npcList["items"]) {
            string user_id = "npc:" + npc["item_id"];
            UserBase user = (UserBase)this._user_index[user_id];

            if ( user!=null ) {
                // The integer overload excludes the upper bound, so levels range from lrq to the
                // level count minus one; if lrq is not below the count, lrq is returned.
                var npc_level = UnityEngine.Random.RandomRange(level, array_size);
                // Opponents are created with info only, so their stats table starts null and is
                // created here.
                if ( user._stats==null ) user._stats = new Hashtable();
                user._stats["l"] = npc_level;
            }
        }
    }

    /**
     *   Generate a Hash for NPC
     */
    private Hashtable _make_npc_info(string avatar_id) {
        var info = new Hashtable();
        Hashtable conf = Items.getItem(avatar_id);
        info.Add("n", ((Hashtable)conf["LEN"])["n"]);
        // Opponents have no uploaded avatar; "avh" holds the configured avatar item id and "isf"
        // is set to 1.
        info.Add("av", "");
        info.Add("avh", avatar_id);
        info.Add("isf", 1);
        return info;
    }

    /**
     *   Handle IO centrally.
     *   Updates user with server responses.
     */
    private void onIOResponse(Hashtable event_0) {
        Hashtable response = (((Hashtable)event_0["params"])["response"] as Hashtable);

        // check for "_lsui"
        if ( RuntimeServices.ToBool(response["_lsui"]) ) {
            UserBase user = null;
            foreach ( Hashtable info in (IEnumerable)response["_lsui"] ) {
                // Shared users are only added when unknown; existing entries are not refreshed
                // from "_lsui".
                if ( this._user_index[info["uid"]]==null ) {
                    user = new UserBase();
                    user.initData(info);
                    this._user_index[user.user_id] = user;
                }
            }
        }

        // check for "_lpd"
        if ( RuntimeServices.ToBool(response["_lpd"]) ) {
            Hashtable player = (Hashtable)response["_lpd"];
            // "_lpd" either creates the user or updates it in place, keeping existing object
            // references valid.
            if ( this._user_index[player["uid"]]==null ) {
                UserBase user = new UserBase();
                user.initData(player);
                this._user_index[user.user_id] = user;
            }
            else
            {
                UserBase user = (UserBase)this._user_index[player["uid"]];
                user.updateData(player);
            }
        }
    }

    /**
     *   Retrieve user object based on player id
     */
    virtual public UserBase getUser(string user_id) {
        return (UserBase)this._user_index[user_id];
    }

    /**
     *   Retrieve user object based on player id.
     *   It fetch user from server if not already loaded and fire callback
     *   when the user is available.  Callback is called with user as the
     *   first argument, or null if not available.
     *   @callback
     */
    virtual public UserBase getOrFetchUser(string user_id, ICallable callback) {
        // create player object if not exists
        if ( this._user_index[user_id]==null ) {
            // The callback runs once the request is answered. Afterwards the user is looked up
            // again because the "_lsui" handler fills the index; it is null if none came.
            this.requestUserData(new UnityScript.Lang.Array(new object[] { user_id }), new CallableDelegate(delegate() {
                if ( this._user_index[user_id]!=null )
                    callback.Call(new object[] { this._user_index[user_id] });
                else
                    callback.Call(new object[1]);
            }));
        }
        else
        {
            callback.Call(new object[] { (UserBase)this._user_index[user_id] });
        }

        // Always returns null; the user is delivered only through the callback.
        return null;
    }

    /**
     *   Send request to server to retrieve one or more users
     *   @callback
     */
    private void requestUserData(UnityScript.Lang.Array user_ids, ICallable callback) { 
        var parameters = new Hash() {
            {"uids", user_ids.join(",")}
        };
        var options = new Hash() {
            {"signed", true}
        };
        Action<Hashtable> func = delegate(Hashtable response) {
            // A failed status calls back too, and getOrFetchUser then answers null.
            callback.Call(new object[0]);
        };
        IO.api("user/get_shared", parameters, new CallableDelegate(func), options);
    }

    public virtual void addUser(UserBase user) { 
        // Overwrites any existing entry with the same id.
        this._user_index[user.user_id] = user;
    }
}
