/*
 * Builds the city screen for a city id. init preloads the city's atlas and only then calls _init,
 * which sorts the city's scene items into path-following and other items and then renders tables,
 * background, music, a promo window, offers and a rating prompt. renderTables resets
 * CityTableItemCtrl.instances, sends renderItems to the map, waits, then calls setScrollView,
 * which looks up the cheapest table in instances and scrolls to it. renderCityItems starts a loop
 * that spawns a moving scene item every five seconds. _itemConf and the two item arrays are shared
 * across these steps.
 */
using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public class CityTableSelectPanelCtrl : ClosableWindowCtrl
{
	public GameObject CityTableItem;
	public GameObject SceneCarItem;
	public GameObject CitySceneItem;
	public GameObject CityBackground;
	public GameObject ScrollView;
	
	public GameObject CityMap;
	
	public DataListCtrl Background;
	
	private Hashtable _itemConf;
	
	
	private Array _scene_items = new Array();
	private Array _other_items = new Array();
	
	public override void Awake()
	{
		// The map stays hidden until renderTables activates it just before filling it.
		CityMap.SetActive(false);
	}

	public virtual void init(Hashtable @params)
	{
		PlayModeComponentsCtrl.instance.refreshView();
		_itemConf=Items.getItem((string)@params["cid"]);
		
		AtlasManager atlasManager=Main.instance.atlasManager;
		atlasManager.preloadAtlasGroupOrItem(new Hashtable() {
					{"item_id" , _itemConf["item_id"]},
					{"is_city" , 1},
					{"skip_table_images" , 1},
					{"atlas_name" , ("city_" + _itemConf["item_id"])}
				}, new CallableAction(() => {
					// Runs from the preload callback, so everything in _init happens after the
					// city atlas request completes and relies on _itemConf set above.
					_init();
				}));
	}

	public virtual void _init()
	{
		Hashtable table_list = (Hashtable)(_itemConf["C"] as Hashtable)["sci"];
		foreach(string t in table_list.Keys)
		{
			// Items whose "sci" value is "path" follow a randomly chosen route from "pth"; for the
			// rest, the stored value itself is later passed as renderSceneItem's path argument.
			if(RuntimeServices.EqualityOperator(table_list[t], "path"))
			{
				_scene_items.Push(t);
			}
			else
			{
				_other_items.Push(t);
			}
		}
		
		StartCoroutine(renderTables());
		renderBackground();
		SoundController.instance.playBackgroundMusic();
		UIController.instance.showDTCPokerPromoWindow();
		checkForOffers();
		showRateAppMessage();
	}
	private void renderBackground()
	{
		Hashtable bgs =(Hashtable)(_itemConf["C"] as Hashtable)["bg"];
		
		Array backgrounds = new Array();
		foreach(string bg in bgs.Keys)
		{
			backgrounds.Push(new Hashtable()
				{
					{"id", bg},
					{"o", bgs[bg]},
					{"atlas_name" , ("city_" + _itemConf["item_id"])}
				});
		}
		// Sorts ascending by the numeric "o" value, so entries with "o" of "2" and "1" render as
		// "1" then "2".
		backgrounds.Sort(delegate (object a, object b)
			{
				return UnityBuiltins.parseInt((a as Hashtable)["o"] as string) - UnityBuiltins.parseInt((b as Hashtable)["o"] as string);
			});
		Background.renderItems(new Hashtable()
			{
				{"items" , backgrounds},
				{"componentType" , CityBackground}
			});
		(Background.GetComponent(typeof(UITable)) as UITable).Reposition();
	}
	
	IEnumerator renderTables()
	{
		Hashtable table_list = (Hashtable)(_itemConf["C"] as Hashtable)["tbl"];
		Array items = new Array();
		foreach(string table_id in table_list.Keys)
		{
			items.Push(new Hashtable()
				{
					{"item_id" , table_id},
					{"atlas_name" , "city_" + _itemConf["item_id"]}
				});
		}
		// A fresh table is needed so the entries rendered below register into it and setScrollView
		// finds only this map's tables.
		CityTableItemCtrl.instances = new Hashtable();
		CityMap.SetActive(true);
		CityMap.SendMessage("renderItems", new Hashtable()
			{
				{"items" , items},
				{"componentType" , CityTableItem}
			});
		// Defers setScrollView to a later frame instead of running it in the same call as
		// renderItems.
		yield return new WaitForSeconds(0.01f);
		setScrollView();
	}
	
	public virtual void renderCityItems()
	{
		renderSceneItems();
	}


	private void renderSceneItems()
	{
		// The integer overload excludes the upper bound, so the index falls in 0 to length-1.
		int index = Random.RandomRange(0, _scene_items.length);
		string scene_item_id = (string)_scene_items[index];
		string paths = (string)(_itemConf["C"] as Hashtable)["pth"];
		// "pth" holds routes separated by "|"; one is picked at random.
		string[] path_array = paths.Split("|"[0]);
		index = Random.RandomRange(0, path_array.Length);
		string path = path_array[index];

		renderSceneItem(scene_item_id, path, 0);
		// The roll is 0 to 99, so values 71 to 99 (29 in 100) also spawn an extra item at speed
		// 150.
		if(Random.RandomRange(0, 100) > 70)
		{
			renderOtherItems();
		}
		
		// Each pass schedules the next after five seconds, so the loop keeps going until Unity
		// stops this component's coroutines.
		StartCoroutine(_renderSceneItems());
	}
	
	IEnumerator _renderSceneItems()
	{
		yield return new WaitForSeconds(5);
		renderSceneItems();
	}
	
	private void renderOtherItems()
	{
		int index = Random.RandomRange(0, _other_items.length);
		string scene_item_id = (string)_other_items[index];
		Hashtable scene_item_list = (Hashtable)(_itemConf["C"] as Hashtable)["sci"];
		string speed = (string)scene_item_list[scene_item_id];
		renderSceneItem(scene_item_id, speed, 150);
	}
	
	private void renderSceneItem(string item_id, string path, float speed)
	{
		GameObject instance = Util.createInstance(CitySceneItem, CityMap);
		CitySceneItemCtrl item = instance.GetComponent(typeof(CitySceneItemCtrl)) as CitySceneItemCtrl;
		Hashtable item_data = Items.getItem(item_id);
		item.renderItem(item_data, path, speed,("city_" + _itemConf["item_id"]));
		item.animateItem(null);
	}
	
	
	private void setScrollView()
	{
		// sort all items based on cash_bet_size required to unlock them in descending order
		Hashtable tables = (Hashtable)Items.getGroup("LAS_VEGAS_TABLES");
		Array items = (Array)tables["items"];
		// Compares b to a by parsed "mnbi", giving descending order: 500, 100 and 1000 become
		// 1000, 500, 100, so the last element is 100.
		items.Sort(delegate (object a, object b)
			{
				// Descending by minimum buy-in, so the last element has the smallest.
				return long.Parse(((b as Hashtable)["C"] as Hashtable)["mnbi"] as string).CompareTo(long.Parse(((a as Hashtable)["C"] as Hashtable)["mnbi"] as string));
			});
		
		// scroll view the city map table so that the lowest cash_bet_size required is selected
		string item_id = (string)(items[items.length-1] as Hashtable)["item_id"];
		// Requires that table to have been registered by CityTableItemCtrl.setData while
		// renderTables was rendering.
		GameObject cheapestTable = (CityTableItemCtrl.instances[item_id] as CityTableItemCtrl).gameObject;
		Vector3 v = cheapestTable.transform.localPosition;
		// Negating the table's offset moves the scroll view the opposite way, bringing that table
		// to the centre.
		v = v * -1;
		float scrollWidth = (ScrollView.GetComponent(typeof(UIPanel)) as UIPanel).width;
		float scrollHeight = (ScrollView.GetComponent(typeof(UIPanel)) as UIPanel).height;
		
		// we will set SIZE of the scrollable Panel
		Hashtable bgs =(Hashtable)(_itemConf["C"] as Hashtable)["bg"];
		// Three backgrounds give 1440*3 - 2 = 4318 pixels.
		float mapWidth = 1440*bgs.Count - (bgs.Count -1); // subtract 1 overlapping pixel per horizontal background image
		float mapHeight = 960;
		(CityMap.GetComponent(typeof(UIPanel)) as UIPanel).SetRect(0,0,mapWidth,mapHeight);
		// The map is centred, so the scroll view may move half the excess each way: a 4318-wide
		// map in a 1280-wide view gives ±1519, and larger offsets are clamped to that edge.
		float xLimit = (mapWidth-scrollWidth)/2;
		float yLimit = (mapHeight-scrollHeight)/2;
		if(Mathf.Abs(v.x) > xLimit) v.x = xLimit * Mathf.Sign(v.x);
		if(Mathf.Abs(v.y) > yLimit) v.y = yLimit * Mathf.Sign(v.y);
		ScrollView.transform.localPosition = v;
	}
	
	private void showRateAppMessage()
	{
		Hashtable feedbackRewards = (Hashtable)Items.getGroupItem("FEEDBACK_REWARDS", "RATE_GAME");
		string item_id = (string)feedbackRewards["item_id"];
		// Show Survey Questions
		long past_prompt_time = RuntimeServices.UnboxInt64(Main.instance.user.info("rtt", 0));
		// 30 days of 86400 seconds.
		int month_in_seconds = 2592000;
		if(Main.instance.user.stats("xp",0L) > 5 && Main.instance.user.now() > past_prompt_time + month_in_seconds)
		{
			Util.showMessage(new Hashtable()
				{
					{"msg" , "Like DOWNTOWN CASINO - Holdem Poker?"},
					{"no_queue" , false},
					{"buttons" , "     No      |      Yes     "},
					{"callback" , new CallableAction<int>
						((int btn_index) =>
							{
								// Button 0 is "No" and 1 is "Yes"; the answer is sent as "n" or
								// "y", and any other index is sent as "u".
								if(btn_index == 0)
								{
									Util.showMessage(new Hashtable()
										{
											{"msg" , "Thanks for rating. Like to share any suggestions to improve the game further?"},
											{"no_queue" , false},
											{"buttons" , "No, Thanks | Yeah, Sure"},
											{"callback" , new CallableAction<int>
												((int r) => {
													if(r == 1)
													{
														// %20 and %23 are the URL encodings of a space and
														// "#" in the mail subject.
														string url = "mailto:" + __Config.DEV_EMAIL + "?subject=dtcasino%20%23" + Main.instance.user.user_id + "%20suggestion";
														Application.OpenURL(url);
													}	
												})
											}
										});
									rateGame("n");
								}
								else if(btn_index == 1)
								{
									Util.showMessage(new Hashtable()
										{
											{"msg" , "Thanks for rating. Will you be kind enough to rate us in the Appstore as well?"},
											{"no_queue" , false},
											{"buttons" , "Later | Sure, Rate Game"},
											{"callback" , new CallableAction<int>
												((int y) => {
													if(y == 1)
													{
														Application.OpenURL(__Config.ANDROID_PAGE_URL);
													}
												})
											}
										});
									rateGame("y");
								}
								else
								{
									rateGame("u");
								}
							})
					}
				});
		}
	}
	
	private void rateGame(string val)
	{
		Hashtable data = new Hashtable() { {"val", val} };
		Hashtable options = new Hashtable() { {"signed", true} };
		// The server response is ignored; only the request is sent.
		IO.api("user/rate_game", data, (Hashtable response) => {
			}, options);
	}
	
	public virtual void checkForOffers()
	{
		Hashtable offers = (Hashtable)Items.getGroup("OFFERS");
		long now = Main.instance.user.now();
		Hashtable stats = Main.instance.user._offers;
		foreach(Hashtable offer in (IEnumerable)offers["items"])
		{
			bool check = true;
			string item_id = (string)offer["item_id"];

			
			// A one-time offer ("oto" of "1") is skipped once the user's stats hold 1 for it.
			if(RuntimeServices.EqualityOperator((offer["C"] as Hashtable)["oto"], "1") && RuntimeServices.EqualityOperator(stats[item_id], 1))
			{
				check = false;
			}

			if(check && RuntimeServices.ToBool((offer["C"] as Hashtable)["vt"]))
			{
				// "vt" is an expiry time compared with now; the offer is skipped after it or when
				// stats hold 1.
				long valid_until = long.Parse((offer["C"] as Hashtable)["vt"] as string);
				if((int)valid_until == 0) valid_until = 0;
				if(RuntimeServices.EqualityOperator(stats[item_id], 1))
				{
					check = false;
				}
				else if(now > valid_until)
				{
					check = false;
				}
			}
			
			if(check && RuntimeServices.ToBool((offer["C"] as Hashtable)["rgi"]))
			{
				long interval = long.Parse((offer["C"] as Hashtable)["rgi"] as string);
				if((int)interval == 0) interval = 0;
				// A missing or falsy stat counts as claimed at time 0; with "rgi" 86400 and last
				// claim 1000, the offer shows again once now reaches 87400.
				long last_claimed = RuntimeServices.ToBool(stats[item_id]) ? RuntimeServices.UnboxInt64(stats[item_id]) : 0;
				if(now < last_claimed + interval)
				{
					check = false;
				}
			}
			
			if(check)
			{
				// Each offer that passes every check opens its own window, so several can appear.
				WindowManager.instance.showWindow(UIController.instance.DailyBonusWindow, new Hashtable() { {"ofid", item_id} });
			}
		}
	}
	
	public virtual void OnDestroy()
	{
		// Stops the music that _init started.
		SoundController.instance.stopBackgroundMusic();
	}
}
