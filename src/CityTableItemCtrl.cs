/*
 * Lays out one table entry on the city map from its item configuration. setData reads position,
 * size, required level, minimum buy-in and player limit, then places the widget and switches
 * between chip and lock visuals by comparing the user's level with the requirement. Awake
 * subscribes to level updates so the stored data is re-applied when the level changes, and
 * OnDestroy unsubscribes. Each entry registers itself in the static instances table under its item
 * id; the select panel resets that table before rendering and reads it to find a table by id.
 */
using UnityEngine;
using System.Collections;
using UnityScript.Lang;

[System.Serializable]
public class CityTableItemCtrl : ScrollWidgetCtrl
{

	[System.NonSerialized]
	public static Hashtable instances = null;
	
	public ThumbCtrl Thumb;
	public UISprite Chip;
	public UISprite Lock;
	public UILabel Name;
	public UILabel BtnSelectLabel;
	public UISprite ThumbBg;
	public GameObject TitleBox;
	
	private Hashtable _data;
	
	public virtual void Awake()
	{
		if(Main.instance)
		{
			Main.instance.user.addEventListener("ON_LEVEL_UPDATE", new CallableAction(onLevelUpdate));
		}
	}


	private void onLevelUpdate()
	{
		// Re-runs setData on the last data so the lock, label and colour reflect the new level.
		setData(_data);
	}

	public virtual void setData(object data)
	{	
		_data = data as Hashtable;
		long cash = Main.instance.user.stats("c");
		int level =(int)Main.instance.user.stats("l");
		
		Hashtable item_data = Items.getItem((string)(_data["item"] as Hashtable)["item_id"]);
		
		// to place table based on configuration
		string[] pos = ((item_data["C"] as Hashtable)["pos"] as string).Split(","[0]);
		// pos is "x,y" and sz is "WIDTHxHEIGHT", so "100,-40" and "200x150" place the widget at
		// (100, -40) with size 200 by 150.
		string[] sz = ((item_data["C"] as Hashtable)["sz"] as string).Split("x"[0]);
		int lrq = UnityBuiltins.parseInt((item_data["C"] as Hashtable)["lrq"] as string);
		string cash_req = (string)(item_data["C"] as Hashtable)["mnbi"];
		// Defaults to 0 when missing, which counts as playable; -1 or lower takes the else branch
		// and disables the thumbnail button.
		int max_players = Util.getInt(item_data, "C.mpc", 0);

		(gameObject.GetComponent(typeof(UIWidget)) as UIWidget).width = UnityBuiltins.parseInt(sz[0]);
		(gameObject.GetComponent(typeof(UIWidget)) as UIWidget).height = UnityBuiltins.parseInt(sz[1]);
		
		Vector3 position = gameObject.transform.localPosition;
		position.x = UnityBuiltins.parseInt(pos[0]);
		position.y = UnityBuiltins.parseInt(pos[1]);
		gameObject.transform.localPosition = position;
		
		Thumb.atlas_name = (string)(_data["item"] as Hashtable)["atlas_name"];
		Thumb.setUrl(Util.getThumb(item_data));
		Name.text = Util.locale(item_data, "n");
		
		// Restricted Item
		if(max_players > -1)
		{
			// With level 5 and lrq 10 the lock shows and the label reads "Level 10"; at level 10
			// or above the label shows the formatted minimum buy-in instead.
			if(level >= lrq)
			{
				BtnSelectLabel.text = "$" + Util.formatCash(long.Parse(cash_req));
				
				Chip.gameObject.SetActive(true);
				Lock.gameObject.SetActive(false);
				Name.color = Util.getColor(230,255,0,255);

				ThumbBg.gameObject.SetActive(true);
			}
			else
			{
				BtnSelectLabel.text = "Level " + lrq;
				Lock.gameObject.SetActive(true);
				Chip.gameObject.SetActive(false);
				Name.color = Util.getColor(200,200,200,255);
				ThumbBg.gameObject.SetActive(false);
			}
		}
		else
		{
			TitleBox.SetActive(false);
			ThumbBg.gameObject.SetActive(false);
			(Thumb.GetComponent(typeof(UIButton)) as UIButton).isEnabled=false;
		}
		instances[item_data["item_id"]] = this;
	}
	
	public virtual void onClickCasino()
	{
		UIController.instance.showBuyInWindow((string)(_data["item"] as Hashtable)["item_id"]);
	}
	public virtual void OnDestroy()
	{
		if(Main.instance)
		{
			// The new wrapper equals the one added in Awake because CallableAction compares by
			// delegate.
			Main.instance.user.removeEventListener("ON_LEVEL_UPDATE", new CallableAction(onLevelUpdate));
		}
	}
}
