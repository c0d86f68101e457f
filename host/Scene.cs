using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Builds the game's scene in code, as the engine would load it: the scene roots, and every serialized
/// field filled by one rule (a component field gets a child with that component; a GameObject field
/// named X gets a template of the class X or XCtrl, else a plain child) with a short table of
/// exceptions, and each button routed to its onClick handler.
/// </summary>
public static class Scene
{
	/// <summary>The server stand-in: the setting GAME_SERVER.</summary>
	public static string Server
	{
		get { return Settings.Get("GAME_SERVER", "http://127.0.0.1:3010"); }
	}

	private static readonly Assembly game = typeof(Main).Assembly;
	private static readonly string[] cardNames = { "Card1", "Card2", "Card3", "Card4", "Card5" };

	/// <summary>Templates whose class is not named after their field.</summary>
	private static readonly Dictionary<string, Type> templateClasses = new Dictionary<string, Type> {
		{ "UIController.ScrollWindowFSWT", typeof(ScrollWindowCtrl) },
		{ "UIController.ScrollWindowFSWTT", typeof(ScrollWindowCtrl) },
		{ "UIController.ScrollWindow", typeof(ScrollWindowCtrl) },
		{ "UIController.DailyBonusWindow", typeof(OfferWindowCtrl) },
		{ "UIController.CharacterMessageWindow", typeof(MessageWindowCtrl) },
		{ "UIController.ConnectivityScreen", typeof(ClosableWindowCtrl) },
		{ "UIController.TableHelpWidget", typeof(ScrollWidgetCtrl) },
		{ "FriendsWidgetCtrl.FriendItem", typeof(FriendsItemCtrl) },
		{ "FriendsWidgetCtrl.InviteItem", typeof(FriendsItemCtrl) },
		{ "FriendsWidgetCtrl.GiftItem", typeof(FriendsItemCtrl) },
		{ "LeaderboardWidgetCtrl.LeaderboardItem", typeof(LeaderboardlItemCtrl) },
		{ "TabsWidgetCtrl.TabsWindowTab", typeof(TabsWidgetTabCtrl) },
		{ "PokerRoomPanelCtrl.BtnCheck", typeof(PokerOptionsBtnCtrl) },
		{ "PokerRoomPanelCtrl.BtnCall", typeof(PokerOptionsBtnCtrl) },
		{ "PokerRoomPanelCtrl.BtnRaise", typeof(PokerOptionsBtnCtrl) },
		{ "PokerRoomPanelCtrl.BtnFold", typeof(PokerOptionsBtnCtrl) },
		{ "PokerRoomPanelCtrl.BtnAllIn", typeof(PokerOptionsBtnCtrl) },
	};

	/// <summary>Components that fields' objects need beyond the rule.</summary>
	private static readonly Dictionary<string, Type[]> extras = new Dictionary<string, Type[]> {
		{ "PlayModeComponentsCtrl.CoinsPanel", new[] { typeof(ResourcePanelCtrl) } },
		{ "PokerRoomPanelCtrl.round_table", new[] { typeof(UIWidget) } },
		{ "PokerRoomPanelCtrl.PotSize", new[] { typeof(UILabel) } },
		{ "CardCtrl.Overlay", new[] { typeof(UISprite) } },
		{ "CardCtrl.Glow", new[] { typeof(UISprite) } },
		{ "SeatItemCtrl.UserCards", new[] { typeof(UIWidget) } },
		{ "AvatarWindowCtrl.Gravatar", new[] { typeof(UIInput) } },
		{ "NameWindowCtrl.Name", new[] { typeof(UIInput) } },
		{ "CityTableSelectPanelCtrl.CityMap", new[] { typeof(DataListCtrl), typeof(UIPanel) } },
		{ "CityTableItemCtrl.Thumb", new[] { typeof(UIButton) } },
		{ "DebugConsole.ConsoleOut", new[] { typeof(UILabel) } },
	};

	/// <summary>Fields left empty: set at run time, or absent from that variant of the window.</summary>
	private static readonly HashSet<string> empty = new HashSet<string> {
		"SeatItemCtrl.UserCard1", "SeatItemCtrl.UserCard2", "ScrollWindowFSWT.TitleLabel", "ScrollWindow.TabsWidget", "ToggleButtonCtrl.Label",
	};

	/// <summary>Handlers reached otherwise than by a button of their own.</summary>
	private static readonly HashSet<string> notButtons = new HashSet<string> {
		"onClickAndroidBack", "onClickWindowMask", "SplashScreenCtrl.onClickBtnClose", "CityTableSelectPanelCtrl.onClickBtnClose", "PokerRoomPanelCtrl.onClickBtnCheck", "PokerRoomPanelCtrl.onClickBtnCall",
		"PokerRoomPanelCtrl.onClickBtnRaise", "PokerRoomPanelCtrl.onClickBtnFold", "PokerRoomPanelCtrl.onClickBtnAllIn",
	};

