/*
 * Loads the item master data, either from a packaged text asset or through an IO.api request, then
 * links it into lookup tables and derived fields before reporting completion through the callback.
 * _buildReferences walks each top-level group and its sub_groups. It pushes group-level section
 * values down to items as inherited defaults and indexes groups and items by id and name in static
 * tables that every getter reads. After indexing, it walks mastery chains linked by the "nim"
 * config so later masteries inherit earlier values, and it adds derived fields to LEVELS and
 * CARD_SETS. The getters return null until init's callback has fired.
 */
using UnityEngine;
using System.Collections;
using Boo.Lang;

public static class Items
{
	
	[System.NonSerialized]
	private static Hashtable _data;
	
	[System.NonSerialized]
	private static Hashtable _group_name_index = new Hashtable();
	
	[System.NonSerialized]
	private static Hashtable _group_index = new Hashtable();

	[System.NonSerialized]
	private static Hashtable _items_index = new Hashtable();

	[System.NonSerialized]
	private static Hashtable _items_name_index = new Hashtable();
	
	public static void init(Boo.Lang.ICallable callback)
	{
		Hashtable options = new Hashtable();
		options["signed"] = false;
		
		// A cached file is still fetched through IO.api using cache_url, and its response is the
		// data itself rather than being wrapped under "data".
		if (Main.instance.updateManager.isMasterFileCached("items_json"))
		{
			options["cache_url"] = Main.instance.updateManager.getMasterFileCachedPath("items_json");
		}
		else if (Main.instance.updateManager.isMasterFilePackaged("items_json"))
		{
			// The packaged copy is parsed synchronously, so the callback fires before init returns
			// and no request is made.
			TextAsset data = Main.instance.updateManager.getMasterFilePackagedData("items_json", typeof(TextAsset)) as TextAsset;
			_data = JSONUtils.ParseJSON(data.text);
			_buildReferences();
			callback.Call(new object[0]);
			return;
		}
		
		IO.api("items/get", new Hash(), delegate(Hashtable response) {
			if (options["cache_url"] != null)
				_data = response;
			else
				_data = response["data"] as Hashtable;
			
			_buildReferences();
			
			callback.Call(new object[0]);
		}, options);
		
	}
	
	public static Hashtable getItem(string item_id)
	{
		if (item_id == null) Debug.Log(item_id);
		// Accepts ids with or without the prefix: "item:42" and "42" both look up "42".
		item_id = item_id.Replace("item:", string.Empty);
		return _items_index[item_id] as Hashtable;
	}
	
	public static Hashtable getItemByName(string name)
	{
		return _items_name_index[name] as Hashtable;
	}
	
	public static object getGroupById(string group_id)
	{
		group_id = group_id.Replace("group:", string.Empty);
		return _group_index[group_id];
	}
	
	public static object getGroup(string group_name)
	{
		return _group_name_index[group_name];
	}
	
	
	/// <summary>
	/// Uses the group's own items_name_index, so only items listed directly in that group match,
	/// not those in its sub_groups.
	/// </summary>
	public static object getGroupItem(object group_name, object item_name)
	{
		Hashtable group = _group_name_index[group_name] as Hashtable;
        Hashtable names_index = group["items_name_index"] as Hashtable;
		return names_index[item_name];
	}
	
	
	
