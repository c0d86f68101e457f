/// <summary>
/// Reads catalog groups and items through Items to build ordered lists for the casino and market
/// screens, and keeps room state built from server responses. Two Market methods collect every item
/// of a named group and sort it by the numeric "o" field inside each item's "C" hash. The other two
/// expand one item's map of child ids into order/item pairs sorted by their numeric order. RoomBase
/// holds a room's id plus its stats, info and data hashes, and answers seat and player questions
/// from the "seats" and "game" parts of data. Rooms keeps one RoomBase per room id, refreshed from
/// IO responses that carry a "_rooms" list.
/// </summary>
[System.Serializable]
public class Market {
    /// <summary>
    /// Returns every item of the CASINO_GAMES group with the highest "o" first: the comparator
    /// subtracts i's value from j's, so with o values "1" and "3" the item with "3" sorts ahead.
    /// </summary>
    public static UnityScript.Lang.Array getCasinoGames() {
        UnityScript.Lang.Array results = new UnityScript.Lang.Array();
        System.Collections.Hashtable group = (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(Items.getGroup("CASINO_GAMES"), typeof(System.Collections.Hashtable));
        System.Collections.Hashtable item_data;
        System.Collections.IEnumerator iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(group["items"]);
        while (iterator.MoveNext()) {
            object item = iterator.Current;
            item_data = (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(item, typeof(System.Collections.Hashtable));
            results.push(item_data);
            UnityScript.Lang.UnityRuntimeServices.Update(iterator, item_data);
        }
        results.sort(((i, j) => UnityScript.Lang.UnityBuiltins.parseInt(((j as System.Collections.Hashtable)["C"] as System.Collections.Hashtable)["o"] as string) - UnityScript.Lang.UnityBuiltins.parseInt(((i as System.Collections.Hashtable)["C"] as System.Collections.Hashtable)["o"] as string)));
        return results;
    }
    /// <summary>
    /// Expands the "tbl" map in the game item's "C" hash, whose keys are item ids and whose values
    /// are sort orders, into hashes holding "order" and the looked-up "item".
    /// </summary>
    public static UnityScript.Lang.Array getCasinoTables(string game_id) {
        UnityScript.Lang.Array results = new UnityScript.Lang.Array();
        System.Collections.Hashtable item_data = Items.getItem(game_id);
        System.Collections.Hashtable tables = (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce((item_data["C"] as System.Collections.Hashtable)["tbl"], typeof(System.Collections.Hashtable));
        System.Collections.DictionaryEntry dictentry;
        System.Collections.Hashtable item;
        System.Collections.IEnumerator iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(tables);
        while (iterator.MoveNext()) {
            dictentry = (System.Collections.DictionaryEntry)iterator.Current;
            object key = dictentry.Key;
            item = Items.getItem((string)Boo.Lang.Runtime.RuntimeServices.Coerce(key, typeof(string)));
            UnityScript.Lang.UnityRuntimeServices.Update(iterator, dictentry);
            object order = dictentry.Value;
            // A falsy order value is stored as "0", which puts that entry among the first after
            // sorting; other orders are kept as given and parsed only while comparing.
            if (!Boo.Lang.Runtime.RuntimeServices.ToBool(order)) {
                order = "0";
            }
            System.Collections.Hashtable entry = new Boo.Lang.Hash();
            entry.Add("order", order);
            entry.Add("item", item);
            results.push(entry);
            UnityScript.Lang.UnityRuntimeServices.Update(iterator, dictentry);
        }
        // Ascending by number, not by string: orders "2", "0" and "10" come out as 0, 2, 10.
        results.sort(((i, j) => UnityScript.Lang.UnityBuiltins.parseInt((i as System.Collections.Hashtable)["order"].ToString()) - UnityScript.Lang.UnityBuiltins.parseInt((j as System.Collections.Hashtable)["order"].ToString())));
        return results;
    }
    /// <summary>
    /// Same walk as getCasinoGames but for the BUILD_LIST group, and ascending, since here j's "o"
    /// is subtracted from i's.
    /// </summary>
    public static UnityScript.Lang.Array getMarketTabs() {
        UnityScript.Lang.Array results = new UnityScript.Lang.Array();
        System.Collections.Hashtable group = (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(Items.getGroup("BUILD_LIST"), typeof(System.Collections.Hashtable));
        System.Collections.Hashtable item_data;
        System.Collections.IEnumerator iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(group["items"]);
        while (iterator.MoveNext()) {
            object item = iterator.Current;
            item_data = (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(item, typeof(System.Collections.Hashtable));
            results.push(item_data);
            UnityScript.Lang.UnityRuntimeServices.Update(iterator, item_data);
        }
        results.sort(((i, j) => UnityScript.Lang.UnityBuiltins.parseInt(((i as System.Collections.Hashtable)["C"] as System.Collections.Hashtable)["o"] as string) - UnityScript.Lang.UnityBuiltins.parseInt(((j as System.Collections.Hashtable)["C"] as System.Collections.Hashtable)["o"] as string)));
        return results;
    }
    /// <summary>
    /// Works as getCasinoTables, reading the "gi" map of the set item instead of "tbl".
    /// </summary>
    public static UnityScript.Lang.Array getMarketItems(string set_id) {
        UnityScript.Lang.Array results = new UnityScript.Lang.Array();
        System.Collections.Hashtable item_data = Items.getItem(set_id);
        System.Collections.Hashtable items = (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce((item_data["C"] as System.Collections.Hashtable)["gi"], typeof(System.Collections.Hashtable));
        System.Collections.DictionaryEntry dictentry;
        System.Collections.Hashtable item;
        System.Collections.IEnumerator iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(items);
        while (iterator.MoveNext()) {
            dictentry = (System.Collections.DictionaryEntry)iterator.Current;
            object key = dictentry.Key;
            item = Items.getItem((string)Boo.Lang.Runtime.RuntimeServices.Coerce(key, typeof(string)));
            UnityScript.Lang.UnityRuntimeServices.Update(iterator, dictentry);
            object order = dictentry.Value;
            if (!Boo.Lang.Runtime.RuntimeServices.ToBool(order)) {
                order = "0";
            }
            System.Collections.Hashtable entry = new Boo.Lang.Hash();
            entry.Add("order", order);
            entry.Add("item", item);
            results.push(entry);
            UnityScript.Lang.UnityRuntimeServices.Update(iterator, dictentry);
        }
        results.sort(((i, j) => UnityScript.Lang.UnityBuiltins.parseInt((i as System.Collections.Hashtable)["order"].ToString()) - UnityScript.Lang.UnityBuiltins.parseInt((j as System.Collections.Hashtable)["order"].ToString())));
        return results;
    }
}
[System.Serializable]
public class RoomBase : EventDispatcher {
    /// <summary>
    /// Set by initData from the response's "id"; forms the first half of getSig.
    /// </summary>
    public string room_id;
    /// <summary>
    /// Counters read through stats(), where each value is unboxed as a 64-bit integer.
    /// </summary>
    public System.Collections.Hashtable _stats;
    public System.Collections.Hashtable _info;
    /// <summary>
    /// Holds "seats" (seat id to a seat hash with the user id under "u", or null once the seat is
    /// left) and "game" (players under "p", cards under "crds").
    /// </summary>
    public System.Collections.Hashtable _data;
    /// <summary>
    /// All three hashes start empty, so lookups before initData find nothing instead of indexing a
    /// null table.
    /// </summary>
    public RoomBase() {
        _stats = new System.Collections.Hashtable();
        _info = new System.Collections.Hashtable();
        _data = new System.Collections.Hashtable();
    }
    public virtual long stats(string property) {
        return this.stats(property, 0L);
    }
    /// <summary>
    /// Joins room_id and the info "rmtk" value with a colon; a missing rmtk gives the empty
    /// default, so room "r1" yields "r1:".
    /// </summary>
    public virtual string getSig() {
        return room_id + ":" + this.info("rmtk");
    }
    /// <summary>
    /// Returns def when the key is absent or holds null; otherwise the stored value is unboxed as a
    /// long.
    /// </summary>
    public virtual long stats(string property, long def) {
        return (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(_stats[property], null)) ? def : Boo.Lang.Runtime.RuntimeServices.UnboxInt64(_stats[property]);
    }
    public virtual object info(string property) {
        return this.info(property, string.Empty);
    }
    /// <summary>
    /// Returns the stored object as is, not a string, so callers get whatever type the response
    /// held; def only covers a missing or null entry.
    /// </summary>
    public virtual object info(string property, string def) {
        return (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(_info[property], null)) ? def : _info[property];
    }
    public virtual System.Collections.Hashtable getGameData() {
        // Null when "game" is missing or falsy, so callers must check before indexing, as
        // getPlayerStatus and isPlayer do.
        return (Boo.Lang.Runtime.RuntimeServices.ToBool(_data["game"])) ? (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(_data["game"], typeof(System.Collections.Hashtable)) : null;
    }
    public virtual string getPlayerStatus(string seat_id) {
        System.Collections.Hashtable game_data = this.getGameData();
        // A room without game data has no players, as one without a "p" map.
        System.Collections.Hashtable players = game_data == null ? null : (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(game_data["p"], typeof(System.Collections.Hashtable));
        // Gives the player's "s" field, with string.Empty passed to Util.getStr as its default, or
        // an empty string when there are no players or the seat has no player entry.
        return (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(players, null) && !Boo.Lang.Runtime.RuntimeServices.EqualityOperator(players[seat_id], null)) ? Util.getStr((System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(players[seat_id], typeof(System.Collections.Hashtable)), "s", string.Empty) : string.Empty;
    }
    public virtual bool isPlayer(string seat_id) {
        System.Collections.Hashtable game_data = this.getGameData();
        System.Collections.Hashtable players = game_data == null ? null : (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(game_data["p"], typeof(System.Collections.Hashtable));
        // As in getPlayerStatus, a room without game data or a "p" map has no players.
        return players != null && players.ContainsKey(seat_id);
    }
    /// <summary>
    /// Writes straight into game.p without checks, so game data with a "p" hash must already be
    /// present; the seat's whole player hash is replaced.
    /// </summary>
    public virtual void updatePlayerData(string seat_id, System.Collections.Hashtable data) {
        ((_data["game"] as System.Collections.Hashtable)["p"] as System.Collections.Hashtable)[seat_id] = data;
    }
    public virtual System.Collections.Hashtable getSeatInfo(string seat_id) {
        // Null when there is no truthy "seats" map or the seat is empty, which includes seats set
        // to null by onLeaveSeat.
        return (Boo.Lang.Runtime.RuntimeServices.ToBool(_data["seats"]) && Boo.Lang.Runtime.RuntimeServices.ToBool((_data["seats"] as System.Collections.Hashtable)[seat_id])) ? (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce((_data["seats"] as System.Collections.Hashtable)[seat_id], typeof(System.Collections.Hashtable)) : null;
    }
    public virtual string getSeatId() {
        // Looks up the seat of the current user, taken from Main.instance.user.
        return this.getSeatId(Main.instance.user.user_id);
    }
    /// <summary>
    /// Scans the seats for a hash whose "u" equals user_id and returns the first matching key, or
    /// null if none; seats nulled by onLeaveSeat fail the type check and are skipped. Hashtable
    /// order is not fixed, so if a user sits in two seats, which one is returned is not defined.
    /// </summary>
    public virtual string getSeatId(string user_id) {
        string seat_id = null;
        string item;
        System.Collections.IEnumerator iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator((_data["seats"] as System.Collections.Hashtable).Keys);
        while (iterator.MoveNext()) {
            item = (string)Boo.Lang.Runtime.RuntimeServices.Coerce(iterator.Current, typeof(string));
            if ((_data["seats"] as System.Collections.Hashtable)[item] is System.Collections.Hashtable && Boo.Lang.Runtime.RuntimeServices.EqualityOperator(((_data["seats"] as System.Collections.Hashtable)[item] as System.Collections.Hashtable)["u"], user_id)) {
                seat_id = item;
                UnityScript.Lang.UnityRuntimeServices.Update(iterator, item);
                break;
            }
        }
        return seat_id;
    }
    public virtual void initData(System.Collections.Hashtable response) {
        // Replaces all four fields wholesale; a response lacking one of the hashes leaves that
        // field null, and the methods that index _data["seats"] then need data with seats present.
        room_id = response["id"] as string;
        _stats = response["stats"] as System.Collections.Hashtable;
        _info = response["info"] as System.Collections.Hashtable;
        _data = response["data"] as System.Collections.Hashtable;
    }
    public virtual void updateData(System.Collections.Hashtable data) {
        // Replaces the whole data hash without merging; room_id, stats and info keep their values.
        _data = data;
    }
    public virtual void onUpdateSeatData(System.Collections.Hashtable data) {
        // The event carries the seat id under "sid" and the new seat hash under "sd"; the seat is
        // overwritten whether or not it was empty.
        string seat_id = (string)Boo.Lang.Runtime.RuntimeServices.Coerce(data["sid"], typeof(string));
        System.Collections.Hashtable seat_data = (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(data["sd"], typeof(System.Collections.Hashtable));
        (_data["seats"] as System.Collections.Hashtable)[seat_id] = seat_data;
    }
    public virtual void onLeaveSeat(System.Collections.Hashtable data) {
        string seat_id = (string)Boo.Lang.Runtime.RuntimeServices.Coerce(data["sid"], typeof(string));
        // The seat key is kept with a null value instead of being removed, which getSeatInfo,
        // getSeatId and getUsers all treat as an empty seat.
        if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(_data["seats"], null)) (_data["seats"] as System.Collections.Hashtable)[seat_id] = null;
        // Player and card entries are removed only when Util.getObject finds a non-null value at
        // the dotted path, such as "game.p.3" for seat "3".
        if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(Util.getObject(_data, "game.p." + seat_id, null), null)) ((_data["game"] as System.Collections.Hashtable)["p"] as System.Collections.Hashtable).Remove(seat_id);
        if (!Boo.Lang.Runtime.RuntimeServices.EqualityOperator(Util.getObject(_data, "game.crds." + seat_id, null), null)) ((_data["game"] as System.Collections.Hashtable)["crds"] as System.Collections.Hashtable).Remove(seat_id);
    }
    public virtual UnityScript.Lang.Array getUsers() {
        // Collects the "u" value of each occupied seat; nulled seats add nothing, so the count can
        // be lower than the number of seat keys.
        UnityScript.Lang.Array users = new UnityScript.Lang.Array();
        string item;
        System.Collections.IEnumerator iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator((_data["seats"] as System.Collections.Hashtable).Keys);
        while (iterator.MoveNext()) {
            item = (string)Boo.Lang.Runtime.RuntimeServices.Coerce(iterator.Current, typeof(string));
            System.Collections.Hashtable seat = (_data["seats"] as System.Collections.Hashtable)[item] as System.Collections.Hashtable;
            if (seat != null) users.Push(seat["u"]);
            UnityScript.Lang.UnityRuntimeServices.Update(iterator, item);
        }
        return users;
    }
    public virtual bool isPlaying() {
        // True when game.p has at least one entry; a new empty hash is passed as the default for a
        // missing "p", which counts as not playing.
        return Util.getHashtable((System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(_data["game"], typeof(System.Collections.Hashtable)), "p", new Boo.Lang.Hash()).Count > 0;
    }
}
[System.Serializable]
public class Rooms : EventDispatcher {
    /// <summary>
    /// Room id to RoomBase; entries are added or refreshed by onIOResponse and are never removed in
    /// this class.
    /// </summary>
    private System.Collections.Hashtable _rooms;
    public Rooms() {
        _rooms = new Boo.Lang.Hash();
    }
    public virtual void init() {
        // Rooms are stored only after this listener is registered on Main.instance.io, so init
        // must run before the responses that carry room data.
        Main.instance.io.addEventListener("ON_IO_RESPONSE", new CallableAction<System.Collections.Hashtable>((e) => onIOResponse(e)));
    }
    public virtual RoomBase getRoomInstance(string room_id) {
        // Reads the registry only and creates nothing, so it finds a room only after onIOResponse
        // has stored it.
        return (RoomBase)Boo.Lang.Runtime.RuntimeServices.Coerce(_rooms[room_id], typeof(RoomBase));
    }
    private void onIOResponse(System.Collections.Hashtable @event) {
        System.Collections.Hashtable response = (@event["params"] as System.Collections.Hashtable)["response"] as System.Collections.Hashtable;
        // Responses without a "_rooms" entry leave the registry untouched.
        if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(response["_rooms"], null)) return;
        System.Collections.Hashtable room_data;
        string room_id;
        RoomBase room;
        System.Collections.IEnumerator iterator = UnityScript.Lang.UnityRuntimeServices.GetEnumerator(response["_rooms"]);
        while (iterator.MoveNext()) {
            room_data = (System.Collections.Hashtable)Boo.Lang.Runtime.RuntimeServices.Coerce(iterator.Current, typeof(System.Collections.Hashtable));
            room_id = (string)Boo.Lang.Runtime.RuntimeServices.Coerce(room_data["id"], typeof(string));
            UnityScript.Lang.UnityRuntimeServices.Update(iterator, room_data);
            // A room seen for the first time is created and stored under its id; a known one keeps
            // its object and is re-initialized, so references already held to it see the new data.
            if (!Boo.Lang.Runtime.RuntimeServices.ToBool(_rooms[room_id])) {
                room = new RoomBase();
                room.initData(room_data);
                UnityScript.Lang.UnityRuntimeServices.Update(iterator, room_data);
                _rooms[room.room_id] = room;
            } else {
                (_rooms[room_id] as RoomBase).initData(room_data);
                UnityScript.Lang.UnityRuntimeServices.Update(iterator, room_data);
            }
        }
    }
    /// <summary>
    /// Calls the rooms/join API with "signed" set, then calls back with (room, response) on status
    /// "s" and with (null, response) on any other status.
    /// </summary>
    public virtual void join(System.Collections.Hashtable @params, Boo.Lang.ICallable callback) {
        System.Collections.Hashtable callback_params = new Boo.Lang.Hash();
        callback_params.Add("signed", true);
        IO.api("rooms/join", @params, ((response) => {
            if (Boo.Lang.Runtime.RuntimeServices.EqualityOperator(response["status"], "s")) {
                string room_id = (string)Boo.Lang.Runtime.RuntimeServices.Coerce(response["rmid"], typeof(string));
                // The room is found by the response's "rmid" in the registry, so it is returned
                // only if onIOResponse has already stored that room's data.
                RoomBase room = this.getRoomInstance(room_id);
                callback.Call(new object[] {room, response});
            } else {
                callback.Call(new object[] {null, response});
            }
        }), callback_params);
    }
}