	/// <summary>Objects that lie inside another field's object, so they hide with it, or inside a row of their own.</summary>
	private static readonly Dictionary<string, string> inside = new Dictionary<string, string> {
		{ "BusyLoaderCtrl.Msg", "Container" }, { "AvatarWindowCtrl.Gravatar", "GravatarOption" }, { "AvatarWindowCtrl.BtnConfirm", "GravatarOption" },
		{ "SeatItemCtrl.ChipThumb", "Chips" }, { "SeatItemCtrl.ChipCash", "Chips" }, { "SeatItemCtrl.BtnGift", "PopUp" },
		{ "SeatItemCtrl.BtnProfile", "PopUp" }, { "SeatItemCtrl.BtnMessage", "PopUp" }, { "PokerRoomPanelCtrl.PotSize", "ChipsPanel" },
		{ "PokerRoomPanelCtrl.Chip", "ChipsPanel" }, { "PokerRoomPanelCtrl.SliderLabel", "RaiseSlider" },
		{ "PokerRoomPanelCtrl.RaisePlus", "RaiseSlider" }, { "PokerRoomPanelCtrl.RaiseMinus", "RaiseSlider" },
		{ "ProfileWidgetCtrl.EditName", "BtnEditName" },
		{ "PromoWidgetCtrl.InputReferralCode", "Form" }, { "PromoWidgetCtrl.BtnSubmitCode", "Form" }, { "NotificationItemCtrl.BtnAction", "BtnActionLabel" },
		{ "SettingsWidgetCtrl.BtnSound", "Sound" }, { "SettingsWidgetCtrl.BtnMusic", "Music" }, { "SettingsWidgetCtrl.BtnVibrate", "Vibrate" },
		{ "SettingsWidgetCtrl.BtnPushNotify", "PushNotify" },
	};

	/// <summary>The rows of the friends list share one class; each row template has only its own buttons.</summary>
	private static readonly Dictionary<string, string[]> rowButtons = new Dictionary<string, string[]> {
		{ "FriendItem", new[] { "onClickBtnDelete", "onClickBtnGift", "onClickUserAvatar" } },
		{ "InviteItem", new[] { "onClickBtnAccept", "onClickBtnReject", "onClickUserAvatar" } },
		{ "GiftItem", new[] { "onClickBtnOpen", "onClickUserAvatar" } },
	};

	/// <summary>Button labels of the poker move templates, which the room recognises by their text.</summary>
	private static readonly Dictionary<string, string> moveLabels = new Dictionary<string, string> {
		{ "BtnCheck", "Check" }, { "BtnCall", "Call" }, { "BtnRaise", "Raise" }, { "BtnFold", "Fold" }, { "BtnAllIn", "All-In" },
	};

	private static Transform prefabs;
	private static Dictionary<string, GameObject> templates;
	private static WindowManager windowManager;

	/// <summary>Registers the scene with the engine stand-in (so LoadLevel rebuilds it) and builds it.</summary>
	public static void Start()
	{
		Player.SceneBuilder = Build;
		Build();
	}

	public static void Build()
	{
		GameObject holder = new GameObject("Prefabs");
		holder.SetActive(false);
		prefabs = holder.transform;
		templates = new Dictionary<string, GameObject>();
		GameObject windows = Root("WindowManager", typeof(WindowManager));
		windowManager = windows.GetComponent<WindowManager>();
		GameObject[] roots = {
			Root("UIController", typeof(UIController)),
			windows,
			Root("SoundController", typeof(SoundController)),
			Root("CommBridge", typeof(CommBridge), typeof(CommBridgeReceiver)),
			Root("Main", typeof(Main)),
		};
		Main main = roots[4].GetComponent<Main>();
		roots[3].GetComponent<CommBridge>().FBRoot.AddComponent(typeof(Facebook.FacebookSignIn));
		main.atlasManager.AtlasMaterial = new Material();
		foreach (GameObject root in roots) root.SetActive(true);
		__Config.api_path = Server + "/api";
		__Config.media_path = Server + "/media";
		__Config.bootloader_path = Server + "/boot";
		// The picture services of e-mail and Facebook avatars can't be had: their pictures come from the server stand-in.
		Player.Hosts["secure.gravatar.com"] = Server + "/media/gravatar";
		Player.Hosts["graph.facebook.com"] = Server + "/media/facebook";
	}

	private static GameObject Root(string name, params Type[] types)
	{
		GameObject root = new GameObject(name);
		root.SetActive(false);
		foreach (Type type in types) Add(root, type);
		return root;
	}