	private static void _buildReferences()
	{
		// Each top-level group starts with an empty inherit table and its own slice of structure,
		// chosen by group name.
		foreach(Hashtable grp in (IEnumerable)_data["groups"])
		{
			Hashtable structure = (((_data["structure"] as Hashtable))[grp["group_name"]] as Hashtable);
			_populateItemIndex(grp, structure, new Hashtable());
		}
		// These steps resolve groups and items through the indexes, so they must run after every
		// group has been indexed.
		_populateGameItemMasteries();
		_populate_level_xp_map();
		_populate_card_set();
		Main.instance.userStore._populateNpcs();
	}
	
	
	public static void _populate_level_xp_map()
	{
		UnityScript.Lang.Array level_group = new UnityScript.Lang.Array(new object[] { "LEVELS" });
		for (int j = 0; j < level_group.length ; j++)
		{
			Hashtable group = getGroup((string)level_group[j]) as Hashtable;
			Hashtable level_xp_map = new Hash();
			foreach (Hashtable structure in (IEnumerable)group["items"])
			{
				// Levels without C.xp map to the string "999999"; all values stay strings.
				level_xp_map[structure["name"]] = Util.getStr(structure, "C.xp", "999999");
			}
			group["level_xp_map"] = level_xp_map;
		}
	}
	
	private static void _populate_card_set()
	{
		Hashtable group = getGroup("CARD_SETS") as Hashtable;
		UnityScript.Lang.Array sets = group["items"] as UnityScript.Lang.Array;
		
		Hashtable card_names = new Hash();
		// The deck maps card item ids to count strings; counts 9 to 13 become T, J, Q, K, A, and
		// any other count n becomes n+1, so "1" gives "2" and "8" gives "9".
		card_names.Add("9", "T");card_names.Add("10", "J");card_names.Add("11", "Q");card_names.Add("12", "K");card_names.Add("13", "A");
		
		foreach (Hashtable _set in sets)
		{
			Hashtable deck = (_set["C"] as Hashtable)["cards"] as Hashtable;
			foreach (string count_index in deck.Keys)
			{
				Hashtable card = getItem(count_index);
				card["card_set_id"] = _set["item_id"];
				string count = deck[count_index] as string;
				int count_val = int.Parse(count);
				string short_name = null;
				if (card_names.Contains(count_val.ToString()))
					short_name = card_names[count_val.ToString()] as string;
				else
					short_name = (count_val + 1).ToString();
				
				// The set name is appended, so count "13" in a set named "S" gives "AS".
				card["card_name"] = short_name + _set["name"];
				
			}
		}
		
	}
	
	
	
	private static void _populateGameItemMasteries()
	{
		Hashtable group = getGroup("GAME_ITEMS") as Hashtable;
		Hashtable structure = (_data["structure"] as Hashtable)["GAME_ITEMS"] as Hashtable;
		_populateGameItemMasteries_iter(group, structure);
	}
	
	private static void _populateGameItemMasteries_iter(Hashtable group, Hashtable structure)
	{
		// shared_id true makes every mastery in a chain take the root's item_id.
		__populateMasteries(group, "nim", structure, new Hash {
			{"shared_id", true}
		});
		
		// Recurses depth-first so every nested sub-group gets its own chains linked.
		foreach (Hashtable item in group["sub_groups"] as UnityScript.Lang.Array)
		{
			_populateGameItemMasteries_iter(item as Hashtable, structure);
		}
	}
	
