/*
 * Static helpers shared by the game's UI and logic code. Loosely typed config tables (Hashtable
 * trees) are read through getObject, which walks a dot-separated key; getStr, getInt, getLong,
 * getFloat and getHashtable all go through it, and getUrlParam reads the page URL's query string
 * into a cached table and then uses getStr too. deepUpdate_hash, deepCopy_hash and deepCopy_arr
 * call each other to merge or copy nested tables and arrays. Formatting helpers turn cash amounts,
 * durations and codes into display text, and the window, notification and coroutine helpers hand
 * work to the shared instances of WindowManager, UIController and Main. The only state kept
 * between calls is the URL parameter cache and the per-key counters used by lazyExec.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Boo.Lang;
using Boo.Lang.Runtime;
using MiniJSON;
using UnityEngine;
using UnityScript.Lang;

public static class Util
{
  /// <summary>
  /// Cache of decoded query parameters. It is null until getUrlParam first runs, and once set the
  /// URL is not read again.
  /// </summary>
  [NonSerialized]
  public static Hashtable url_params;

  /// <summary>
  /// Latest call number for each lazyExec key; an entry is written on each keyed call and never
  /// removed.
  /// </summary>
  [NonSerialized]
  private static Hashtable _lazy_exec_counter = new Hashtable();

  /// <summary>
  /// Parses the query string only on the first call and afterwards just reads the cached url_params
  /// table. The key is looked up through getStr, so it is split on '.' like any path, and a missing
  /// key gives def_val. Example: with a source URL ending in ?room=7, getUrlParam("room", "0")
  /// returns "7".
  /// </summary>
  public static string getUrlParam(string key, string def_val)
  {
    if (RuntimeServices.EqualityOperator(Util.url_params, null))
    {
      Util.url_params = new Hashtable();
      // Only the text between the first and second '?' is read; with no '?' the table stays empty
      // and every lookup returns its default.
      UnityScript.Lang.Array parts = UnityEngine.Application.srcValue.Split('?');
      if (parts.length > 1)
      {
        object query = parts[1];
        if (!(query is string))
          query = RuntimeServices.Coerce(query, typeof (string));
        string s = (string) query;
        // Each key and value is unescaped after the split, so an encoded '&' or '=' stays in its
        // value.
        UnityScript.Lang.Array pairs = s.Split('&');
        IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(pairs);
        while (enumerator.MoveNext())
        {
          object current = enumerator.Current;
          if (!(current is string))
            current = RuntimeServices.Coerce(current, typeof (string));
          string pair = (string) current;
          UnityScript.Lang.Array keyValue = pair.Split('=');
          UnityRuntimeServices.Update(enumerator, pair);
          // A pair with no '=' is a flag with an empty value. A repeated key keeps its last value.
          Util.url_params[WWW.UnEscapeURL((string) keyValue[0])] = keyValue.length > 1 ? WWW.UnEscapeURL((string) keyValue[1]) : string.Empty;
        }
      }
    }
    return Util.getStr(Util.url_params, key, def_val);
  }

  /// <summary>
  /// Maps 0-255 channel values to Unity's 0-1 range, e.g. (255, 128, 0, 255) gives (1, about 0.502,
  /// 0, 1). Values outside 0-255 are not clamped here.
  /// </summary>
  public static Color getColor(int r, int g, int b, int a)
  {
    return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
  }

  /// <summary>
  /// Adds up the value of the property named by options["key"] over every mastery level from 0
  /// through the item's mastery_level, inclusive. A level without that property counts as 0 through
  /// getInt's default. Example: mastery_level 2 with levels giving 5, 3 and nothing yields 8. The
  /// masteries array under COMMON must hold at least mastery_level + 1 entries.
  /// </summary>
  public static int countInheritedPopertySum(Hashtable itemConf, Hashtable options)
  {
    int sum = 0;
    int masteryLevel = RuntimeServices.UnboxInt32(itemConf["mastery_level"]);
    UnityScript.Lang.Array masteries = (itemConf["COMMON"] as Hashtable)["masteries"] as UnityScript.Lang.Array;
    int level = 0;
    while (level <= masteryLevel)
    {
      int previousSum = sum;
      object masteryObj = masteries[level];
      if (!(masteryObj is Hashtable))
        masteryObj = RuntimeServices.Coerce(masteryObj, typeof (Hashtable));
      Hashtable mastery = (Hashtable) masteryObj;
      object keyObj = options["key"];
      if (!(keyObj is string))
        keyObj = RuntimeServices.Coerce(keyObj, typeof (string));
      string key = (string) keyObj;
      int value = Util.getInt(mastery, key, 0);
      sum = previousSum + value;
      ++level;
    }
    return sum;
  }

  /// <summary>
  /// Trims, collapses runs of spaces to one, then drops every character that is not an ASCII
  /// letter, digit or space. Because removal runs last, "a - b" becomes "a  b" with two spaces.
  /// </summary>
  public static string stripName(string str)
  {
    str = str.Trim();
    str = Regex.Replace(str, "( )+", " ");
    str = Regex.Replace(str, "[^0-9a-zA-Z ]", string.Empty);
    return str;
  }

  /// <summary>
  /// Collects the keys of a Hashtable into a new Array in the table's enumeration order, which
  /// Hashtable does not define.
  /// </summary>
  public static UnityScript.Lang.Array getKeys(Hashtable obj)
  {
    UnityScript.Lang.Array keys = new UnityScript.Lang.Array();
    IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(obj);
    DictionaryEntry dictionaryEntry;
    for (; enumerator.MoveNext(); keys.push(dictionaryEntry.Key), UnityRuntimeServices.Update(enumerator, dictionaryEntry))
      dictionaryEntry = (DictionaryEntry)enumerator.Current;
    return keys;
  }

  /// <summary>
  /// Offsets the position by half the local scale on x and z, leaving y as it is. Example: at (0,
  /// 0, 0) with local scale (4, 1, 2) it returns (2, 0, 1).
  /// </summary>
  public static Vector3 getTransformCenterPoint(Transform trans)
  {
    return trans.position + new Vector3(trans.localScale.x, 0.0f, trans.localScale.z) / 2f;
  }

  /// <summary>
  /// Instantiates the prefab under parent and resets its local scale, position and rotation. The
  /// parent is set first so the reset values are relative to the parent, and the copy is activated
  /// even when the prefab itself is inactive.
  /// </summary>
  public static GameObject createInstance(GameObject prefab, GameObject parent)
  {
    GameObject instance = UnityEngine.Object.Instantiate<GameObject>(prefab);
    instance.transform.parent = parent.transform;
    instance.transform.localScale = new Vector3(1f, 1f, 1f);
    instance.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
    instance.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
    instance.SetActive(true);
    return instance;
  }

  /// <summary>
  /// Walks a dot-separated path through nested Hashtables. If the path ends on a table, that table
  /// is returned; if it ends on any other value, that value's ToString text is returned; if a
  /// segment is missing or null, def is returned. Example: with {a: {b: 5}}, "a.b" gives "5", "a"
  /// gives the inner table, and "a.c" or "a.b.c" gives def. Numbers therefore come back as text,
  /// which getInt and the other typed readers parse.
  /// </summary>
  public static object getObject(Hashtable obj, string key, object def)
  {
    UnityScript.Lang.Array segments = key.Split('.');
    Hashtable hashtable = obj;
    string scalar = null;
    IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(segments);
    while (enumerator.MoveNext())
    {
      object current = enumerator.Current;
      // Only a null entry ends the walk, so false, 0 or an empty string still count as found.
      if (!RuntimeServices.EqualityOperator(hashtable, null) && !RuntimeServices.EqualityOperator(hashtable[current], null))
      {
        // The runtime type must equal Hashtable exactly; a subclass such as Boo.Lang.Hash takes
        // the scalar branch and comes back as text.
        if (RuntimeServices.EqualityOperator(UnityRuntimeServices.GetTypeOf(hashtable[current]), typeof (Hashtable)))
        {
          hashtable = hashtable[current] as Hashtable;
          UnityRuntimeServices.Update(enumerator, current);
        }
        else
        {
          // Once a scalar is hit, it is kept as text; a further segment cannot be found under it.
          scalar = hashtable[current].ToString();
          hashtable = null;
          UnityRuntimeServices.Update(enumerator, current);
        }
      }
      else
      {
        // Clearing scalar here discards a value found at an earlier segment, so a path that goes
        // past a scalar falls back to def.
        hashtable = null;
        scalar = null;
        break;
      }
    }
    return scalar != null ? scalar : (RuntimeServices.EqualityOperator(hashtable, null) ? def : hashtable);
  }

  /// <summary>
  /// Reads a nested table through getObject; def is returned as it is when the path is missing.
  /// </summary>
  public static Hashtable getHashtable(Hashtable obj, string key, Hashtable def)
  {
    object value = Util.getObject(obj, key, def);
    if (!(value is Hashtable))
      value = RuntimeServices.Coerce(value, typeof (Hashtable));
    return (Hashtable) value;
  }

  /// <summary>
  /// Typed reader used by getInt, getLong, getFloat and getUrlParam. A found scalar is already text
  /// from getObject, and a missing path gives def.
  /// </summary>
  public static string getStr(Hashtable obj, string key, string def)
  {
    object value = Util.getObject(obj, key, def);
    if (!(value is string))
      value = RuntimeServices.Coerce(value, typeof (string));
    return (string) value;
  }

  public static int getInt(Hashtable obj, string key, int def)
  {
    // The default goes through the same string path as a stored value. A value that cannot be
    // parsed makes the parse throw.
    return UnityBuiltins.parseInt(Util.getStr(obj, key, def.ToString()).ToString());
  }

  /// <summary>
  /// Same path as getInt but parsed with long.Parse, which throws on empty or non-numeric text.
  /// </summary>
  public static long getLong(Hashtable obj, string key, long def)
  {
    return long.Parse(Util.getStr(obj, key, def.ToString()).ToString());
  }

  /// <summary>
  /// The default is an int passed as its text, so a missing value always gives a whole number.
  /// </summary>
  public static float getFloat(Hashtable obj, string key, int def)
  {
    return UnityBuiltins.parseFloat(Util.getStr(obj, key, def.ToString()).ToString());
  }

  /// <summary>
  /// Returns the text stored under key in the item's LEN table. Only the key "n" has a fallback,
  /// the item's name field; any other missing key, or a null obj, gives an empty string.
  /// </summary>
  public static string locale(Hashtable obj, string key)
  {
    if (obj != null)
    {
      Hashtable texts = obj["LEN"] as Hashtable;
      if (texts != null && !RuntimeServices.EqualityOperator(texts[key], null))
      {
        object text = texts[key];
        if (!(text is string))
          text = RuntimeServices.Coerce(text, typeof (string));
        return (string) text;
      }
      if (key == "n")
      {
        object name = obj["name"];
        if (!(name is string))
          name = RuntimeServices.Coerce(name, typeof (string));
        return (string) name;
      }
    }
    return string.Empty;
  }

  /// <summary>
  /// Shorthand for the "th" image key.
  /// </summary>
  public static string getThumb(Hashtable obj)
  {
    return Util.getThumb(obj, "th");
  }

  /// <summary>
  /// Builds a media path from the image name stored under img_key in the item's C table, e.g. value
  /// "a.png" gives media_path + "/a.png". A missing table or entry gives an empty string.
  /// </summary>
  public static string getThumb(Hashtable obj, string img_key)
  {
    if (obj != null)
    {
      Hashtable conf = obj["C"] as Hashtable;
      if (conf != null && !RuntimeServices.EqualityOperator(conf[img_key], null))
        return __Config.media_path + "/" + (conf[img_key] as string);
    }
    return string.Empty;
  }

  /// <summary>
  /// Same as getThumb but reads the image name from the IMG table.
  /// </summary>
  public static string getTableImage(Hashtable obj, string img_key)
  {
    if (obj != null)
    {
      Hashtable images = obj["IMG"] as Hashtable;
      if (images != null && !RuntimeServices.EqualityOperator(images[img_key], null))
        return __Config.media_path + "/" + (images[img_key] as string);
    }
    return string.Empty;
  }

  /// <summary>
  /// Shows a one-button message window with a fixed depth priority of 1000 through showMessage,
  /// which also marks it no_queue.
  /// </summary>
  public static void alert(string title, string msg)
  {
    Hashtable options = new Hash();
    options.Add("title", title);
    options.Add("msg", msg);
    options.Add("buttons", "Okay");
    options.Add("hide_close", false);
    options.Add("depth_priority", 1000);
    Util.showMessage(options);
  }

  /// <summary>
  /// Writes obj to the Unity log as JSON text produced by MiniJSON's Json.Serialize.
  /// </summary>
  public static void Log(object obj)
  {
    Debug.Log(Json.Serialize(obj));
  }

  /// <summary>
  /// Sends msg to the in-game DebugConsole only when __Config.DEBUG_MODE is set; otherwise it does
  /// nothing.
  /// </summary>
  public static void LogConsole(string msg)
  {
    if (!__Config.DEBUG_MODE)
      return;
    DebugConsole.instance.LogMessage(msg);
  }

  /// <summary>
  /// Copies every entry of from_hash into to_hash, overwriting keys that exist. Without recursive,
  /// values are assigned as they are, so nested tables and arrays stay shared with the source. With
  /// recursive, arrays are copied through deepCopy_arr and nested tables are merged into the
  /// matching target table by a recursive call, so target keys missing from the source survive.
  /// Example: merging {a: {x: 1}} into {a: {y: 2}} gives {a: {x: 1, y: 2}}.
  /// </summary>
  public static void deepUpdate_hash(Hashtable to_hash, Hashtable from_hash, bool recursive)
  {
    IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(from_hash);
    while (enumerator.MoveNext())
    {
      DictionaryEntry current = (DictionaryEntry) enumerator.Current;
      object value = current.Value;
      UnityRuntimeServices.Update(enumerator, current);
      object keyObj = current.Key;
      if (!(keyObj is string))
        keyObj = RuntimeServices.Coerce(keyObj, typeof (string));
      string key = (string) keyObj;
      UnityRuntimeServices.Update(enumerator, current);
      if (recursive)
      {
        // Types are told apart by name so that UnityScript arrays, CLR arrays (names ending in
        // "[]") and both Hashtable and Hash each take their own branch.
        string typeName = UnityRuntimeServices.GetTypeOf(value).ToString();
        if (typeName == "UnityScript.Lang.Array")
        {
          object arrayValue = value;
          if (!(value is UnityScript.Lang.Array))
            arrayValue = RuntimeServices.Coerce(arrayValue, typeof (UnityScript.Lang.Array));
          to_hash[key] = Util.deepCopy_arr((UnityScript.Lang.Array) arrayValue);
        }
        else if (typeName.Substring(typeName.Length - 2, 2) == "[]")
        {
          to_hash[key] = Util.deepCopy_arr(new UnityScript.Lang.Array(new object[1]
          {
            value
          }));
        }
        else if (typeName == "System.Collections.Hashtable" || typeName == "Boo.Lang.Hash")
        {
          // A missing target table is created as a Hash so the recursive merge has somewhere to
          // write.
          if (RuntimeServices.EqualityOperator(to_hash[key], null))
            to_hash[key] = new Hash();
          object targetObj = to_hash[key];
          if (!(targetObj is Hashtable))
            targetObj = RuntimeServices.Coerce(targetObj, typeof (Hashtable));
          Hashtable targetHash = (Hashtable) targetObj;
          object sourceObj = value;
          if (!(value is Hashtable))
            sourceObj = RuntimeServices.Coerce(sourceObj, typeof (Hashtable));
          Hashtable sourceHash = (Hashtable) sourceObj;
          Util.deepUpdate_hash(targetHash, sourceHash, recursive);
        }
        else if (typeName == "System.Boolean" || typeName == "System.String" || typeName == "System.Int16" || typeName == "System.Int32" || typeName == "System.Int64" || typeName == "System.Single" || typeName == "System.Double" || typeName == "System.Decimal")
          to_hash[key] = value;
        else if (typeName == "Null")
          to_hash[key] = null;
        else
          to_hash[key] = value;
      }
      else
        to_hash[key] = value;
    }
  }

  /// <summary>
  /// Returns a new Hashtable filled by deepUpdate_hash, so with recursive true nested tables become
  /// fresh Hash objects and arrays fresh Arrays; with false only the top-level table is new.
  /// </summary>
  public static Hashtable deepCopy_hash(object hash, bool recursive)
  {
    Hashtable to_hash = new Hashtable();
    object source = hash;
    if (!(hash is Hashtable))
      source = RuntimeServices.Coerce(source, typeof (Hashtable));
    Hashtable from_hash = (Hashtable) source;
    Util.deepUpdate_hash(to_hash, from_hash, recursive);
    return to_hash;
  }

  /// <summary>
  /// Copies an Array element by element, recursing into nested Arrays and copying nested tables
  /// with deepCopy_hash in recursive mode. Booleans, strings and numbers are pushed as they are.
  /// </summary>
  public static UnityScript.Lang.Array deepCopy_arr(UnityScript.Lang.Array arr)
  {
    UnityScript.Lang.Array copy = new UnityScript.Lang.Array();
    for (int index = 0; index < arr.length; ++index)
    {
      string typeName = UnityRuntimeServices.GetTypeOf(arr[index]).ToString();
      if (typeName == "UnityScript.Lang.Array")
      {
        object item = arr[index];
        if (!(item is UnityScript.Lang.Array))
          item = RuntimeServices.Coerce(item, typeof (UnityScript.Lang.Array));
        UnityScript.Lang.Array itemArray = (UnityScript.Lang.Array) item;
        copy.push(Util.deepCopy_arr(itemArray));
      }
      else if (typeName.Substring(typeName.Length - 2, 2) == "[]")
        copy.push(Util.deepCopy_arr(new UnityScript.Lang.Array(new object[1]
        {
          arr[index]
        })));
      else if (typeName == "System.Collections.Hashtable" || typeName == "Boo.Lang.Hash")
        copy.push(Util.deepCopy_hash(arr[index], true));
      else if (typeName == "System.Boolean" || typeName == "System.String" || (typeName == "System.Int16" || typeName == "System.Int32") || (typeName == "System.Int64" || typeName == "System.Single" || (typeName == "System.Double" || typeName == "System.Decimal")))
        copy.push(arr[index]);
      else if (typeName == "Null")
        copy.push(null);
      // Any other type is kept as it is, as deepUpdate_hash does.
      else
        copy.push(arr[index]);
    }
    return copy;
  }

  /// <summary>
  /// Turns an avatar hash into an image address by prefix: "item:" uses the item's thumbnail from
  /// getThumb, "fb:" builds a Facebook Graph picture address for the id after the prefix, sized 128
  /// by 128, and anything else is appended to the Gravatar avatar address. Prefixes match only at
  /// the start of the text.
  /// </summary>
  public static string getAvatar(string avatar_hash)
  {
    if (avatar_hash.IndexOf("item:") == 0)
    {
      Hashtable itemConf = Items.getItem(avatar_hash);
      return Util.getThumb(itemConf);
    }
    if (avatar_hash.IndexOf("fb:") == 0)
    {
      string facebookUrl = "http://graph.facebook.com/";
      return facebookUrl + avatar_hash.Replace("fb:", string.Empty) + "/picture?width=128&height=128";
    }
    string gravatarUrl = "http://secure.gravatar.com/avatar/";
    return gravatarUrl + avatar_hash;
  }

  /// <summary>
  /// Picks the largest chip denomination that fits into cash at least once. Names of all
  /// CASINO_CHIPS items, which must be numeric text, are sorted largest first by ChipValueComparer
  /// and scanned in that order. Example: chips 100, 500 and 1000 with cash 750 give "500". When
  /// none fits, the last one in sorted order, the smallest, is returned (cash 50 gives "100"), and
  /// with no chips the result is "0".
  /// </summary>
  public static string getChipDenomination(long cash)
  {
    UnityScript.Lang.Array denominations = new UnityScript.Lang.Array();
    string lastDenomination = "0";
    object groupObj = Items.getGroup("CASINO_CHIPS");
    if (!(groupObj is Hashtable))
      groupObj = RuntimeServices.Coerce(groupObj, typeof (Hashtable));
    Hashtable chipGroup = (Hashtable) groupObj;
    object itemsObj = chipGroup["items"];
    if (!(itemsObj is UnityScript.Lang.Array))
      itemsObj = RuntimeServices.Coerce(itemsObj, typeof (UnityScript.Lang.Array));
    UnityScript.Lang.Array chipItems = (UnityScript.Lang.Array) itemsObj;
    IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(chipItems);
    while (enumerator.MoveNext())
    {
      object current = enumerator.Current;
      if (!(current is Hashtable))
        current = RuntimeServices.Coerce(current, typeof (Hashtable));
      Hashtable chip = (Hashtable) current;
      denominations.push(chip["name"]);
      UnityRuntimeServices.Update(enumerator, chip);
    }
    denominations.Sort(new Util.ChipValueComparer());
    IEnumerator denominationEnumerator = UnityRuntimeServices.GetEnumerator(denominations);
    while (denominationEnumerator.MoveNext())
    {
      object current = denominationEnumerator.Current;
      if (!(current is string))
        current = RuntimeServices.Coerce(current, typeof (string));
      string denomination = (string) current;
      // A denomination of 0 or less is skipped, which also keeps the division from dividing by
      // zero.
      if (long.Parse(denomination) > 0L && cash / long.Parse(denomination) >= 1L)
        return denomination;
      lastDenomination = denomination;
      UnityRuntimeServices.Update(denominationEnumerator, denomination);
    }
    return lastDenomination;
  }

  /// <summary>
  /// The names of the cards (CARDS item ids), such as "QH", in the same order.
  /// </summary>
  public static UnityScript.Lang.Array getCardNames(UnityScript.Lang.Array cards)
  {
    UnityScript.Lang.Array names = new UnityScript.Lang.Array();
    foreach (object card in cards)
      names.push(Items.getItem(card.ToString())["card_name"]);
    return names;
  }

  /// <summary>
  /// Whole seconds since the Unix epoch in UTC; the cast drops the fraction.
  /// </summary>
  public static long getCurrentTimeStamp()
  {
    return (long) (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
  }

  /// <summary>
  /// Same count with the fractional seconds kept.
  /// </summary>
  public static double getCurrentTimeStampDouble()
  {
    return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
  }

  /// <summary>
  /// Opens the shared message window. no_queue is set to true only when the caller did not give it,
  /// and this writes into the caller's options table.
  /// </summary>
  public static ClosableWindowCtrl showMessage(Hashtable options)
  {
    if (!options.ContainsKey("no_queue"))
      options["no_queue"] = true;
    return WindowManager.instance.showWindow(UIController.instance.MessageWindow, options);
  }

  /// <summary>
  /// Opens the character message window with options as given; unlike showMessage, no no_queue
  /// default is added.
  /// </summary>
  public static ClosableWindowCtrl showCharacterMessage(Hashtable options)
  {
    return WindowManager.instance.showWindow(UIController.instance.CharacterMessageWindow, options);
  }

  public static string getPropertyName(string property)
  {
    return Util.getPropertyName(property, false);
  }

  /// <summary>
  /// Looks up the DB_USER item for property and returns its localized name: "nm" when multi is
  /// true, otherwise "n". Only "n" falls back to the item's name field in locale, so a missing "nm"
  /// text gives an empty string.
  /// </summary>
  public static string getPropertyName(string property, bool multi)
  {
    object item = Items.getGroupItem("DB_USER", property);
    if (!(item is Hashtable))
      item = RuntimeServices.Coerce(item, typeof (Hashtable));
    Hashtable property_item = (Hashtable) item;
    if (multi)
      return Util.locale(property_item, "nm");
    else
      return Util.locale(property_item, "n");
  }

  /// <summary>
  /// Destroys children from the last index down, because DestroyImmediate removes each child at
  /// once and would shift the indices of those after it.
  /// </summary>
  public static void destroyAllChildren(GameObject gameObject)
  {
    for (int index = gameObject.transform.childCount - 1; index >= 0; --index)
      NGUITools.DestroyImmediate(gameObject.transform.GetChild(index).gameObject);
  }

  /// <summary>
  /// Describes how long ago timestamp was, measured against Main.instance.user.now() rather than
  /// the device clock. Example: 125 seconds gives "2m 5s ago".
  /// </summary>
  public static string timeAgo(long timestamp)
  {
    long seconds = Main.instance.user.now() - timestamp;
    string duration = Util.formatTimeDuration(seconds);
    // formatTimeDuration returns an empty string for zero or negative durations, which shows here
    // as "Just now".
    return duration == string.Empty ? "Just now" : duration + " ago";
  }

  /// <summary>
  /// Splits seconds into days, hours, minutes and seconds and joins only the nonzero parts with
  /// spaces. Example: 90061 gives "1d 1h 1m 1s", 3600 gives "1h" and 0 gives an empty string. For a
  /// negative input each part ends at zero or below, so nothing is added.
  /// </summary>
  public static string formatTimeDuration(long seconds)
  {
    UnityScript.Lang.Array array = new UnityScript.Lang.Array();
    long days = (long) Mathf.Floor((float) (seconds / 86400L));
    long afterDays = seconds - days * 86400L;
    long hours = (long) Mathf.Floor((float) (afterDays / 3600L));
    long afterHours = afterDays - hours * 3600L;
    long minutes = (long) Mathf.Floor((float) (afterHours / 60L));
    long remainingSeconds = afterHours - minutes * 60L;
    if (days > 0L)
      array.Add(days + "d");
    if (hours > 0L)
      array.Add(hours + "h");
    if (minutes > 0L)
      array.Add(minutes + "m");
    if (remainingSeconds > 0L)
      array.Add(remainingSeconds + "s");
    return array.Join(" ");
  }

  /// <summary>
  /// Trims and collapses runs of spaces, then removes every character outside printable ASCII,
  /// keeping newlines. Tabs and non-ASCII letters are dropped, and runs of newlines are not
  /// collapsed.
  /// </summary>
  public static string stripText(string str)
  {
    str = str.Trim();
    str = Regex.Replace(str, "( )+", " ");
    str = Regex.Replace(str, "[^!\"#$%&\\'()*+,-./0-9:;<=>?@A-Z\\[\\]^_`a-z{|}~ \n]", string.Empty);
    return str;
  }

  /// <summary>
  /// Formats a positive amount with comma thousand separators, padding every group but the leading
  /// one to three digits. Example: 1234567 gives groups "567", "234", "1", reversed and joined as
  /// "1,234,567"; 1005 gives "1,005". Zero or a negative amount skips the loop and is printed
  /// plainly, so -1500 gives "-1500".
  /// </summary>
  public static string formatCash(long cash)
  {
    UnityScript.Lang.Array groups = new UnityScript.Lang.Array();
    while (cash > 0L)
    {
      long group = cash % 1000L;
      if (cash < 1000L)
        groups.push(group.ToString());
      else
        groups.push(group.ToString("D3"));
      cash /= 1000L;
    }
    string text;
    if (groups.length > 0)
    {
      groups.Reverse();
      text = groups.join(",");
    }
    else
      text = cash.ToString();
    return text;
  }

  /// <summary>
  /// Shortens an amount with K, M or B, keeping one decimal digit of the unit; amounts under 1000,
  /// negatives included, are returned as plain digits.
  /// </summary>
  public static string formatCashPostFix(long cash)
  {
    string suffix = string.Empty;
    long remainder;
    if (cash >= 1000000000L)
    {
      remainder = cash % 1000000000L / 1000000L;
      cash /= 1000000000L;
      suffix = "B";
    }
    else if (cash >= 1000000L)
    {
      remainder = cash % 1000000L / 1000L;
      cash /= 1000000L;
      suffix = "M";
    }
    else if (cash >= 1000L)
    {
      remainder = cash % 1000L;
      cash /= 1000L;
      suffix = "K";
    }
    else
      return cash.ToString();
    // The remainder is counted in thousandths of the unit, and only the first digit of its
    // three-digit padded form is shown. For example, 1,250,000 gives "1.2M", 1,005,000 gives
    // "1.0M", and 2,000,000 and 2,000,500 give "2M".
    return (int) remainder != 0 ? cash + "." + remainder.ToString("D3")[0] + suffix : cash + suffix;
  }

  /// <summary>
  /// Reads the value stored under C.v of the named GAME_CONFIGS item. When the item resolves to
  /// null, null is returned; otherwise the item must have a C table.
  /// </summary>
  public static object getGameConf(string name)
  {
    object item = Items.getGroupItem("GAME_CONFIGS", name);
    if (!(item is Hashtable))
      item = RuntimeServices.Coerce(item, typeof (Hashtable));
    Hashtable conf = (Hashtable) item;
    if (conf == null)
      return null;
    else
      return (conf["C"] as Hashtable)["v"];
  }

  /// <summary>
  /// Returns the named IMAGE_ASSETS item as a table, or null when it resolves to null.
  /// </summary>
  public static Hashtable getImageConf(string name)
  {
    object item = Items.getGroupItem("IMAGE_ASSETS", name);
    if (!(item is Hashtable))
      item = RuntimeServices.Coerce(item, typeof (Hashtable));
    Hashtable conf = (Hashtable) item;
    if (conf == null)
      return null;
    else
      return conf;
  }

  /// <summary>
  /// Vibrates only when the local setting "vbr" is "1", which is also its default, so vibration
  /// stays on until the setting is stored as something else.
  /// </summary>
  public static void vibrateDevice()
  {
    if (!(LocalStore.getLocalSetting("vbr", "1") == "1"))
      return;
    Handheld.Vibrate();
  }

  /// <summary>
  /// Formats the time left until valid_till as zero-padded HH:MM:SS against
  /// Main.instance.user.now(). Hours are not capped at 24, so 90061 seconds left gives "25:01:01".
  /// When the time has passed it returns null, not an empty string.
  /// </summary>
  public static string formatRemainingTime(long valid_till)
  {
    long now = Main.instance.user.now();
    long remaining = valid_till - now;
    UnityScript.Lang.Array parts = new UnityScript.Lang.Array();
    string text;
    if (remaining > 0L)
    {
      parts.Push(((long) Mathf.Floor((float) (remaining / 3600L))).ToString("D2"));
      long afterHours = remaining % 3600L;
      parts.Push(((long) Mathf.Floor((float) (afterHours / 60L))).ToString("D2"));
      parts.Push(((long) Mathf.Floor((float) (afterHours % 60L))).ToString("D2"));
      text = parts.join(":");
    }
    else
      text = null;
    return text;
  }

  /// <summary>
  /// Runs callback after time seconds as a coroutine on target, or on Main.instance when target is
  /// null. Calls sharing a key debounce each other, so only the most recent one still fires.
  /// Destroying target, or stopping its coroutines, drops the pending call.
  /// </summary>
  public static void lazyExec(string key, float time, ICallable callback, MonoBehaviour target)
  {
    if (target == null)
      target = Main.instance;
    target.StartCoroutine(Util._lazyExec(key, time, callback));
  }

  /// <summary>
  /// StartCoroutine runs this body up to its first yield at once, so the call number is taken when
  /// lazyExec is called. Example: two calls with key "x" and time 1, half a second apart, get
  /// numbers 1 and 2; when the first wakes the counter holds 2, so only the second calls back. A
  /// null key skips the counter and always fires.
  /// </summary>
  public static IEnumerator _lazyExec(string key, float time, ICallable callback)
  {
    long exec_index = 0L;
    if (key != null)
    {
      object counter = Util._lazy_exec_counter[key];
      // A missing entry reads as null and is treated as 0.
      if (!RuntimeServices.ToBool(counter))
        counter = 0;
      exec_index = RuntimeServices.UnboxInt64(counter) + 1L;
      Util._lazy_exec_counter[key] = exec_index;
    }
    yield return new WaitForSeconds(time);
    if (key == null || RuntimeServices.EqualityOperator(Util._lazy_exec_counter[key], exec_index))
    {
      if (!RuntimeServices.EqualityOperator(callback, null))
        callback.Call(new object[0]);
    }
  }

  /// <summary>
  /// Cuts text longer than length to its first length - 1 characters plus "...", so the result has
  /// length + 2 characters; "abcdefgh" with 5 gives "abcd...". A length below 1 makes Substring
  /// throw for non-empty text.
  /// </summary>
  public static string ellipsis(string text, int length)
  {
    if (text.Length > length)
      text = text.Substring(0, length - 1) + "...";
    return text;
  }

  /// <summary>
  /// Copies a Hashtable into a string-to-string Dictionary, converting each value to text, and
  /// builds a JSONObject from it.
  /// </summary>
  public static JSONObject HashtabletoJSONObject(Hashtable data)
  {
    Dictionary<string, string> dictionary = new Dictionary<string, string>();
    IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(data.Keys);
    while (enumerator.MoveNext())
    {
      object current = enumerator.Current;
      if (!(current is string))
        current = RuntimeServices.Coerce(current, typeof (string));
      string key = (string) current;
      object valueObj = data[key];
      if (!(valueObj is string))
        valueObj = RuntimeServices.Coerce(valueObj, typeof (string));
      string value = (string) valueObj;
      dictionary.Add(key, value);
      UnityRuntimeServices.Update(enumerator, key);
    }
    return new JSONObject(dictionary);
  }

  /// <summary>
  /// The overloads default icon to null and delay to 0.
  /// </summary>
  public static void showNotification(string message)
  {
    Util.showNotification(message, null, 0);
  }

  public static void showNotification(string message, int delay)
  {
    Util.showNotification(message, null, delay);
  }

  public static void showNotification(string message, string icon)
  {
    Util.showNotification(message, icon, 0);
  }

  /// <summary>
  /// Each call instantiates a new notification panel under the window overlay through
  /// createInstance and passes the message, icon and delay to its NotificationPanelCtrl.
  /// </summary>
  public static void showNotification(string message, string icon, int delay)
  {
    GameObject panel = Util.createInstance(UIController.instance.NotificationPanel, UIController.instance.WindowOverlay);
    (panel.GetComponent(typeof (NotificationPanelCtrl)) as NotificationPanelCtrl).setMessage(message, icon, delay);
  }

  /// <summary>
  /// Parses from start onward, so a prefix such as "pos:" in "pos:1,2,3" is skipped with start 4.
  /// </summary>
  public static Vector3 parseVector3(string sourceString, int start)
  {
    string substring = sourceString.Substring(start);
    return Util.parseVector3(substring);
  }

  /// <summary>
  /// Reads the first three comma-separated fields as x, y and z; fields after the third are
  /// ignored. Example: "1,2.5,-3" gives (1, 2.5, -3).
  /// </summary>
  public static Vector3 parseVector3(string sourceString)
  {
    Vector3 vector3;
    vector3.x = 0.0f;
    vector3.y = 0.0f;
    vector3.z = 0.0f;
    UnityScript.Lang.Array parts = sourceString.Split(',');
    vector3.x = UnityBuiltins.parseFloat(parts[0] as string);
    vector3.y = UnityBuiltins.parseFloat(parts[1] as string);
    vector3.z = UnityBuiltins.parseFloat(parts[2] as string);
    return vector3;
  }

  /// <summary>
  /// Gets cardinal region.
  /// </summary>
  /// <returns>
  /// 0 for the regions around 0 and 180 degrees, 1 for the regions between them.
  /// </returns>
  /// <param name='angle'>
  /// Angle.
  /// </param>
  /// <param name='height'>
  /// Height.
  /// </param>
  /// <param name='width'>
  /// Width.
  /// </param>
  public static int getRegion(float angle, float height, float width)
  {
    // Normalized into [0, 360) so negative or large angles map onto the same regions.
    angle = Util.getModulus(angle, 360f);
    // The angle of the width-by-height rectangle's diagonal in degrees, the factor converting from
    // radians. Example: height 1 and width 1 give 45, so 0 is returned for [315, 360), [0, 45) and
    // [135, 225), and 1 for the rest.
    float cornerAngle = Mathf.Atan2(height, width) * 57.29578f;
    if (angle >= 360f - cornerAngle && angle < 360f || angle >= 0f && angle < cornerAngle)
      return 0;
    if (angle >= cornerAngle && angle < 180f - cornerAngle)
      return 1;
    if (angle >= 180f - cornerAngle && angle < 180f + cornerAngle)
      return 0;
    if (angle >= 180f + cornerAngle && angle < 360f - cornerAngle)
      return 1;
    return 0;
  }

  /// <summary>
  /// Gets the cardinal quadrant of an angle.
  /// </summary>
  /// <returns>
  /// The quadrant, from 1 to 4.
  /// </returns>
  /// <param name='angle'>
  /// The angle.
  /// </param>
  public static int getQuadrant(float angle)
  {
    // Each quadrant includes its upper bound: 90 gives 1, 180 gives 2, and 0 or 360 gives 4.
    // Negative angles are wrapped first, so -90 gives 3.
    angle = Util.getModulus(angle, 360f);
    if (angle > 0f && angle <= 90f)
      return 1;
    if (angle > 90f && angle <= 180f)
      return 2;
    if (angle > 180f && angle <= 270f)
      return 3;
    return 4;
  }

  /// <summary>
  /// Floored modulus whose result takes the sign of b, unlike C#'s %: getModulus(-30, 360) is 330
  /// where -30 % 360 is -30.
  /// </summary>
  public static float getModulus(float a, float b)
  {
    return a - b * Mathf.Floor(a / b);
  }

  public static string formatPromoCode(string code)
  {
    UnityScript.Lang.Array groups = new UnityScript.Lang.Array();
    long rest = long.Parse(code);
    while (rest > 0L)
    {
      // Groups below the first are zero padded, so 1002003 becomes "1 002 003". A code of zero or
      // less gives an empty string, and text that is not numeric makes long.Parse throw.
      int group = (int) (rest % 1000L);
      groups.Push((rest >= 1000L ? group.ToString("D3") : group.ToString()));
      rest /= 1000L;
    }
    groups.Reverse();
    return groups.join(" ");
  }

  public static string filterFoulLang(string msg)
  {
    // The word list is the FOUL_LANGS game config, split on commas with no trimming, so a space
    // after a comma becomes part of the next word.
    object conf = Util.getGameConf("FOUL_LANGS");
    if (!(conf is string))
      conf = RuntimeServices.Coerce(conf, typeof (string));
    UnityScript.Lang.Array words = ((string) conf).Split(',');
    IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(words);
    while (enumerator.MoveNext())
    {
      object current = enumerator.Current;
      if (!(current is string))
        current = RuntimeServices.Coerce(current, typeof (string));
      string word = (string) current;
      // The match is case sensitive. Each match keeps the first and last letters and stars the
      // middle, so "word" becomes "w**d"; a two-letter word is kept as it is, a one-letter word
      // is doubled, and an empty entry throws at word[0].
      int index = msg.IndexOf(word);
      UnityRuntimeServices.Update(enumerator, word);
      while (index != -1)
      {
        int length = word.Length;
        UnityRuntimeServices.Update(enumerator, word);
        string masked = word[0].ToString();
        UnityRuntimeServices.Update(enumerator, word);
        for (int i = 0; i < length - 2; ++i)
          masked = masked + "*";
        masked = masked + word[length - 1];
        UnityRuntimeServices.Update(enumerator, word);
        msg = msg.Substring(0, index) + masked + msg.Substring(index + length);
        // The search goes on after the masked form, which may still contain the word.
        index = msg.IndexOf(word, index + masked.Length);
        UnityRuntimeServices.Update(enumerator, word);
      }
    }
    return msg;
  }

  /// <summary>
  /// Sends the given appstats stat to the server.
  /// </summary>
  public static void updateAppstats(string stat)
  {
    // The response goes to onAppstatsUpdated, which does nothing with it.
    Hashtable parameters = new Hash();
    parameters.Add("stat", stat);
    IO.api("stats/update_appstats", parameters, Util.onAppstatsUpdated, new Hash());
  }

  private static void onAppstatsUpdated(Hashtable response)
  {
  }

  /// <summary>
  /// Flurry event logging.
  /// </summary>
  public static void flurryLogEvent(string event_name)
  {
    FlurryAgent.Instance.logEvent(event_name);
  }

  /// <summary>
  /// Converts events into the string dictionary that logEvent takes, converting each value to text
  /// the same way HashtabletoJSONObject does, then logs it under event_name.
  /// </summary>
  public static void flurryLogEvent(string event_name, Hashtable events)
  {
    Dictionary<string, string> dictionary = new Dictionary<string, string>();
    IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(events.Keys);
    while (enumerator.MoveNext())
    {
      object current = enumerator.Current;
      if (!(current is string))
        current = RuntimeServices.Coerce(current, typeof (string));
      string key = (string) current;
      object valueObj = events[key];
      if (!(valueObj is string))
        valueObj = RuntimeServices.Coerce(valueObj, typeof (string));
      string value = (string) valueObj;
      dictionary.Add(key, value);
      UnityRuntimeServices.Update(enumerator, key);
    }
    FlurryAgent.Instance.logEvent(event_name, dictionary);
  }

  /// <summary>
  /// Converts Unix seconds to local time: the epoch's offset from DateTime.MinValue in seconds is
  /// added, the sum is turned into ticks at 10,000,000 per second, and ToLocalTime treats the
  /// resulting unspecified-kind DateTime as UTC. Example: 0 gives the Unix epoch shown in local
  /// time.
  /// </summary>
  public static DateTime getDate(long timestamp)
  {
    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    double epochSeconds = (epoch - DateTime.MinValue).TotalSeconds;
    return new DateTime((long) ((timestamp + epochSeconds) * 10000000.0)).ToLocalTime();
  }

  /// <summary>
  /// Orders numeric-text chip names largest first: Compare returns -1 when A is greater, so sorting
  /// puts "1000" before "500". Names that are not numeric make long.Parse throw.
  /// </summary>
  private class ChipValueComparer : IComparer
  {
    public int Compare(object itemA, object itemB)
    {
      long valueA = long.Parse(itemA as string);
      long valueB = long.Parse(itemB as string);
      return valueA <= valueB ? (valueA >= valueB ? 0 : 1) : -1;
    }
  }
}