	/// <summary>Adds a component with its companions; a game class gets its fields filled and its buttons routed.</summary>
	private static Component Add(GameObject go, Type type)
	{
		Component component = go.GetComponent(type) ?? go.AddComponent(type);
		foreach (Type companion in Companions(type)) Add(go, companion);
		if (type.Assembly == game)
		{
			Wire(component);
			Route(component);
			foreach (KeyValuePair<string, string> place in inside)
				if (place.Key.StartsWith(type.Name + "."))
				{
					Transform holder = go.transform.Find(place.Value) ?? Child(go, place.Value, null, "").transform;
					go.transform.Find(place.Key.Substring(type.Name.Length + 1)).parent = holder;
					// Each switch of the settings has its icon beside it.
					if (type == typeof(SettingsWidgetCtrl)) Child(holder.gameObject, "Icon", typeof(UISprite), "");
				}
		}
		return component;
	}

	/// <summary>The components a class needs beside it on its object.</summary>
	private static Type[] Companions(Type type)
	{
		if (typeof(ClosableWindowCtrl).IsAssignableFrom(type) || type == typeof(NotificationPanelCtrl) || type == typeof(PlayerChatPanelCtrl)) return new[] { typeof(UIPanel) };
		if (type == typeof(ThumbCtrl)) return new[] { typeof(UITexture) };
		if (type == typeof(DataListCtrl)) return new[] { typeof(UITable) };
		if (type == typeof(TabsWidgetCtrl) || type == typeof(CityTableItemCtrl) || type == typeof(CardCtrl) || type == typeof(SeatItemCtrl)) return new[] { typeof(UIWidget) };
		if (type == typeof(TabsWidgetTabCtrl)) return new[] { typeof(UIWidget), typeof(ToggleButtonCtrl) };
		if (type == typeof(CitySceneItemCtrl) || type == typeof(CityBackgroundCtrl) || type == typeof(SceneCarItemCtrl)) return new[] { typeof(ThumbCtrl) };
		if (type == typeof(ChatPackItemCtrl)) return new[] { typeof(UILabel) };
		if (type == typeof(FreeChipsButtonCtrl)) return new[] { typeof(UIButton) };
		if (type == typeof(DebugConsoleChkSettingItemCtrl)) return new[] { typeof(UIToggle) };
		return Type.EmptyTypes;
	}

	/// <summary>Components an object gets from its name.</summary>
	private static Type[] ByName(string name, bool plain)
	{
		if (name.EndsWith("List") || name == "DataList" || name.EndsWith("Table")) return new[] { typeof(DataListCtrl) };
		if (name.StartsWith("ScrollView")) return new[] { typeof(UIPanel), typeof(UIScrollView) };
		if (name.EndsWith("Slider")) return new[] { typeof(UISlider) };
		if (name.StartsWith("Cb")) return new[] { typeof(UIToggle) };
		if (name.StartsWith("Txt")) return new[] { typeof(UIInput) };
		if (plain && name.StartsWith("Btn")) return new[] { typeof(UIButton), typeof(UISprite) };
		if (plain && (name.EndsWith("Label") || name == "Value")) return new[] { typeof(UILabel) };
		return Type.EmptyTypes;
	}