	private static void __populateMasteries(Hashtable group, string conf_key, Hashtable structure, Hashtable options)
	{
		
		string next_id;
		Hashtable next_item;
		UnityScript.Lang.Array _items_iter = group["items"] as UnityScript.Lang.Array;
		
		foreach (Hashtable root_item in _items_iter)
		{
			Hashtable item = root_item as Hashtable;
			// C.nim holds the id of the next mastery, and an empty result ends the chain; since
			// getItem uses the global index, a link may point outside this group.
			next_id = Util.getStr(item, "C." + conf_key, string.Empty);
			
			if (next_id != string.Empty)
			{
				next_item = getItem(next_id);
				item["next_mastery"] = next_item;
				next_item["prev_mastery"] = item;
			}
		}
		
		foreach (Hashtable item in _items_iter)
		{
			// Only items that nothing points to are chain roots; each root gets a fresh COMMON
			// table that the whole chain shares, listing its members in order.
			if (item["prev_mastery"] == null)
			{
				item["COMMON"] = new Hash {
					{"item_id", item["item_id"]},
					{"masteries", new UnityScript.Lang.Array()}
				};
				__propogateThroughMasteries(item, item, structure, options, new Hashtable());
			}
			
		}
		
	}
	
	
	private static void __propogateThroughMasteries(Hashtable item, Hashtable root_item, Hashtable structure, Hashtable options, Hashtable inherit)
	{
		
		// Appending before the level is set makes mastery_level the zero-based position in the
		// chain: the root gets 0 and its next mastery gets 1.
		UnityScript.Lang.Array masteries = (root_item["COMMON"] as Hashtable)["masteries"] as UnityScript.Lang.Array;	
		masteries.push(item);
		
		item["COMMON"] = root_item["COMMON"];
		item["mastery_level"] = masteries.length - 1;
		// Ids are rewritten unless shared_id is exactly false, and the original is kept in
		// item_id_org; _items_index stays keyed by the original id because it was built earlier.
		if (options == null || !false.Equals(options["shared_id"]))
		{
			item["item_id_org"] = item["item_id"];
			item["item_id"] = root_item["item_id"];
		}
		
		Hashtable item_group;
		Hashtable inherit_group;
		
		// For each section and each field the structure lists, inherit carries the latest value
		// along the chain: a value the item sets replaces or merges into it, and a missing value
		// is filled from it, so later masteries default to earlier ones.
		foreach (DictionaryEntry structure_item_iter in structure)
		{
			string group_name = (structure_item_iter.Key) as string;
			if (inherit[group_name] == null)
				inherit[group_name] = new Hashtable();
			
			if (item[group_name] == null)
				item[group_name]= new Hashtable();
				
			item_group = item[group_name] as Hashtable;
			
			inherit_group = inherit[group_name] as Hashtable;
			
			
			foreach(string ii in (IEnumerable)structure[group_name])
			{
				if (item_group[ii] != null)
				{
					// Only an exact Hashtable type is merged key by key; any other value, a
					// Boo.Lang.Hash included, is carried as a single value.
					if (item_group[ii].GetType().ToString() == "System.Collections.Hashtable")
					{
						if (inherit_group[ii] == null )
						{
							inherit_group[ii] = new Hashtable();
						}
						// The item's table is merged into the inherited one, then keys the item
						// lacks are filled back from it, so the item keeps its own values.
						Util.deepUpdate_hash(inherit_group[ii] as Hashtable, item_group[ii] as Hashtable, true);
						
						foreach (DictionaryEntry t1 in (inherit_group[ii] as Hashtable))
						{
							if ((item_group[ii] as Hashtable)[t1.Key] == null)
							{
								(item_group[ii] as Hashtable)[t1.Key] = (inherit_group[ii] as Hashtable)[t1.Key];
							}
						}
						
						
					}
					else
					{
					 inherit_group[ii] = item_group[ii];
					}
				}
				else
				{
					if (inherit_group[ii] != null)
					{
						if (inherit_group[ii].GetType().ToString() == "System.Collections.Hashtable")
							item_group[ii] = Util.deepCopy_hash(inherit_group[ii] as Hashtable, true);
						else
							item_group[ii] = inherit_group[ii];
					}
				}
			}
		}
		
		if (item["next_mastery"] != null)
		{
			// The same inherit table travels down the chain, so each mastery sees values set by
			// all earlier ones.
			__propogateThroughMasteries(item["next_mastery"] as Hashtable, root_item, structure, options, inherit);
		}
		
	}
	
