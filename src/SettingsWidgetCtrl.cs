/*
 * Shows four On/Off toggles, for sound, music, vibration and "stpn". Each is stored as the string
 * "1" or "0". Keys whose server_settings entry equals 1 are read and written through
 * Main.instance.user. All other keys go through LocalStore, so here only "stpn" uses the user
 * settings. Each click handler toggles the stored value and then repaints its button with setBtn.
 * The sound and music handlers then call SoundController.instance.loadSoundConf to pick up the
 * change. Awake paints all four buttons, but it returns early when Main.instance is null, leaving
 * them as they are.
 */
using System.Collections;
using System;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class SettingsWidgetCtrl : ScrollWidgetCtrl
{
	public GameObject BtnSound;
	public GameObject BtnMusic;
	public GameObject BtnVibrate;
	public GameObject BtnPushNotify;
	/// <summary>
	/// Routes a key to the user's settings when it maps to the int 1; keys that are missing read as
	/// null and go to LocalStore.
	/// </summary>
	private Hashtable server_settings = new Hashtable{{"stpn", 1}};
	/// <summary>
	/// Base names of the icon sprites; setBtn appends "On" or "Off".
	/// </summary>
	private Hashtable sprite_map = new Hashtable{{"snd", "Volume"},
		{"mus", "Music"}, {"vbr", "Vibrate"}, {"stpn", "noti"}};
	
	public virtual void Awake()
	{
		if (Main.instance == null)
		{
			return;
		}
		this.setBtn(BtnSound, "snd");
		this.setBtn(BtnMusic, "mus");
		this.setBtn(BtnVibrate, "vbr");
		this.setBtn(BtnPushNotify, "stpn");
	}

	public override void setOptions(Hashtable options)
	{
		base.setOptions(options);
	}

	private void toggleValue(string key)
	{
		var val = this.getCurrentVal(key);
		// Any value other than "1" becomes "1", so an unexpected stored value turns the setting
		// on.
		if (val == "1")
		{
			val = "0";
		}
		else
		{
			val = "1";
		}
		this.setCurrentVal(key, val);
	}

	public virtual void onClickBtnVibrate()
	{
		this.toggleValue("vbr");
		// The device vibrates on every click, whether the new value is on or off.
		Util.vibrateDevice();
		this.setBtn(BtnVibrate, "vbr");
	}

	public virtual void onClickBtnSound()
	{
		this.toggleValue("snd");
		this.setBtn(BtnSound, "snd");
		SoundController.instance.loadSoundConf();
	}

	public virtual void onClickBtnMusic()
	{
		this.toggleValue("mus");
		this.setBtn(BtnMusic, "mus");
		SoundController.instance.loadSoundConf();
	}

	public virtual void onClickBtnPushNotify()
	{
		this.toggleValue("stpn");
		this.setBtn(BtnPushNotify, "stpn");
	}

	private string getCurrentVal(string key)
	{
		// Both stores default to "1", so a setting that was never saved reads as on, and its first
		// click stores "0".
		return object.Equals(this.server_settings[key], 1) ? Main.instance.user.getSettings(key, "1") : LocalStore.getLocalSetting(key, "1");
	}

	private void setCurrentVal(string key, string val)
	{
		if (object.Equals(this.server_settings[key], 1))
		{
			Main.instance.user.setSettings(key, val);
		}
		else
		{
			LocalStore.setLocalSetting(key, val);
		}
	}

	private void setBtn(GameObject btn, string key)
	{
		var c_val = this.getCurrentVal(key);
		// The icon is found by the name "Icon" under the button's parent, not under the button
		// itself.
		var icon = btn.transform.parent.Find("Icon").gameObject;
		if (c_val == "1")
		{
			(btn.GetComponent(typeof(UISprite)) as UISprite).spriteName = "BtnRed";
			(btn.GetComponent(typeof(UIButton)) as UIButton).normalSprite = "BtnRed";
			((btn.transform.Find("Label").gameObject.GetComponent(typeof(UILabel))) as UILabel).text = "On";
			// Skips the icon for a key with no sprite_map entry.
			if (this.sprite_map[key] != null)
			{
				(icon.GetComponent(typeof(UISprite)) as UISprite).spriteName = this.sprite_map[key] + "On";
			}
		}
		else
		{
			(btn.GetComponent(typeof(UISprite)) as UISprite).spriteName = "BtnGray";
			(btn.GetComponent(typeof(UIButton)) as UIButton).normalSprite = "BtnGray";
			((btn.transform.Find("Label").gameObject.GetComponent(typeof(UILabel))) as UILabel).text = "Off";
			if (this.sprite_map[key] != null)
			{
				(icon.GetComponent(typeof(UISprite)) as UISprite).spriteName = this.sprite_map[key] + "Off";
			}
		}
	}
}
