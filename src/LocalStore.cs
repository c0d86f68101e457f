/*
 * Persists hashtables as JSON strings in Unity PlayerPrefs and keeps a settings table in memory,
 * stored under "_settings" and rewritten on every setLocalSetting. init must run first, since the
 * setting accessors use the table it loads.
 */
using UnityEngine;
using System;
using System.Collections;

public static class LocalStore
{
	
	[System.NonSerialized]
	private static Hashtable _settings;
	
	public static void init()
	{
		_settings = getValue("_settings");
		if (_settings == null) _settings = new Hashtable();
	}
	
	public static void setValue(string key, Hashtable val)
	{
		string json_string = null;
		
		if (val != null)
		{
			json_string = JSONUtils.HashtableToJSON(val);
			PlayerPrefs.SetString(key, json_string);
		}
		else
		{
			PlayerPrefs.SetString(key, null);
		}
		
	}
	
	
	public static Hashtable getValue(string key)
	{
		string json_string = PlayerPrefs.GetString(key);

		// A missing or empty string reads as null rather than as an empty table.
		if (String.IsNullOrEmpty(json_string))
			return null;
		else
		{
			Hashtable val = JSONUtils.ParseJSON(json_string);
			return val;
		}
	}
	
	
	
	public static void setLocalSetting(string key, object val)
	{
		_settings[key] = val;
		setValue("_settings", _settings);
	}
	
	public static string getLocalSetting(string key, string def_val)
	{
		return Util.getStr(_settings, key, def_val);
	}
	
}
