/*
 * Central UI entry point that holds editor-assigned prefab and container references and builds
 * screens from them. Scene panels such as the city table select and the poker room replace
 * everything under Scene. Windows go through WindowManager.instance.showWindow, with hashtable
 * options that describe a title, tabs and nested widget prefabs. The buy-in flow is gated by the
 * user's level and chip balance, and the promo window is limited to one showing per 86400 seconds.
 * CallableFunc adapts a C# delegate to ICallable so these flows can pass callbacks.
 */
using System;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;
using Boo.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class UIController : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start, so callers that use UIController.instance must wait until Start has run;
	/// if several controllers exist, the last Start wins.
	/// </summary>
	[NonSerialized]
	public static UIController instance;
	
	public GameObject SplashScreen;
	public GameObject CityTableSelectPanel;
	public GameObject LoginWindow;
	public GameObject BuyInWindow;
	public GameObject SettingsWindow;
	public GameObject OfferWindow;
	public GameObject DailyBonusWindow;
	public GameObject DTCPokerPromoWindow;
	public GameObject AvatarWindow;
	public GameObject NameWindow;
	public GameObject MessageWindow;
	public GameObject CharacterMessageWindow;
	public GameObject GiftWindow;
	public GameObject NotificationPanel;
	public GameObject Mask;
	public GameObject PlayModeComponents;
	public GameObject FocusFrame;
	public GameObject PokerRoomPanel;
	public GameObject ConnectivityScreen;

	// Scroll Windows Templates
	public GameObject ScrollWindowFSW;
	/// <summary>
	/// showMarket uses this template with a top-level "tabs" option, while renderProfile uses
	/// ScrollWindow with a "title" and a "widgets" list.
	/// </summary>
	public GameObject ScrollWindowFSWT;
	public GameObject ScrollWindowFSWTT;
	public GameObject ScrollWindow;

	// Widgets
	public GameObject ProfileWidget;
	public GameObject TabsWidget;
	public GameObject FeedWidget;
	public GameObject BlockedUsersWidget;
	public GameObject AchievementWidget;
	public GameObject LeaderboardWidget;
	public GameObject FriendsWidget;
	public GameObject FriendsGiftWidget;
	public GameObject FriendsSearchWidget;
	public GameObject TablesWidget;
	public GameObject SettingsWidget;
	public GameObject AccountsWidget;
	public GameObject PokerHandsWidget;
	public GameObject FAQWidget;
	public GameObject TableHelpWidget;
	public GameObject ButtonHelpWidget;
	public GameObject GameInfoWidget;
	public GameObject FreeChipsWidget;
	public GameObject MarketWidget;
	public GameObject PromoWidget;

	// GameObject Hold Points
	public GameObject Scene;
	/// <summary>
	/// Holds the play mode components; init activates it.
	/// </summary>
	public GameObject SceneOverlay;
	/// <summary>
	/// Window and mask container; WindowManager parents its windows here.
	/// </summary>
	public GameObject WindowOverlay;

	// Design Holder
	public GameObject Design;

	// Other Monobehaviors
	public BusyLoaderCtrl BusyLoader;
	public SocketBridgeCtrl SocketBridge;

	// Debugging
	public GameObject DebugContainer;
	public GameObject DebugConsole;

	// Cameras
	public GameObject UICamera;

	public string selected_game_id;
	
	private NotificationBarCtrl notificationBarComponent;

	public virtual void Start() {
		instance = this;
	}
	
	/// <summary>
	/// Activates the scene overlay and hides the design holder. In debug mode it also adds a debug
	/// console under DebugContainer, so calling it twice adds a second console.
	/// </summary>
	public virtual void init()
	{
		SceneOverlay.SetActive(true);
		Design.SetActive(false);
		if(__Config.DEBUG_MODE) Util.createInstance(DebugConsole, DebugContainer);
	}
	
	/// <summary>
	/// Destroys every child of Scene first, so only one panel is ever attached there.
	/// </summary>
	GameObject _createInstanceOnScene(GameObject prefab)
	{
		Util.destroyAllChildren(Scene);
		return Util.createInstance(prefab, Scene);
	}
	
	public virtual void loadPlayMode()
	{
		// Looks for an existing copy by the name Unity gives clones, so repeated calls reuse it
		// and only run init again.
		GameObject obj = GameObject.Find("PlayModeComponents(Clone)");
		
		if(obj == null)
			obj = Util.createInstance(PlayModeComponents, SceneOverlay); // only load it once
		
		PlayModeComponentsCtrl control = obj.GetComponent(typeof(PlayModeComponentsCtrl)) as PlayModeComponentsCtrl;
		control.init();
	}
	
	public virtual void loadCityTableSelectPanel(Hashtable @params)
	{
		GameObject obj = _createInstanceOnScene(CityTableSelectPanel);
		
		CityTableSelectPanelCtrl control = obj.GetComponent(typeof(CityTableSelectPanelCtrl)) as CityTableSelectPanelCtrl;
		control.init(@params);
	}
	
	/// <summary>
	/// If a room already exists, the new panel is created only after leaving that room finishes, so
	/// the old panel stays on Scene until then.
	/// </summary>
	public virtual void loadPokerRoomPanel(Hashtable @params)
	{
		// Before showing the room, make sure we left the previous one
		if(PokerRoomPanelCtrl.instance != null)
		{
			Util.showNotification("Leaving current room... please wait!", "gf");
			PokerRoomPanelCtrl.instance.onLeaveRoom_now(new CallableFunc(delegate(object[] args){
				GameObject obj = _createInstanceOnScene(PokerRoomPanel);
			
				PokerRoomPanelCtrl control = obj.GetComponent(typeof(PokerRoomPanelCtrl)) as PokerRoomPanelCtrl;
				control.init(@params);
				return null;
			}));
		}
		else
		{
			GameObject obj = _createInstanceOnScene(PokerRoomPanel);
		
			PokerRoomPanelCtrl control = obj.GetComponent(typeof(PokerRoomPanelCtrl)) as PokerRoomPanelCtrl;
			control.init(@params);
		}
	}
	
	public virtual void showProfileWindow(string user_id)
	{
		// Your own profile renders at once; anyone else's profile is fetched from the server
		// first.
		if(user_id == Main.instance.user.user_id)
		{
			renderProfile(user_id);
		}
		else
		{
			Util.showNotification("Please wait...", "gf");
			
			// Renders only when the response carries "_lpd", using the uid from the response.
			// Otherwise only the wait notification is shown.
			IO.api("user/get_profile_data", new Hash {{"uid", user_id}}, delegate(Hashtable response) {
				if(response["_lpd"] != null)
				{
					renderProfile((string) (response["_lpd"] as Hashtable)["uid"]);
				}
			}, new Hash());
		}
	}
	
	private void renderProfile(string user_id)
	{
		bool show_post = true;
		// The release notes profile hides the post box for every viewer except that account
		// itself.
		string release_notes_uid = (string) Util.getGameConf("RELEASE_NOTES_UID");
		if(user_id == release_notes_uid && Main.instance.user.user_id != release_notes_uid)
			show_post = false;
		
		// Layout: the profile widget sits above a tab widget with WALL, a profile comment feed
		// selected by default, and REPS, which shows achievements.
		WindowManager.instance.showWindow(ScrollWindow, new Hash {
			{
				"title",
				"Profile"
			},
			{
				"widgets",
				new Array(new [] {
					new Hash {
						{
							"prefab",
							ProfileWidget
						},
						{
							"options",
							new Hash {
								{
									"uid",
									user_id
								}
							}
						}
					},
					new Hash {
						{
							"prefab",
							TabsWidget
						},
						{
							"options",
							new Hash {
								{
									"tabs",
									new Array(new [] {
										new Hash {
											{
												"id",
												"wall"
											},
											{
												"label",
												"WALL"
											},
											{
												"selected",
												true
											},
											{
												"widgets",
												new Array(new [] {
													new Hash {
														{
															"prefab",
															FeedWidget
														},
														{
															"options",
															new Hash {
																{
																	"touid",
																	user_id
																},
																{
																	"show_post",
																	show_post
																},
																{
																	"feed_type",
																	"profile_comments"
																}
															}
														}
													}
												})
											}
										},
										new Hash {
											{
												"id",
												"achievements"
											},
											{
												"label",
												"REPS"
											},
											{
												"selected",
												false
											},
											{
												"widgets",
												new Array(new [] {
													new Hash {
														{
															"prefab",
															AchievementWidget
														},
														{
															"options",
															new Hash {
																{
																	"uid",
																	user_id
																}
															}
														}
													}
												})
											}
										}
									})
								}
							}
						}
					}
				})
			}
		});
	}
	
	public virtual void showBuyInWindow(string table_id)
	{
		// A little validation first
		Hashtable table = Items.getItem(table_id);
		// Minimum buy-in and required level come from the table item's "C" config; long.Parse
		// throws if "mnbi" is missing or not a number.
		long buy_in_amount = long.Parse(((Hashtable) table["C"])["mnbi"] as string);
		int level_required = UnityBuiltins.parseInt(((Hashtable) table["C"])["lrq"] as string);

		// The level is checked first, so a user short on both level and chips sees only the level
		// message.
		if( Main.instance.user.stats("l") < level_required )
		{
			// Level required not satisfied
			Util.showNotification("[ff5050]Level " + level_required + "[-] required to play in this casino", "gf");
		}
		else if( Main.instance.user.stats("c") >= buy_in_amount )
		{
			// Show buyin window
			WindowManager.instance.showWindow(
				UIController.instance.BuyInWindow,
				new Hash {
					{
						"no_queue",
						true
					},
					{
						"tbid",
						table_id
					}
				}
			);
		}
		else
		{	// Not enough funds, prompt to visit market
			// Shown when chips are below the minimum buy-in; the callback receives the index of
			// the pressed button.
			Util.showMessage(new Hash {
				{
					"msg",
					"You do not have enough chips to play in this casino. You need atleast [FFFF00]$" + Util.formatCash(buy_in_amount) + " Chips[-] to play in this CASINO"
				},
				{
					"buttons",
					"Buy Chips | Okay"
				},
				{
					"hide_close",
					true
				},
				{
					"callback",
					new CallableFunc(delegate(object[] args) {
						int btn_index = (int) args[0];
						// Index 0 is "Buy Chips", the first entry in the buttons string; "Okay"
						// just dismisses.
						if(btn_index == 0)
							PlayModeComponentsCtrl.instance.onShowMarket();

						return false;
					})
				}
			});
		}
	}

	public virtual void showMarket()
	{
		// Market window with two tabs; BUY CHIPS is selected and GET CHIPS shows the free chips
		// widget.
		WindowManager.instance.showWindow(
			ScrollWindowFSWT,
			new Hash {
				{
					"tabs",
					new Array(new [] {
						new Hash {
							{
								"id",
								"market"
							},
							{
								"label",
								"BUY CHIPS"
							},
							{
								"selected",
								true
							},
							{
								"widgets",
								new Array(new [] {
									new Hash {
										{
											"prefab",
											MarketWidget
										},
										{
											"options",
											new Hash(){}
										}
									}
								})
							}
						},
						new Hash {
							{
								"id",
								"free_chips"
							},
							{
								"label",
								"GET CHIPS"
							},
							{
								"selected",
								false
							},
							{
								"widgets",
								new Array(new [] {
									new Hash {
										{
											"prefab",
											FreeChipsWidget
										},
										{
											"options",
											new Hash(){}
										}
									}
								})
							}
						}
					})
				}
			}
		);
	}

	public virtual void showDTCPokerPromoWindow()
	{
		// Load from LocalStore, if time is 24 hours from now, show.
		Hashtable lastPromo = LocalStore.getValue("ShowDTCPokerPromo");
		// Shows by default when there is no stored record. A record without "tls" counts as last
		// shown at time 0.
		bool shouldShow = true;

		if( lastPromo != null )
		{
			long lastShown = 0;
			if( lastPromo["tls"] != null )
				lastShown = long.Parse(lastPromo["tls"] as string);
			// Stays hidden for 86400 seconds after the stored time; with "tls" at 1000 it shows
			// again once now reaches 87400. Nothing in this method writes the record itself.
			if( ( Main.instance.user.now() < (lastShown + 86400) ) )
				shouldShow = false;
		}

		if( shouldShow )
			WindowManager.instance.showWindow(DTCPokerPromoWindow, new Hash(){});
	}
}

/// <summary>
/// Wraps a Func so that inline delegates can be passed wherever an ICallable is expected; Call
/// forwards the arguments and returns the body's result.
/// </summary>
internal class CallableFunc : ICallable
{
	private Func<object[], object> _body;

	public CallableFunc(Func<object[], object> body)
	{
		_body = body;
	}

	public object Call(object[] args)
	{
		return _body(args);
	}
}