	/// <summary>Fills the serialized GameObject and component fields of a game class.</summary>
	private static void Wire(Component component)
	{
		Type type = component.GetType();
		foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.DeclaringType.Assembly != game || field.IsDefined(typeof(HideInInspector))
				|| (field.Attributes & FieldAttributes.NotSerialized) != 0) continue;
			bool isObject = field.FieldType == typeof(GameObject);
			if (!isObject && !typeof(Component).IsAssignableFrom(field.FieldType)) continue;
			string key = type.Name + "." + field.Name;
			if (empty.Contains(key) || empty.Contains(component.name + "." + field.Name)) continue;
			GameObject value;
			Type template;
			if (isObject && (templateClasses.TryGetValue(key, out template) || (template = GameClass(field.Name)) != null && ByName(field.Name, true).Length == 0))
				value = Template(field.Name, template);
			else if (key == "UIController.Mask" || key == "PokerRoomPanelCtrl.WinChips" || key == "PokerRoomPanelCtrl.XPUpdate")
				value = Template(field.Name, null);
			else
				value = Child(component.gameObject, field.Name, isObject ? null : field.FieldType, key);
			field.SetValue(component, isObject ? (object) value : value.GetComponent(field.FieldType));
		}

	}

	/// <summary>The game's behaviour class X or XCtrl, if there is one.</summary>
	private static Type GameClass(string name)
	{
		Type type = game.GetType(name) ?? game.GetType(name + "Ctrl");
		return type != null && typeof(MonoBehaviour).IsAssignableFrom(type) ? type : null;
	}

	private static GameObject Child(GameObject parent, string name, Type type, string key)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		if (type != null) Add(child, type);
		foreach (Type byName in ByName(name, type == null)) Add(child, byName);
		Type[] more;
		if (extras.TryGetValue(key, out more)) foreach (Type extra in more) Add(child, extra);
		if (type == null && name.StartsWith("Btn")) Child(child, "Label", typeof(UILabel), "");
		if (key == "PokerRoomPanelCtrl.round_table")
		{
			child.GetComponent<UIWidget>().width = 900;
			child.GetComponent<UIWidget>().height = 500;
		}
		if (key == "ProfileWidgetCtrl.BestHandPanel") Cards(Child(child, "Cards", null, ""));
		if (key == "PokerHandItemCtrl.Cards") Cards(child);
		return child;
	}

	private static void Cards(GameObject parent)
	{
		foreach (string card in cardNames) Child(parent, card, typeof(ThumbCtrl), "");
	}

	/// <summary>A template (a prefab): kept under the inactive Prefabs object, so it is never awakened, and instantiated by the game.</summary>
	private static GameObject Template(string name, Type type)
	{
		string key = name + ":" + type;
		GameObject template;
		if (templates.TryGetValue(key, out template)) return template;
		template = new GameObject(name);
		template.transform.parent = prefabs;
		templates[key] = template;
		if (type != null) Add(template, type);
		string label;
		if (moveLabels.TryGetValue(name, out label))
		{
			Child(template, "Label", typeof(UILabel), "").GetComponent<UILabel>().text = label;
			Button(template, template.GetComponent<PokerOptionsBtnCtrl>(), "onClick" + name);
		}
		if (name == "Mask")
		{
			Add(template, typeof(UIPanel));
			Button(template, windowManager, "onClickWindowMask");
		}
		if (name == "WinChips")
		{
			Child(template, "Chip", typeof(ThumbCtrl), "");
			Child(template, "Cash", typeof(UILabel), "");
		}
		if (name == "XPUpdate") Child(template, "XP", typeof(UILabel), "");
		return template;
	}

	/// <summary>
	/// Gives each onClick*/onShow* handler of a game class a button: its own object for onClick, the field object named
	/// after the rest of the name if that is a plain child, else a new child of that name. Sliders and toggles that call
	/// a handler get it as their onChange.
	/// </summary>
	private static void Route(Component component)
	{
		Type type = component.GetType();
		if (type == typeof(PokerOptionsBtnCtrl)) return;
		string[] only = null;
		if (type == typeof(FriendsItemCtrl)) rowButtons.TryGetValue(component.name, out only);
		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
		{
			string name = method.Name;
			if (method.GetParameters().Length > 0 || method.ReturnType != typeof(void) || method.DeclaringType.Assembly != game
				|| !(name.StartsWith("onClick") || name.StartsWith("onShow") || name == "closeAvatarWindow")
				|| notButtons.Contains(name) || notButtons.Contains(type.Name + "." + name) || only != null && !only.Contains(name)) continue;
			string target = name == "onClickCasino" ? "Thumb" : name == "onClickEditAvatar" ? "PhotoFrame" : name == "onClickButton" ? "" : name.StartsWith("onShow") ? name.Substring(6) : name.StartsWith("onClick") ? name.Substring(7) : name;
			GameObject go = component.gameObject;
			if (name == "onClickCheckBox")
			{
				EventDelegate.Set(go.GetComponent<UIToggle>().onChange, new EventDelegate((MonoBehaviour) component, name));
				continue;
			}
			if (target.Length > 0)
			{
				FieldInfo field = type.GetField(target);
				object value = field == null ? null : field.GetValue(component);
				GameObject named = value as GameObject ?? (value is Component ? ((Component) value).gameObject : null);
				go = named != null && named.transform.parent == component.transform ? named : Child(go, target, null, "");
			}
			Button(go, (MonoBehaviour) component, name);
		}
		if (type == typeof(BuyInWindowCtrl)) Change(((BuyInWindowCtrl) component).BuyInSlider, component, "showBuyInSliderValue");
		if (type == typeof(PokerRoomPanelCtrl)) Change(((PokerRoomPanelCtrl) component).RaiseSlider, component, "showRaiseSliderValue");
	}

	private static void Button(GameObject go, MonoBehaviour target, string method)
	{
		UIButton button = go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>();
		button.onClick.Add(new EventDelegate(target, method));
	}

	private static void Change(GameObject slider, Component target, string method)
	{
		slider.GetComponent<UISlider>().onChange.Add(new EventDelegate((MonoBehaviour) target, method));
	}
}