	private static void _populateItemIndex(Hashtable group, Hashtable structure, Hashtable inherit)
	{
		_group_name_index[group["group_name"]] = group;
		_group_index[group["group_id"]] = group;
		
		// Group-level section values are merged over what the parents passed down: nested tables
		// key by key, other values replacing outright. For example, a parent C.price of 10 and
		// this group's C.price of 5 leave 5 for this group's items and sub-groups.
		foreach(DictionaryEntry _item in structure)
		{
			string structure_group_name = _item.Key as string;
			Hashtable inherit_group = null;
			Hashtable group_group = null;
			
			if (inherit[structure_group_name] == null)
				inherit[structure_group_name] = new Hashtable();
			
			inherit_group = inherit[structure_group_name] as Hashtable;
			group_group = group[structure_group_name] as Hashtable;
			
			if (group_group != null)
			{
				foreach(DictionaryEntry item_in_group in group_group)
				{
					string item_in_group_name = item_in_group.Key as string;
					string item_in_group_type = group_group[item_in_group_name].GetType().ToString();
					if (item_in_group_type == "System.Collections.Hashtable" || item_in_group_type == "Boo.Lang.Hash")
					{
						if (inherit_group[item_in_group_name] == null) inherit_group[item_in_group_name] = new Hashtable();

						foreach (DictionaryEntry deeper_item_in_group in (group_group[item_in_group_name] as Hashtable))
						{
							string deeper_item_in_group_name = deeper_item_in_group.Key as string;
							(inherit_group[item_in_group_name] as Hashtable)[deeper_item_in_group_name] = (group_group[item_in_group_name] as Hashtable)[deeper_item_in_group_name];
							
						}


					}
					else
					{
						inherit_group[item_in_group_name] = group_group[item_in_group_name];
					}
					
				}
			}
		}
		
		// Items are indexed and filled only after the group's own values are merged, so they see
		// the nearest group's defaults.
		_populateItemIndex_inherit(group, structure, inherit);

		foreach(Hashtable grp in (IEnumerable)group["sub_groups"])
		{
			// Each sub-group gets its own copy from Util.deepCopy_hash, so its merges stay out of
			// its siblings' inherit data; grp["group"] links back to the parent.
			_populateItemIndex(grp, structure, Util.deepCopy_hash(inherit,true));
			grp["group"] = group;
		}
	}
	
	private static void _populateItemIndex_inherit(Hashtable group, Hashtable structure, Hashtable inherit)
	{
		// Per-group name index; it is stored on the group inside the item loop, so a group with no
		// items never gets items_name_index.
		Hashtable items_name_index = new Hashtable();
		
		string item_in_group_name;

		Hashtable org_in_group;
		Hashtable inh;
		
		string type;
		string key;
		string sub_key;
		
		
		// Each item is registered in the global and per-group indexes and then filled from
		// inherit; values the item already has win, and nested tables are filled only for missing
		// sub-keys.
		foreach (Hashtable item in (IEnumerable)group["items"])
		{
			_items_index[item["item_id"] as string] = item;
			_items_name_index[item["name"] as string] = item;
			items_name_index[item["name"] as string] = item;
			item["group"] = group;
			
			foreach (DictionaryEntry _data in inherit)
			{
				item_in_group_name = _data.Key as string;
				org_in_group = null;
				
				if (item[item_in_group_name] == null)
				{
					item[item_in_group_name] = new Hashtable();
				}
				org_in_group = item[item_in_group_name] as Hashtable;
				
				inh = inherit[item_in_group_name] as Hashtable;


				foreach (DictionaryEntry deeper_item_in_group in inh)
				{
					key = deeper_item_in_group.Key as string;
					type = inh[key].GetType().ToString();
					if ((type == "System.Collections.Hashtable") || (type == "Boo.Lang.Hash"))
					{
						if (org_in_group[key] == null) org_in_group[key] = new Hashtable();
						
						foreach (DictionaryEntry item_in_group in (inh[key] as Hashtable))
						{
							sub_key = item_in_group.Key as string;
							
							if ((org_in_group[key] as Hashtable)[sub_key] == null)
							{
								(org_in_group[key] as Hashtable)[sub_key] = (inh[key] as Hashtable)[sub_key];
							}
						}
					}
					else
					{
						if (org_in_group[key] == null) org_in_group[key] = inh[key];
					}
					
				}
				
			}
			group["items_name_index"] = items_name_index;
			
		}
		
	}
	
}
