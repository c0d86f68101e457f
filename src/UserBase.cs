/*
 * Holds one player's id, config, stats, info and achievements as loosely typed server tables, with
 * readers that fall back to defaults. initData replaces the tables from a server response, and
 * updateData does the same only when the response names this user.
 */
using System;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;

[Serializable]
public class UserBase : EventDispatcher
{
    public string user_id;
    /// <summary>
    /// Session values such as the token and clock offset are kept here for the signed-in user.
    /// </summary>
    public Hashtable config;
    public Hashtable _stats;
    public Hashtable _info;
    public UnityScript.Lang.Array _achievements;
    /**
     *   Constructor
     */
    public UserBase() : base() {
        this.config = new Hashtable();
        this._stats = new Hashtable();
        this._info = new Hashtable();
        this._achievements = new UnityScript.Lang.Array();
    }

    /**
     *   Stats
     */
    public virtual long stats(string property) {
        return this.stats(property, 0);
    }
    public virtual long stats(string property, long def) {
        // Missing stats, or none at all, read as def; values are converted to long whatever type
        // the server sent.
        return (this._stats==null || this._stats[property]==null) ? def : Convert.ToInt64(this._stats[property]);
    }

    /**
     *   Info
     */
    public virtual System.Object info(string property) {
        return this.info(property, "");
    }
    /// <summary>
    /// Returns def when the key is missing; unlike stats, no type conversion is applied.
    /// </summary>
    public virtual System.Object info(string property, System.Object def) {
        return (this._info[property]==null) ? def : this._info[property];
    }
    public virtual bool hasAchievement(string item_id) { 
        bool test = false;

        // Linear scan compared by string; none when initData set _achievements to null.
        if (_achievements != null) foreach(string v in _achievements) {
            if(v == item_id) {
                test = true;
                break;
            }
        }

        return test;
    } 

    /**
     *   INIT
     */
    virtual public void initData(Hashtable response) {
        // user_id changes only when the response carries a truthy uid, so a response without one
        // keeps the current id. The "as" casts set a table to null when its key is missing or
        // holds another type.
        if ( RuntimeServices.ToBool(response["uid"]) ) this.user_id = (string)response["uid"];
        this._stats = response["stats"] as Hashtable;
        this._info = response["info"] as Hashtable;
        this._achievements = response["achievements"] as UnityScript.Lang.Array;
    }

    /**
     *   Object data update from server
     */
    virtual public void updateData(Hashtable response) {
        // Responses for another uid are ignored; a table for "7" leaves user "5" untouched.
        if ( !object.Equals(this.user_id, response["uid"]) ) return;
        this._stats = response["stats"] as Hashtable;
        this._info = response["info"] as Hashtable;
        this._achievements = response["achievements"] as UnityScript.Lang.Array;
    }

    virtual public System.Object name() {
        // The display name is stored under the info key "n".
        return this.info("n", "");
    }

}
