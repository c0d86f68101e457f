/*
 * Runs the poker table screen. It loads the table's atlases, joins a room, opens a socket to the
 * host the join returns, and draws seats, cards, pot, turn buttons and XP from the room's data.
 * Each socket "room_update" message is checked against the room's event counter and then
 * dispatched by its "a" code. A gap in the counter, or a 15-unit silence seen by a one-second
 * watchdog, triggers a resync that rejoins the room and redraws everything from the room's stored
 * game data. Player choices go out through IO.api, and a seat's shown status changes only when a
 * matching "nm" event arrives. Room data uses "s"-prefixed seat ids, while _seats is keyed by the
 * bare index string.
 */
using UnityEngine;
using Boo.Lang;
using System.Text.RegularExpressions;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class PokerRoomPanelCtrl : MonoEventDispatcher
{
	/// <summary>
	/// Set in Awake and cleared in onLeaveRoom_now.
	/// </summary>
	[NonSerialized]
	public static PokerRoomPanelCtrl instance;
	
	public GameObject SeatItem;
	public GameObject BuyInWindow;
	public GameObject WinChips;
	
	public GameObject BtnCheck;
	public GameObject BtnCall;
	public GameObject BtnRaise;
	public GameObject BtnFold;
	public GameObject BtnAllIn;

	public GameObject PokerOptionsCb;
	public GameObject XPUpdate;
	public GameObject GlowIndicator;
	public TweenRotation GlowTween;
	public GameObject PlayerChatPanel;

	public GameObject TableSeatItem;
	public GameObject RoomInviteWidget;
	
	public GameObject TopBar;
	public GameObject TopLeft;
	public GameObject round_table;
	public GameObject bottom_panel;
	public GameObject StatusLabel;
	public GameObject TableCards;
	public GameObject ChipsPanel;
	public GameObject PotSize;
	public ThumbCtrl Chip;
	public GameObject Card;
	public UITable ButtonList;
	public GameObject RaiseSlider;
	public UILabel SliderLabel;
	private UILabel RaiseBtnLabel;
	public UILabel Level;
	public GameObject ProgressBackground;
	public UISprite XP;
	public GameObject LevelPanel;
	public UILabel NotificationCount;
	public GameObject BtnRejoin;
	public UILabel DealerMessage;

	public ThumbCtrl TableThumb;
	public ThumbCtrl TableBackground;
	public ThumbCtrl TableDealer;

	/// <summary>
	/// Item config of the joined table, loaded in init from "tbid" after its "item:" prefix is
	/// removed; most drawing reads "item_id" and "n" from it.
	/// </summary>
	internal Hashtable _itemConf; /* [Item:t] */
	/// <summary>
	/// Stays null until the join in _init succeeds; the watchdog and several handlers depend on
	/// that.
	/// </summary>
	internal RoomBase _room;
	internal PlayerChatPanelCtrl playerChatPanel;
	private IIOHandler _socket;
	/// <summary>
	/// Seat controls are created lazily by renderSeats and reused on every later render, so a seat
	/// object is never rebuilt for the same index.
	/// </summary>
	private Hashtable _seats = new Hashtable(); /* [e.g.seat_index => SeatItemCtrl] */
	/// <summary>
	/// Decorative seats on the table thumbnail, pushed in seat-index order by renderTable and
	/// reached through _seat_map in animateTableSeat.
	/// </summary>
	private UnityScript.Lang.Array _table_seats = new UnityScript.Lang.Array();
	/// <summary>
	/// Holds each "s"-prefixed seat id's position after rotating the user's seat to slot 0;
	/// renderSeats rewrites it on each render.
	/// </summary>
	private Hashtable _seat_map = new Hashtable(); /* [e.g.s0 => 0] */
	/// <summary>
	/// Face-down hole-card GameObjects dealt by drawCards_other for every seat in the hand;
	/// destroyCards clears them and replaces the array.
	/// </summary>
	private UnityScript.Lang.Array _cards = new UnityScript.Lang.Array();
	/// <summary>
	/// Action buttons for the user's turn; hideOptions destroys them and replaces the array.
	/// </summary>
	private UnityScript.Lang.Array _buttons = new UnityScript.Lang.Array();
	/// <summary>
	/// Chip objects created by giveWinnings that fly from the pot to a winner; destroyWinChips
	/// destroys them.
	/// </summary>
	private UnityScript.Lang.Array _win_chips = new UnityScript.Lang.Array();
	/// <summary>
	/// Together with _min_raise_amount, this sets the raise slider's range, and showPlaying writes
	/// both on the user's turn.
	/// </summary>
	private long _max_raise_amount = 0;
	private long _min_raise_amount = 0;
	/// <summary>
	/// Community cards keyed by their 1-based position (1 to 5) as a boxed int, so updateTableCards
	/// creates only positions not already present.
	/// </summary>
	private Hashtable _table_cards = new Hashtable();
	/// <summary>
	/// The user's "s"-prefixed seat id or null, refreshed on every resync; showWinners compares
	/// winner ids against it.
	/// </summary>
	private string _seat_id;
	/// <summary>
	/// Holds the "poker_options" and "update_xp" objects; a null or missing entry means none
	/// exists, which guards against duplicates.
	/// </summary>
	private Hashtable _go = new Hashtable();
	/// <summary>
	/// The pot size last shown; giveWinnings subtracts each winner's amount from it.
	/// </summary>
	private long _pot_size = 0;
	/// <summary>
	/// Baseline XP for the delta that addXP shows; set in _init and moved forward after each shown
	/// change.
	/// </summary>
	private int user_xp;
	/// <summary>
	/// Time of the last accepted event, in the same units as Main.instance.user.now(); the watchdog
	/// compares it against its 15-unit delay.
	/// </summary>
	private long _last_event_time = 0;
	private string socket_address;
	/// <summary>
	/// Keeps resyncRoomEvents to one outstanding join request; the response callback clears it.
	/// </summary>
	private bool _is_syncing = false;
	/// <summary>
	/// True while showWinners steps through winners, so the watchdog does not resync during the
	/// NHWD pauses between them.
	/// </summary>
	private bool _is_giving_winnings = false;
	
	public override void Awake()
	{
		// Other controls reach this panel through the static instance, so it is set before
		// anything else runs.
		instance = this;
		updateDepth ();
		// The pot, raise slider, rejoin button and dealer message stay hidden until room data
		// arrives to fill them.
		ChipsPanel.SetActive(false);
		RaiseSlider.SetActive(false);
		BtnRejoin.SetActive(false);
		DealerMessage.gameObject.SetActive(false);
	}

	public virtual void init (Hashtable _params)
	{
		// Strips the "item:" prefix so the id can be looked up in Items; a null tbid is passed on
		// unchanged.
		if (_params["tbid"] != null) _params["tbid"] = _params["tbid"].ToString().Replace("item:", string.Empty);

		_itemConf = Items.getItem ((string)_params["tbid"]);

		PlayModeComponentsCtrl.instance.refreshView();

		updateLevel ();

		// Loads the table's own atlas first and, inside its callback, the shared cards-and-chips
		// atlas, so _init runs only after both have loaded.
		Main.instance.atlasManager.preloadAtlasGroupOrItem(new Hash {
			{"item_id", _itemConf["item_id"]},
			{"skip_config_thumbs", 1},
			{"atlas_name", "table_"+_itemConf["item_id"]}
		}, new CallableAction(() => {
			Main.instance.atlasManager.preloadAtlasGroupOrItem(new Hash {
				{"group_names", new UnityScript.Lang.Array(new string[]{"CARDS", "CASINO_CHIPS"})},
				{"atlas_name", "cards_n_chips"}
			}, new CallableAction(() => _init (_params)));
		}));
	}

	public virtual void _init (Hashtable _params)
	{
		// The panel may be destroyed while the atlases load; Unity's overloaded equality makes a
		// destroyed component compare equal to null.
		if (this == null) return;

		setStatus ("Joining room...");

		Main.instance.userStore._updateNpcLevel((string)_itemConf["item_id"]);
		renderTable((string)_itemConf["item_id"]);

		SoundController.instance.stopBackgroundMusic();
		
		// Snapshot of the user's XP, so a later addXP shows only what was gained in this room.
		user_xp = (int) Main.instance.user.stats("xp");
		
		setNotificationCount((int)Main.instance.user.atomic("n"));
		// The matching removal is in onLeaveRoom_now.
		Main.instance.user.addEventListener("ON_ATOMIC_UPDATE", new CallableAction<Hashtable>(onAtomicUpdate));
		
		string tableName = Util.locale(_itemConf, "n");
		setDealerMessage("Welcome to \n [ffff66]"+tableName+"[-]");
		
		// On success the socket is opened before any drawing, so resyncRoomEvents_onResponse runs
		// with both _room and the socket set.
		Main.instance.rooms.join(_params, new CallableAction<RoomBase, Hashtable>(delegate (RoomBase room, Hashtable response) {
			// The join may answer after the user has left the screen.
			if (this == null) {
				return;
			}
			
			if (room != null) {
				// A sleepTimeout of -1 keeps the device screen on while seated; onLeaveRoom_now
				// restores the system setting with -2.
				Screen.sleepTimeout = -1;
				_room = room;
				
				initiateSocket((string)response["host"], () => {
					StartCoroutine (hideStatus());
					resyncRoomEvents_onResponse();
					// A user who has a seat but is not part of the running hand waits for the next
					// deal.
					if (room.isPlaying() && _seat_id != null && !_room.isPlayer(_seat_id)) {
						setDealerMessage("Please wait till next hand...");
					}
				});
			} else {
				// The error replaces "Joining room..." and stays shown.
				string err = (string)response["err"];
				// Error codes map to status messages, and any unknown code falls to the generic
				// message.
				switch (err){
					case "dbue":
						setStatus("You don't have enough chips to join this room");
						break;
						
					case "arb":
						setStatus("All rooms are busy! Please try again after some time");
						break;
						
					default:
						setStatus("Unable to Join the room");
						break;
				}
			}
		}));
		
		// The watchdog starts before the join completes; its null check on _room keeps it idle
		// until then.
		_last_event_time = Main.instance.user.now();
		checkRoomEventTimeout();
	}
	
	private void renderTable(string table_id){
		Hashtable tableItem = Items.getItem((string)table_id);
		// "C.mpc" is the number of seats, and 0 when missing, which draws no table seats.
		int mpc = Util.getInt(tableItem, "C.mpc", 0);
		
		// All three table images share one atlas, which init preloaded under this same name.
		TableThumb.atlas_name = TableBackground.atlas_name = TableDealer.atlas_name = "table_"+_itemConf["item_id"];

		TableThumb.setUrl(Util.getTableImage(tableItem, "th"));
		TableBackground.setUrl(Util.getTableImage(tableItem, "th_bg"));
		TableDealer.setUrl(Util.getTableImage(tableItem, "th_dlr"));

		for (int i = 0; i < mpc; i++)
		{
			TableSeatItemCtrl seatItem = Util.createInstance(TableSeatItem, TableThumb.gameObject).GetComponent<TableSeatItemCtrl>(); 
			// A null seat id means no rotation, so table seats sit in their plain index order.
			Vector3 position = getSeatPosition(tableItem, i, null);
			seatItem.setData(tableItem, i, position);
			_table_seats.Push(seatItem);
		}
	}
	
	private void checkRoomEventTimeout()
	{
		StartCoroutine(_checkRoomEventTimeout());
	}
	
	/// <summary>
	/// Each tick starts a fresh coroutine for the next tick instead of looping, so the chain ends
	/// only when StopAllCoroutines runs in OnDestroy.
	/// </summary>
	private IEnumerator _checkRoomEventTimeout()
	{
		int timeout_delay = 15;
		long now = Main.instance.user.now();
		
		// Example: last event at 100 and now 116 gives 115 < 116, so it resyncs and resets the
		// timestamp, and the next resync can come no sooner than 15 units later.
		if (_room != null && (_last_event_time+timeout_delay)<now && !_is_giving_winnings) {
			_last_event_time = now;
			resyncRoomEvents ();
		}
		
		yield return new WaitForSeconds(1);
		checkRoomEventTimeout ();
	}

	private void initiateSocket(string address, Callback callback)
	{
		if (this == null) return;
		if (address == null) return;
		// The existing socket is reused when it already points at the same host and is connected;
		// the callback still runs.
		if (address == socket_address && _socket != null && _socket.isConnected()) { if (callback != null) callback(); return; }
		
		// The old socket leaves the room and is torn down before the new one is made, so two
		// sockets never feed onRoomUpdateEvent at once.
		if (_socket != null) {
			_socket.leaveRoom();
			_socket.OnDestroy();
			_socket = null;
		}

		socket_address = address;
		
		_socket = new SocketIOHandler();
		_socket.setCallback(new CallableAction<Hashtable>(onRoomUpdateEvent));
		// The callback runs right after the join request is sent, not after the server confirms
		// it.
		_socket.init(socket_address, new CallableAction(() => {
			Debug.Log("Request to join room");
			_socket.joinRoom(new Hash {
				{"us", Main.instance.user.getSig()},
				{"rs",_room.getSig()}
			});
			if (callback != null) callback();
		}));
	}
	
	private void setStatus(string msg)
	{
		// Removes any running fade so that a fade-out started by removeStatus does not fight the
		// new fade-in.
		if (StatusLabel.activeSelf && StatusLabel.GetComponent<TweenAlpha>() != null) DestroyImmediate (StatusLabel.GetComponent<TweenAlpha>());
		StatusLabel.SetActive (true);
		StatusLabel.GetComponent<UILabel>().text = msg;
		// The label fades in from 0 to full alpha over half a second.
		TweenAlpha tween = TweenAlpha.Begin (StatusLabel, .5f, 1);
		tween.method = UITweener.Method.EaseOut;
		tween.delay = 0;
		tween.from = 0;
	}

	private void removeStatus()
	{
		if (StatusLabel.activeSelf) {
			// Fades out over 0.5 s; hideStatus waits the same 0.5 s before deactivating, so the
			// label disappears only once it is invisible.
			TweenAlpha tween = TweenAlpha.Begin (StatusLabel, .5f, 0);
			tween.method = UITweener.Method.EaseOut;
			tween.delay = 0;
			tween.from = 1;
			StartCoroutine(hideStatus ());
		}
	}
	
	/// <summary>
	/// _init calls this directly without a fade, so the status label simply vanishes after half a
	/// second.
	/// </summary>
	private IEnumerator hideStatus()
	{
		yield return new WaitForSeconds(.5f);
		StatusLabel.SetActive (false);
	}
	
	private void updateTableCards(UnityScript.Lang.Array cards, bool doAnimate)
	{
		// The index is 1-based: i becomes 1 before the first card and also serves as the
		// _table_cards key.
		int i = 0;
		CardCtrl card_inst = null;
		foreach (int card_id in cards) {
			i++;
			string key = "C"+card_id;
			
			Hashtable card = (Hashtable)Items.getGroupItem("CARDS", key);
			
			// Only new positions get a card and an animation. Example: a flop of three cards
			// creates positions 1 to 3, and a later list of four reuses those and creates only
			// position 4.
			if (_table_cards[i] == null) {
				card_inst = Util.createInstance (Card, TableCards).GetComponent<CardCtrl>();
				card_inst.init(_itemConf);
				_table_cards[i] = card_inst;
				card_inst.showCard (card, doAnimate);
				if (doAnimate) scaleDealer();
			}
			
			card_inst = _table_cards[i] as CardCtrl;
			
			card_inst.gameObject.name = "TableCard"+i;
			
			Vector3 position = new Vector3();
			
			// Cards sit 75 units apart and are centred on 0, from -150 to 150; a sixth card would
			// keep the default (0,0,0).
			switch (i) {
				case 1:
					position = new Vector3 (-150, 0, 0);
					break;
				case 2:
					position = new Vector3 (-75, 0, 0);
					break;
				case 3:
					position = new Vector3 (0, 0, 0);
					break;
				case 4:
					position = new Vector3 (75, 0, 0);
					break;
				case 5:
					position = new Vector3 (150, 0, 0);
					break;
			}
			
			card_inst.gameObject.transform.localPosition = position;
		}
	}
	
	private void onRoomUpdateEvent(Hashtable response)
	{
		// The work runs in a coroutine because some cases, such as "eoh", wait between steps.
		if ((response["event"] as string) == "room_update") {
			if (this != null) StartCoroutine(_onRoomUpdateEvent ((Hashtable) response["msg"]));
		} else if ((response["event"] as string) == "socket_close") {
			rejoinSocket();
		}
	}

	private void setSmallBigBlinds()
	{
		SeatItemCtrl seat = null;
		Hashtable room_data = _room.getGameData();
		// "sbl" and "bbl" hold "s"-prefixed seat ids; a seat is labelled only if that id is also
		// present under "p" in the game data.
		string small_blind = room_data["sbl"] as string;
		string big_blind = room_data["bbl"] as string;

		if (small_blind != null && Util.getObject(room_data, "p."+small_blind, null) != null) {
			seat = _seats[small_blind.Replace("s", string.Empty)] as SeatItemCtrl;
			seat.setSideInfo("Small Blind");
		}

		if (big_blind != null && Util.getObject(room_data, "p."+big_blind, null) != null) {
			seat = _seats[big_blind.Replace("s", string.Empty)] as SeatItemCtrl;
			seat.setSideInfo("Big Blind");
		}
	}
	
	private void resyncRoomEvents()
	{
		// A request is already pending, so the watchdog and event gaps cannot pile up joins.
		if (_is_syncing) return;
		_is_syncing = true;

		Debug.Log ("resyncRoomEvents");
		// Rejoining with only the room id refreshes the room's stored data, which the redraw below
		// reads.
		Hashtable _params = new Hash {
			{"rmid",_room.room_id}
		};
		Main.instance.rooms.join(_params, new CallableAction<RoomBase, Hashtable>(delegate (RoomBase room, Hashtable response) {
			// Cleared on any response; when no host comes back, nothing is redrawn and the next
			// watchdog tick tries again.
			_is_syncing = false;
			if (response != null && response["host"] != null) {
				initiateSocket ((string)response["host"], delegate() {
					resyncRoomEvents_onResponse ();
				});
			}
		}));
	}

	private void stopAllCoRoutines() 
	{
		StopCoroutine ("showWinners");
		StopCoroutine ("_setCardPosition");
		StopCoroutine ("_animateCards");
	}
	
	private void resyncRoomEvents_onResponse()
	{
		if (this == null) return;
		// All card, seat, pot and turn button visuals are rebuilt from the room's stored game data,
		// so a resync replaces whatever was animating or shown.
		stopAllCoRoutines ();
		_last_event_time = Main.instance.user.now();
		_seat_id = _room.getSeatId();
		destroyCards ();
		hideOptions ();
		renderSeats();
		Hashtable game_data = _room.getGameData();
		// During a hand the background is dimmed to 0.7, and cards and pot are redrawn with no
		// animation.
		if (_room.isPlaying()) {
			drawCards_other(false);
			if (game_data["crds"] != null) {
				// The room data keeps hole cards by seat; the user's own are under the user's seat.
				drawCards_user(_seat_id == null ? null : (game_data["crds"] as Hashtable)[_seat_id] as UnityScript.Lang.Array, false);
				resync_setPlaying_user();
			}
			updateTableCards(game_data["tblcrds"] as UnityScript.Lang.Array, false);
			// "ps" is the pot size and is parsed from its string form.
			updateTableChipsSize(long.Parse(game_data["ps"].ToString()));
			setTableBgLight(.7f, 1f);
		} else {
			setTableBgLight(1f, 1f);
		}
		// Restores each seat's bet chips and status from the move list, which a redraw does not
		// otherwise show.
		evalAndUpdateUserChips ();
		checkBtnRejoin ();
	}
	
	private void resync_setPlaying_user()
	{
		Hashtable game_data = _room.getGameData();
		Hashtable players = game_data["p"] as Hashtable;
		string sid;
		Hashtable player;
		// Every player whose status is "p" gets showPlaying; since showPlaying first stops
		// progress on all seats, only the last such player keeps the timer.
		foreach (object _sid in players.Keys) {
			sid = _sid as string;
			player = players[sid] as Hashtable;
			if ((player["s"] as string) == "p") {
				showPlaying(sid, player["opt"] as Hashtable);
			}
		}
	}
	
	private void evalAndUpdateUserChips()
	{
		Hashtable game_data = _room.getGameData();
		UnityScript.Lang.Array moves = game_data["moves"] as UnityScript.Lang.Array;
		Hashtable sid_moves = new Hashtable();
		Hashtable move;
		// Sums the "c" amounts per seat id. Example: moves for s2 of 10 and then 20 give 30, and
		// seat 2 shows 30 in chips.
		foreach (object _move in moves) {
			move = _move as Hashtable;
			sid_moves[move["sid"]] = Util.getInt(sid_moves, move["sid"] as string, 0) + Util.getInt(move, "c", 0);
		}
		string sid;
		long total_spent;
		foreach (DictionaryEntry kv in sid_moves) {
			sid = kv.Key as string;
			total_spent = long.Parse(kv.Value.ToString());
			SeatItemCtrl seat = _seats[sid.Replace("s", string.Empty)] as SeatItemCtrl;
			// Chips show only for a positive total on an active seat, but the status is set for
			// every seat that has moves.
			if (total_spent > 0 && seat.isSeatActive()) seat.updateChips(total_spent);
			seat.updateStatus(_room.getPlayerStatus(sid));
		}
	}

	private void checkBtnRejoin()
	{
		// The rejoin button shows whenever the room has no seat for the user.
		if (_room.getSeatId() == null) {
			BtnRejoin.SetActive(true);
		} else {
			BtnRejoin.SetActive(false);
		}
	}
	
	private IEnumerator _onRoomUpdateEvent(Hashtable response_data)
	{
		// Example with the room at count 7: event 8 is applied and stored; event 10 triggers a
		// resync for a seated user and is dropped; event 6 is dropped; a second event 7 is applied
		// again.
		if (response_data["evc"] != null) {
			int event_count = UnityScript.Lang.UnityBuiltins.parseInt(response_data["evc"].ToString());
			int room_event_count = (int) _room.stats("evc", 0);
			// A spectator without a seat applies events even after a gap.
			if (event_count > room_event_count+1 && _room.getSeatId () != null) {
				resyncRoomEvents ();
				yield break;
			} else if (event_count < room_event_count) {
				yield break;
			}
			_room._stats["evc"] = event_count;
		}

		// Any accepted event resets the watchdog and rechecks the rejoin button.
		_last_event_time = Main.instance.user.now();
		checkBtnRejoin();
		SeatItemCtrl seat = null;
		switch (response_data["a"] as string){
			case "j":
				SoundController.instance.Play("PLAYER_JOIN");
				// Room seat data is updated before the render, because renderSeats reads from the
				// room.
				_room.onUpdateSeatData(response_data);
				string seat_id = (string) response_data["sid"];
				renderSeats();
				break;
			case "l":
				SoundController.instance.Play("PLAYER_LEAVE");
				_room.onLeaveSeat(response_data);
				renderSeats();
				seat_id = (string) response_data["sid"];
				seat = _seats[seat_id.Replace("s", string.Empty)] as SeatItemCtrl;
				break;
				
			// A new hand stops running card coroutines, replaces the room data, clears old cards,
			// deals face-down cards with animation and resets the pot to 0.
			case "nh":
				stopAllCoRoutines ();
				_room.updateData (response_data["data"] as Hashtable);
				destroyCards();
				drawCards_other(true);
				updateTableChipsSize (0);
				renderSeats();
				SoundController.instance.Play("NEW_HAND");
				break;
				
			case "nhcrd":
				// The user's own hole cards come only with this event; the pre-select options
				// checkbox is offered once they are shown.
				drawCards_user(((Hashtable)response_data["data"])["crds"] as UnityScript.Lang.Array, true);
				createOptionsCb ();
				break;
				
			case "ho":
				UnityEngine.Debug.Log("Hand over");
				break;
				
			case "nr":
				// A new betting round replaces the room data and rebuilds the options checkbox,
				// adds the new table cards and pulls bets into the pot "ps".
				_room.updateData (response_data["data"] as Hashtable);
				renderSeats();
				removeOptions ();
				createOptionsCb ();
				if (response_data["stg"] != null) setDealerMessage("[ffff66]"+response_data["stg"]+"[-]");
				GlowIndicator.gameObject.SetActive (false);
				updateTableCards(response_data["tblcrds"] as UnityScript.Lang.Array, true);
				StartCoroutine(collectChips (response_data["ps"].ToString ()));
				break;
				
			case "p":
				showPlaying((string) response_data["sid"], (Hashtable) response_data["opt"]);
				break;
				
			case "nm":
				// The move's action code and seat id are read from the nested "move" table.
				string action = (response_data["move"] as Hashtable)["a"] as string;
				seat_id = (response_data["move"] as Hashtable)["sid"] as string;
				seat = _seats[seat_id.Replace("s", string.Empty)] as SeatItemCtrl;
				_room.updatePlayerData(seat_id, response_data["pd"] as Hashtable);
				// When the move is the user's own, the pre-select checkbox is rebuilt fresh.
				if (seat_id == _room.getSeatId()) {
					removeOptions();
					createOptionsCb();
				}
				seat.updateStatus(action);
				switch (action) {
					case "ch":
						SoundController.instance.Play("CHECK");
						break;

					case "cl":
						SoundController.instance.Play("CHIPS");
						break;

					case "rs":
						// The raise sound is played through Util.lazyExec under a named key with a
						// 0.1 s delay.
						Util.lazyExec("new_move_sound", 0.1f, new CallableAction(delegate() {
							SoundController.instance.Play("RAISE"); 
						}), this);
						break;

					case "ali":
						SoundController.instance.Play("ALL_IN");
						SoundController.instance.Play("CROWD_OHH");
						break;

					case "fld":
						// A folded seat goes into its wait state.
						seat.setWaitState(true);
						SoundController.instance.Play("CARD_FOLD");
						break;
				}
				hideOptions ();
				_room.onUpdateSeatData (response_data);
				seat.updateUserCash (_room.getSeatInfo(seat_id));
				seat.stopProgress ();
				// Bet chips are shown only for call, raise and all-in, with the amount taken from
				// "c".
				if (new string[] {"cl", "rs", "ali"}.Contains(action)) seat.updateChips (Convert.ToInt64(response_data["c"]));
				break;
				
			case "eoh":
				// The end of a hand replaces the room data and removes all turn controls before
				// the pot collection and reveals.
				_room.updateData (response_data["data"] as Hashtable);
				removeOptions();
				hideOptions();
				Hashtable winners = (Hashtable) response_data["w"];
				Hashtable other_player_cards = (Hashtable) response_data["opcrds"];
				StartCoroutine(collectChips (response_data["ps"].ToString ()));
				// Two seconds pass after pot collection starts before others' cards are revealed.
				yield return new WaitForSeconds(2);

				foreach (string _seat_id in other_player_cards.Keys) {
					// The user's own seat is skipped, since its cards are already face up.
					if (_seat_id != _room.getSeatId()) {
						seat = _seats[_seat_id.Replace("s",string.Empty)] as SeatItemCtrl;
						seat.showCards (other_player_cards[_seat_id] as UnityScript.Lang.Array, true);
					}
				}

				foreach (object _seat_id in _seats.Keys) {
					seat = _seats[_seat_id] as SeatItemCtrl;
					if (seat.isSeatActive())
						seat.updateStatus (string.Empty);
				}

				// A lone winner with no cards revealed also gets a pot collection of their
				// winnings "w".
				if (winners.Count == 1 && other_player_cards.Count == 0) {
					foreach (string _seat_id in winners.Keys) {
						StartCoroutine (collectChips((winners[_seat_id] as Hashtable)["w"].ToString ()));
					}
				}

				// Winners are shown one at a time in a coroutine, so this case ends while the
				// winners are still being shown.
				StartCoroutine (showWinners (winners, other_player_cards));

				//Show rejoin button if user was kicked out due to low cash
				seat_id = _room.getSeatId();
				// "bin" lists seat ids.
				UnityScript.Lang.Array buy_in = (UnityScript.Lang.Array) response_data["bin"];
				if (((IList)buy_in).Contains(seat_id)) BtnRejoin.SetActive(true);

				break;
				
			case "bis":
				seat_id = (string) response_data["sid"];
				seat = _seats[seat_id.Replace("s", string.Empty)] as SeatItemCtrl;
				// Updates the seat's cash from room data after a buy-in event.
				_room.onUpdateSeatData (response_data);
				seat.updateUserCash (_room.getSeatInfo(seat_id));
				break;

			case "ga":
				// Every feed item goes to an open chat panel. A "pc" item also shows its "f.n.m"
				// text as a bubble over the seat found by the user id in "f.n.u".
				if (playerChatPanel != null) playerChatPanel.addToChat(response_data["f"] as Hashtable);
				string feed_type = Util.getStr (response_data, "f.n.a", string.Empty);
				if (feed_type == "pc") {
					seat_id = _room.getSeatId(Util.getStr (response_data, "f.n.u", string.Empty));
					if (seat_id != null) {
						seat = _seats[seat_id.Replace("s", string.Empty)] as SeatItemCtrl;
						seat.setMessage(Util.getStr(response_data, "f.n.m", string.Empty));
					}
				}
				break;

			case "g":
				createGift (response_data);
				break;

			case "npcp":
				// Stops the turn timer on the seat named by "sid".
				string seat_index = (response_data["sid"] as string).Replace("s", string.Empty);
				seat = _seats[seat_index] as SeatItemCtrl;
				seat.stopProgress();
				break;

			case "ko":
				// Only a message is shown; the room is not left here.
				Util.showMessage(new Hash {
					{"msg", "You have been kicked out of the room for being inactive!"},
					{"buttons", "Okay"},
					{"hide_close", true},
					{"no_queue", false},
					{"callback", new CallableAction<int>(delegate(int btn_index) {})}
				});
				break;

			case "re":
				// Choosing Okay leaves the room and returns to table selection.
				Util.showMessage(new Hash {
					{"msg", "There are no players in this room!"},
					{"buttons", "Okay"},
					{"hide_close", true},
					{"no_queue", false},
					{"callback", new CallableAction<int>(delegate(int btn_index) {onLeaveRoom();})}
				});
				break;

			default:
				break;
		}
	}

	public virtual void animateTableSeat(string seat_id, float dist)
	{
		// Nothing happens when the seat id has no mapping yet or no table seat sits at that slot.
		if (_seat_map[seat_id] != null && _table_seats[(int)_seat_map[seat_id]] != null){
		  TableSeatItemCtrl seat = _table_seats[(int)_seat_map[seat_id]] as TableSeatItemCtrl;
		  seat.moveSeatForward(dist);
		}
	}

	private void createOptionsCb()
	{
		string seat_id = _room.getSeatId();

		if (seat_id != null) {
			SeatItemCtrl seat = _seats[seat_id.Replace("s",string.Empty)] as SeatItemCtrl;

			UnityScript.Lang.Array excl_arr = new UnityScript.Lang.Array(new string[] {"fld", "ali"});
			// A user who has folded or gone all in gets no pre-select options.
			bool not_removed = !((IList)excl_arr).Contains(_room.getPlayerStatus(seat_id));

			// The _go entry ensures only one checkbox exists; removeOptions clears it.
			if (seat.isSeatActive() && _room.isPlayer(seat_id) && not_removed && _go["poker_options"] == null) {
				_go["poker_options"] = Util.createInstance(PokerOptionsCb, bottom_panel);
				GameObject go = _go["poker_options"] as GameObject;
				// The checkbox is placed at the fixed local position (-300, 27) in the bottom
				// panel.
				int x = -300;
				Vector3 position = go.transform.localPosition;
				position.x = x;
				go.transform.localPosition = position;
				
				int y = 27;
				Vector3 position_y = go.transform.localPosition;
				position_y.y = y;
				go.transform.localPosition = position_y;
			}
		}
	}

	private void createGift(Hashtable data)
	{
		Hashtable gift = Items.getItem((string)data["gid"]);
		// "f" is the sender's seat id and "toids" lists the receivers' seat ids; each receiver
		// applies the gift with the sender's seat as source.
		string fromSid = (string)data["f"];
		SeatItemCtrl fromSeatCtrl = (SeatItemCtrl)_seats[fromSid.Replace("s", string.Empty)];
		
		foreach (string toSid in (IEnumerable)data["toids"]) {
			SeatItemCtrl toSeatCtrl = (SeatItemCtrl)_seats[toSid.Replace("s", string.Empty)];
			toSeatCtrl.applyGift(gift, fromSeatCtrl);
		}
	}
	
	private IEnumerator showWinners(Hashtable winners, Hashtable other_player_cards)
	{
		UnityScript.Lang.Array winners_list = new UnityScript.Lang.Array();
		foreach (DictionaryEntry entry in winners)
		{
			winners_list.push(new Hash {
				{"sid",entry.Key},
				{"val",entry.Value}
			});
		}

		// Winners are sorted by ascending "scr". Example: scores 3 and 1 show the winner with 1
		// first.
		winners_list.sort( (object a, object b) => {
			int key_a = Convert.ToInt32(((a as Hashtable)["val"] as Hashtable)["scr"]);
			int key_b = Convert.ToInt32(((b as Hashtable)["val"] as Hashtable)["scr"]);
			return key_a - key_b;
		});
		// "NHWD" from game config sets how many seconds each winner is shown.
		int new_hand_wait_duration = (int) long.Parse(Util.getGameConf ("NHWD").ToString());
		
		// Stays true unless the user is among the winners; a winning user's level check is queued
		// with a one-second delay, and otherwise it runs with no delay after all winners.
		bool is_rank = true;
		GlowIndicator.gameObject.SetActive (false);
		setTableBgLight (.6f, .6f);
		removeRotation(other_player_cards);
		_is_giving_winnings = true;
		foreach (Hashtable item in winners_list)
		{
			string seat_id = (string) item["sid"];
			if (seat_id == _seat_id) {
				checkLevel (1);
				is_rank = false;
			}
			// Each winner is shown for the NHWD pause and then reset before the next winner.
			SeatItemCtrl seat = giveWinnings(seat_id, (Hashtable)item["val"]);
			yield return new WaitForSeconds(new_hand_wait_duration);
			seat.resetWinnerState();
		}
		_is_giving_winnings = false;
		setTableBgLight (1f, 1f);
		if (is_rank) checkLevel (0);
	}

	private void checkLevel(float wait_time)
	{
		// Queued under a fixed key; once the user's level check finishes, addXP shows the XP
		// change.
		Util.lazyExec ("checkLevelUpdate", wait_time, new CallableAction(() => Main.instance.user.checkLevelUpdate (new CallableAction(() => addXP()))), this);
	}

	private void removeRotation(Hashtable other_player_cards)
	{
		SeatItemCtrl seat;
		foreach(string _seat_id in other_player_cards.Keys) {
			seat = _seats[_seat_id.Replace("s",string.Empty)] as SeatItemCtrl;
			// Revealed cards on active seats are turned straight again before the winners are
			// shown.
			if (seat.isSeatActive()) seat.straightCards();
		}
	}

	private SeatItemCtrl giveWinnings(string seat_id, Hashtable winning)
	{
		// A missing "w" counts as zero winnings.
		long winning_amt = winning["w"] != null ? Convert.ToInt64(winning["w"]) : 0;
		string _seat_id = seat_id.Replace("s", string.Empty);

		SeatItemCtrl seat = _seats[_seat_id] as SeatItemCtrl;
		string player_name = seat.getUser().name() as string;
		
		SoundController.instance.Play("CROWD_CLAP");
		string msg = "[ffff00]" + player_name + " won $"+winning_amt + "[-]";
		
		//Show hand won item
		Hashtable item;
		string item_name;
		// "h" names the winning hand item; its localized name is added to the message and its
		// "C.vfm" sound is played.
		if (winning["h"] != null) {
			item = Items.getItem((string)winning["h"]);
			item_name = Util.locale(item, "n");
			SoundController.instance.PlayById(Util.getStr(item, "C.vfm", string.Empty), null);
			msg += "\n[00ffff]("+item_name+")[-]";
		}
		
		setDealerMessage(msg);

		// The chip object starts at the pot and uses the denomination image chosen for the amount
		// won.
		GameObject win_chips = Util.createInstance(WinChips, round_table);
		win_chips.transform.position = PotSize.transform.position;
		_win_chips.Push (win_chips);
		string d = Util.getChipDenomination (winning_amt);
		Hashtable chip_item = Items.getGroupItem("CASINO_CHIPS", d) as Hashtable;

		win_chips.transform.Find("Chip").gameObject.GetComponent<ThumbCtrl>().setUrl(Util.getThumb(chip_item));
		win_chips.transform.Find("Cash").gameObject.GetComponent<UILabel>().text = Util.formatCashPostFix(winning_amt);

		// An inactive seat gets the message and chip object, but no chip flight, card highlight or
		// pot change.
		if (seat.isSeatActive()) {
			StartCoroutine(seat.giveWinChips (winning, win_chips));
			UnityScript.Lang.Array winning_crds = winning["crds"] != null ? winning["crds"] as UnityScript.Lang.Array : new UnityScript.Lang.Array();
			if (winning_crds.length > 0) {
				// Each dealt card and each table card is highlighted when its id is in "crds" and
				// dimmed otherwise.
				foreach (GameObject card in _cards) {
					if (((IList)winning_crds).Contains(card.GetComponent<CardCtrl>().card_id)) {
						card.GetComponent<CardCtrl>().revealCard(true);
					} else {
						card.GetComponent<CardCtrl>().revealCard(false);
					}
				}
				foreach (DictionaryEntry card in _table_cards) {
					if (((IList)winning_crds).Contains((card.Value as CardCtrl).card_id)) {
						(card.Value as CardCtrl).revealCard(true);
					} else {
						(card.Value as CardCtrl).revealCard(false);
					}
				}
			}

			// Example: a shown pot of 1000 and a win of 600 leave 400 on the table for the next
			// winner.
			long new_pot_size = _pot_size - winning_amt;
			updateTableChipsSize(new_pot_size);
		}
		return seat;
	}

	public virtual void destroyWinChips()
	{
		foreach (object _chip in _win_chips) {
			UnityEngine.Object.Destroy(_chip as UnityEngine.Object);
		}
	}
	
	private void destroyCards()
	{
		GameObject inst;
		foreach (object _inst in _cards) {
			inst = (GameObject) _inst;
			// DestroyImmediate removes the cards now, so cards created right afterwards in the
			// same frame do not overlap them.
			UnityEngine.Object.DestroyImmediate(inst);
		}
		foreach (DictionaryEntry kv in _table_cards) {
			UnityEngine.Object.DestroyImmediate((kv.Value as CardCtrl).gameObject);
		}

		_cards = new UnityScript.Lang.Array();
		_table_cards = new Hashtable();

		string _seat_id;
		SeatItemCtrl seat;
		foreach (object _seat_id_obj in _seats.Keys) {
			_seat_id = (string) _seat_id_obj;
			seat = _seats[_seat_id] as SeatItemCtrl;
			// Resets each seat's revealed flag so the next hand starts face down.
			seat.setRevealed(false);
		}
	}

	private void drawCards_user (UnityScript.Lang.Array user_cards, bool doAnimate)
	{
		int len = _cards.length;
		float wait_after_animation = 0.2f;
		// The delay lets the other players' deal animation finish first. Example: 6 dealt cards
		// give 0.2 × 6 + 1 = 2.2 s.
		float wait_time_to_update = wait_after_animation*len+1f; // the extra second is to delay if _cards are due to create
		if (!doAnimate) wait_time_to_update = 0;
		Util.lazyExec("drawCards_user", wait_time_to_update, new CallableAction(delegate() {
			if (user_cards != null && user_cards.length>0) {
				SeatItemCtrl seat = getUserSeatItem();
				// Needs the user's seat; an empty or null card list skips the draw.
				seat.showCards(user_cards, doAnimate);
				if (doAnimate) { 
					setTableBgLight(.7f, 1f);
				}
			}
		}), this);
	}
	
	private void drawCards_other (bool doAnimate)
	{
		// Two passes give every player card 1 before anyone gets card 2, which is the order the
		// cards are dealt in.
		foreach (int i in new int[]{1,2}) {
			foreach (object _seat_id in _seats.Keys) {
				string seat_id = (string) _seat_id;
				SeatItemCtrl seat = _seats[seat_id] as SeatItemCtrl;
				// Only active seats that are players in the hand get cards.
				if (seat.isSeatActive() && _room.isPlayer("s"+seat_id)) {
					GameObject card = Util.createInstance(Card, seat.UserCards);
					card.name = "UserCard"+i;
					
					if (i == 1) {
						seat.UserCard1 = card;
					} else {
						seat.UserCard2 = card;
					}
					
					card.GetComponent<CardCtrl>().init(_itemConf);
					int depth = seat.UserCards.GetComponent<UIWidget>().depth;
					// Card 1 sits 2 and card 2 sits 4 above the holder's depth, so the second card
					// draws on top.
					card.GetComponent<CardCtrl>().setDepth (depth + i*2);
					if (doAnimate)
						StartCoroutine(_setCardPosition (card));
					
					_cards.push(card);
				}
			}
		}

		animateCards (doAnimate);

		if (doAnimate) scaleDealer();
	}
	
	/// <summary>
	/// After a short wait the new card is moved to the table's world position, so its tween starts
	/// from the table.
	/// </summary>
	private IEnumerator _setCardPosition(GameObject inst)
	{
		yield return new WaitForSeconds(.01f);
		
		Vector3 pos = round_table.transform.position;
		inst.transform.position = pos;
	}

	public virtual SeatItemCtrl getUserSeatItem()
	{
		// Needs a seat id; calling it with no seat fails on the Replace.
		return _seats[_room.getSeatId().Replace("s", string.Empty)] as SeatItemCtrl;
	}
	
	private void animateCards(bool doAnimate)
	{
		StartCoroutine(_animateCards (doAnimate));
	}
	
	/// <summary>
	/// Animated deals start one tween every 0.2 s with a sound, while non-animated ones start all
	/// tweens in the same frame.
	/// </summary>
	private IEnumerator _animateCards(bool doAnimate)
	{
		int index = 0;
		
		while (index < _cards.length) {
			StartCoroutine(tweenCardPosition (index, doAnimate));
			if (doAnimate) {
				SoundController.instance.Play("DRAW_CARD");
				yield return new WaitForSeconds(.2f);
			}
			index++;
		}
	}
	
	private IEnumerator tweenCardPosition(int index, bool doAnimate)
	{
		float anim_time = .3f;
		GameObject card = _cards[index] as GameObject;
		Vector3 to = new Vector3(), rotate_from = new Vector3();
		Quaternion rotation = Quaternion.identity;

		if (card == null) yield break;
		if (!doAnimate) anim_time = 0;
		// Hole cards fan out: card 1 at -15 tilted 8°, card 2 at +15 tilted 352°. Any other name
		// goes to the origin unrotated.
		switch (card.name) {
			case "UserCard1":
				to = new Vector3(-15, 0, 0);
				rotation.eulerAngles = new Vector3(0, 0, 8);
				rotate_from = new Vector3(0, 0, 0);
				break;
				
			case "UserCard2":
				to = new Vector3(15, 0, 0);
				rotation.eulerAngles = new Vector3(0, 0, 352);
				// Starting at 359.99 instead of 0 makes the tween take the short way to 352.
				rotate_from = new Vector3(0, 0, 359.99f);
				break;
			default:
				break;
		}
		
		TweenPosition tweenPosition = TweenPosition.Begin (card, anim_time, to);
		TweenRotation tweenRotation = TweenRotation.Begin (card, anim_time, rotation);
		tweenRotation.from = rotate_from;
		// The final position is set after the tween so that the cards land exactly even if the
		// tween is cut short, unless a new hand or a resync has destroyed the card meanwhile.
		yield return new WaitForSeconds (anim_time + 0.2f);
		if (card == null) yield break;
		card.transform.localPosition = to;
		card.transform.localRotation = rotation;
	}

	private IEnumerator collectChips(string cash) 
	{
		// Active seats stop their timers and send any shown bet chips toward the pot panel.
		foreach(object _seat_id in _seats.Keys) {
			string seat_id = (string) _seat_id;
			SeatItemCtrl seat = _seats[seat_id] as SeatItemCtrl;
			if (seat.isSeatActive()) {
				seat.stopProgress();
				if (seat.Chips.activeSelf) seat.animateChips (ChipsPanel);
			}
		}
		// The pot label changes only after the 0.8 s chip flight, to the parsed total.
		yield return new WaitForSeconds(.8f);
		updateTableChipsSize (long.Parse(cash));
	}

	private void updateTableChipsSize(long cash)
	{
		// The chip image follows the amount's denomination; _pot_size is kept so that giveWinnings
		// can subtract from it.
		if (!ChipsPanel.activeSelf) ChipsPanel.SetActive(true);
		string d = Util.getChipDenomination (cash);
		Hashtable item = Items.getGroupItem("CASINO_CHIPS", d) as Hashtable;
		Chip.setUrl(Util.getThumb(item));
		
		PotSize.GetComponent<UILabel>().text = Util.formatCashPostFix(cash);
		_pot_size = cash;
		SoundController.instance.Play("DEALER_COLLECT");
	}
	
	private void setRaiseSliderSteps()
	{
		RaiseSlider.GetComponent<UISlider>().sliderValue = 0;
		
		string t_id = _room.info("tbid", string.Empty) as string;
		Hashtable item = Items.getItem(t_id);

		// "mbl" holds two numbers split by "/"; the first is the slider's step size.
		string bet_limits = (item["C"] as Hashtable)["mbl"] as string;
		long big_bet_lmt = long.Parse(bet_limits.Split('/')[0]);
	
		// Example: max 500, min 100 and step 50 give 400 / 50 + 1 = 9 steps, from 100 to 500.
		// Integer division drops any remainder.
		int steps = (int) ((_max_raise_amount-_min_raise_amount)/big_bet_lmt + 1);
		RaiseSlider.GetComponent<UISlider> ().numberOfSteps = steps;
		
		showRaiseSliderValue ();
		
	}
	
	public virtual long getCurrentRaiseSliderValue()
	{
		float raise_slider_val = RaiseSlider.GetComponent<UISlider>().sliderValue;
		float steps = RaiseSlider.GetComponent<UISlider> ().numberOfSteps;
		// Example: value 0.5 with 9 steps gives index round(0.5 × 8) = 4, so the amount is 100 +
		// 50 × 4 = 300.
		int current_step_index = (int) Mathf.Round(raise_slider_val*(steps-1));
		string t_id = _room.info("tbid", string.Empty) as string;
		Hashtable item = Items.getItem(t_id);
		
		string bet_limits = (item["C"] as Hashtable)["mbl"] as string;
		long big_bet_lmt = long.Parse (bet_limits.Split ('/') [0]);
		return _min_raise_amount + big_bet_lmt * current_step_index;
	}
	
	public virtual void showRaiseSliderValue ()
	{
		string text = Util.formatCashPostFix(getCurrentRaiseSliderValue());
		// At the top step the slider reads ALL-IN, and so does the raise button once createButtons
		// has linked it.
		if (getCurrentRaiseSliderValue() == _max_raise_amount) text = "ALL-IN";
		SliderLabel.text = text;
		if (RaiseBtnLabel != null) if (text.IndexOf("ALL-IN") == -1) RaiseBtnLabel.text = "Raise [FFFF00]$"+text + "[-]"; else RaiseBtnLabel.text = "All-In";
	}

	public virtual void onClickRaisePlus()
	{
		var slider = RaiseSlider.GetComponent<UISlider>();
		float current = slider.sliderValue;
		float numberOfSteps = slider.numberOfSteps;
		// The step index is rounded, as in getCurrentRaiseSliderValue: a value on a step boundary
		// can come back from float as just below its step.
		int currentStepIndex = (int) Mathf.Round(current * (numberOfSteps - 1));
		int nextIndex = currentStepIndex + 1;
		if (nextIndex > numberOfSteps - 1) return;
		// Dividing an int by a float gives float division. Example: 9 steps, index 3 becomes 4 / 8
		// = 0.5.
		float newValue = nextIndex / (numberOfSteps - 1);
		slider.sliderValue = newValue;
	}
	
	public virtual void onClickRaiseMinus()
	{
		var slider = RaiseSlider.GetComponent<UISlider>();
		float current = slider.sliderValue;
		float numberOfSteps = slider.numberOfSteps;
		int currentStepIndex = (int) Mathf.Round(current * (numberOfSteps - 1));
		int nextIndex = currentStepIndex - 1;
		// At the bottom step nothing changes.
		if (nextIndex < 0) return;
		float newValue = nextIndex / (numberOfSteps - 1);
		slider.sliderValue = newValue;
	}

	public virtual void onLeaveRoom()
	{
		onLeaveRoom_now(null);
		// Leaves first and then opens table selection for the city saved in LocalStore.
		UIController.instance.loadCityTableSelectPanel(LocalStore.getValue("city"));
	}

	public virtual void onLeaveRoom_now(ICallable callback)
	{
		if (GiftWindowCtrl.instance != null) ((ClosableWindowCtrl)GiftWindowCtrl.instance).close();
		if (Main.instance != null) {
			// Ends the atomic-update subscription made in _init.
			Main.instance.user.removeEventListener("ON_ATOMIC_UPDATE", new CallableAction<Hashtable>(onAtomicUpdate));
			if (_room != null) {
				Hashtable _params = new Hashtable {
					{"rs", _room.getSig()},
					{"us", Main.instance.user.getSig()},
				};
				
				IO.api("rooms/leave", _params, delegate(Hashtable response) {
					// The callback runs only after the leave request answers, and never when no
					// room was joined.
					if (callback != null) callback.Call(new object[0]);
				}, new Hash());
			}
		}
		if (_socket != null) {
			_socket.leaveRoom();	
			_socket.OnDestroy();
			_socket = null;
		}
		// A sleepTimeout of -2 returns the screen timeout to the system setting.
		Screen.sleepTimeout = -2;
		instance = null;
	}

	private void moveGlowIndicator(SeatItemCtrl seat)
	{
		// After the first turn the glow slides to the next seat over one second and restarts its
		// rotation; the first time it appears on the seat at once.
		if (GlowIndicator.gameObject.activeSelf) {
			TweenPosition tp = TweenPosition.Begin (GlowIndicator.gameObject, 1, seat.gameObject.transform.localPosition);
			tp.method = UITweener.Method.EaseInOut;
			GlowTween.ResetToBeginning ();
		} else {
			GlowIndicator.gameObject.SetActive(true);
			GlowIndicator.gameObject.transform.localPosition = seat.gameObject.transform.localPosition;
		}
	}
	
	private void resetPlaying()
	{
		string _seat_id;
		SeatItemCtrl seat;
		foreach (object sid in _seats.Keys) {
			_seat_id = (string) sid;
			seat = _seats[_seat_id] as SeatItemCtrl;
			if (seat.isSeatActive()) seat.stopProgress ();
		}
	}
	
	public virtual void showPlaying(string seat_id, Hashtable options)
	{
		resetPlaying ();
		Hashtable seat_info = _room.getSeatInfo(seat_id);
		string player_id = (string) seat_info["u"];
		string myUserId = Main.instance.user.user_id;
		SeatItemCtrl seat = _seats[seat_id.Replace("s", string.Empty)] as SeatItemCtrl;
		long time_now = Main.instance.user.now();
		long op_start_time = long.Parse(options["ts"].ToString());
		int op_wait_dur = UnityScript.Lang.UnityBuiltins.parseInt(Util.getGameConf ("PWD").ToString());
		
		// Holds the time already spent on the turn. Example: start 100, now 110 and "PWD" 20 give
		// a progress value of 0.5.
		long op_wait_remain = (time_now-op_start_time);
		float value = (op_wait_remain*1f)/op_wait_dur;
		seat.showProgress(value);
		moveGlowIndicator(seat);
		// Only the user's own turn gets buttons; for anyone else the user's buttons are removed.
		if (player_id == myUserId) { 
			string action = options["a"] as string;
			if (_room != null) {
				string t_id = _room.info("tbid", string.Empty) as string;
				Hashtable item = Items.getItem(t_id);
				string bet_limits = (item["C"] as Hashtable)["mbl"] as string;
				long big_bet_lmt = long.Parse (bet_limits.Split ('/') [0]);
				switch (action) {
					// On a check turn the minimum raise is the second "mbl" number, and the slider
					// is set up only if "mra" reaches it.
					case "ch":
						_max_raise_amount = Convert.ToInt64(options["mra"]);
						_min_raise_amount = long.Parse (bet_limits.Split ('/') [1]);
		
						if (_max_raise_amount >= _min_raise_amount)
							setRaiseSliderSteps();
						break;
						
					// On a call turn the minimum raise is the call amount "c" plus one step.
					// Example: call 40 with step 50 gives 90.
					case "cl":
						_max_raise_amount = Convert.ToInt64(options["mra"]);
						_min_raise_amount = Convert.ToInt64(options["c"]);
						_min_raise_amount += big_bet_lmt;
						setRaiseSliderSteps();
						break;

					case "ali":
						break;

				}
				// A pre-selected option acts at once instead of showing buttons. "ch" checks, or
				// calls when the call is no more than the second "mbl" number; "cla" calls or goes
				// all in; "fld" always folds.
				bool do_action = true;
				if (_go["poker_options"] != null) {
					string option = (_go["poker_options"] as GameObject).GetComponent<PokerOptionsCbCtrl>().getOption();
					switch (option) {
						case "ch":
							if (action == "ch") {
								onClickBtnCheck();
								do_action = false;
							} else if (action == "cl") {
								long call_amt = Convert.ToInt64(options["c"]);
								if (call_amt <= long.Parse (bet_limits.Split ('/') [1])) {
									onClickBtnCall();
									do_action = false;
								}
							}
							break;
							
						case "cla":
							if (action == "cl") {
								onClickBtnCall();
								do_action = false;
							} else if (action == "ali") {
								onClickBtnAllIn();
								do_action = false;
							}
							break;
							
						case "fld":
							onClickBtnFold();
							do_action = false;
							break;
							
						default:
							break;
					}
					// The checkbox is used once per turn, whether or not its option fired.
					removeOptions();
				}
				if (do_action) {
					Util.vibrateDevice();
					createButtons(options);
				}
			}
		} else {
			hideOptions();
		}
	}
	
	public virtual void createButtons(Hashtable options)
	{
		SoundController.instance.Play("PLAYER_MOVE");

		string action = options["a"] as string;
		// The raise slider appears only for check and call turns.
		if (new string[] {"ch", "cl"}.Contains(action)) RaiseSlider.SetActive(true);
		
		// Button sets by turn type; "chali" swaps raise for all-in.
		Hash buttons_by_type = new Hash {
			{"ch",new GameObject[]{BtnFold, BtnCheck, BtnRaise}},
			{"chali",new GameObject[]{BtnFold, BtnCheck, BtnAllIn}},
			{"cl",new GameObject[]{BtnFold, BtnCall, BtnRaise}},
			{"ali",new GameObject[]{BtnFold, BtnAllIn}}
		};
		
		foreach (GameObject btn_res in (GameObject[]) buttons_by_type[action]) {
			GameObject inst = Util.createInstance(btn_res, ButtonList.gameObject);
			GameObject label = inst.transform.Find("Label").gameObject;
			
			// Buttons are recognised by their prefab label text. Call gets the amount, and Raise
			// is kept so the slider can update its text.
			if (label.GetComponent<UILabel>().text == "Call")
				label.GetComponent<UILabel>().text = "Call [FFFF00]$" + Util.formatCashPostFix(Convert.ToInt64(options["c"])) + "[-]";
			else if (label.GetComponent<UILabel>().text == "Raise") {
				RaiseBtnLabel = label.GetComponent<UILabel>();
				showRaiseSliderValue ();
			}
			
			_buttons.push (inst);
		}
		// Lays out the new buttons in the list.
		ButtonList.Reposition();
	}
	
	public virtual void hideOptions()
	{
		// Both the slider and the buttons go; DestroyImmediate frees the list before a new set is
		// created.
		RaiseSlider.SetActive(false);
		GameObject inst;
		foreach(object obj in _buttons){
			inst = obj as GameObject;
			UnityEngine.Object.DestroyImmediate(inst);
		}
		_buttons = new UnityScript.Lang.Array();
	}
	
	public virtual void playerActivity(Hashtable act)
	{
		// The local timer and buttons are removed before the request is sent; its response is
		// ignored.
		string _seat_id = (act["sid"] as string).Replace("s", string.Empty);
		SeatItemCtrl seat = _seats[_seat_id] as SeatItemCtrl;
		seat.stopProgress ();
		hideOptions ();
		IO.api("rooms/player_move", act, delegate(Hashtable response) {
		}, new Hash());
	}

	public virtual void renderSeats ()
	{
		string t_id = _room.info("tbid", string.Empty) as string;
		Hashtable item = Items.getItem(t_id);
		int mpc = Util.getInt(item, "C.mpc", 0);
		// The offset is the user's seat index, used to rotate the layout so the user's seat comes
		// first.
		int offset = 0;
		
		string seat_id = _room.getSeatId();
		if (seat_id != null) {
			seat_id = seat_id.Replace("s", string.Empty);
			offset = UnityScript.Lang.UnityBuiltins.parseInt(seat_id);
		}

		for (int i = 0; i < mpc; i++)
		{
			if (_seats[i.ToString()] == null) {
				GameObject inst = Util.createInstance(SeatItem, round_table);
				_seats[i.ToString()] = inst.GetComponent<SeatItemCtrl>();
			}
			SeatItemCtrl seat = _seats[i.ToString()] as SeatItemCtrl;

			Vector3 position = getSeatPosition(item, i, seat_id);	

			// Seats in the upper half and right half flip their chip and pop-up sides toward the
			// table.
			if (position.y > 0) seat.reverseChipsPosition();
			if (position.x > 0) seat.reversePopUpPosition();

			seat.transform.localPosition = position;
			// Example with 9 seats and the user at s3: s3 maps to 0 and s5 to 2.
			_seat_map["s"+i] = (int) Util.getModulus((i - offset), mpc);

			seat.setData("s"+i, _room);
		}
		// Blinds are labelled after every seat has its data.
		setSmallBigBlinds();
	}
	
	private Vector3 getSeatPosition(Hashtable tableConf, int seat_index, string seat_id)
	{
		// A null seat id means no rotation.
		if (seat_id == null) seat_id = "0";
		int mpc = Util.getInt(tableConf, "C.mpc", 0);
		float angle = 36;
		// Offset angle that rotates the layout by the user's seat index.
		float o = angle*UnityScript.Lang.UnityBuiltins.parseInt(seat_id);
		// The table's half-width and half-height, each reduced by 50, are the radii the seats are
		// laid out on.
		float tw = round_table.GetComponent<UIWidget>().width; tw-=100;
		float rx = tw/2;
		float th = round_table.GetComponent<UIWidget>().height; th-=100;
		float ry = th/2;
		
		float x;
		float y;
		float follow;

		float w = SeatItem.GetComponent<UIWidget>().width;
		float h = SeatItem.GetComponent<UIWidget>().height;
		
		// How far a seat may stick out past the inner limit in the push step below.
		float dist_fol = 30;
		
		// 36deg for every seat, rotated so that the user's own seat comes first
		float pos_angle = (270 - angle * seat_index + o);
		
		// Seats more than half the table away are turned one more slot, or more with fewer seats,
		// so the free space lies opposite the user. Example: 9 seats, user 0, seat 8 goes from
		// -18° to -54°, 36° from the user, as seat 1 is at 234°.
		if (Mathf.Abs(seat_index - UnityScript.Lang.UnityBuiltins.parseInt(seat_id)) > mpc/2) {
			if ((seat_index - UnityScript.Lang.UnityBuiltins.parseInt(seat_id)) > 0) {
				pos_angle -= angle*(1+(9-mpc));
			} else {
				pos_angle += angle*(1+(9-mpc));
			}
		}

		//Calculate distance of seat from center
		//Find the region of the cirlce where the angle lies, take the outer most tangent and calculate the distance
		int region = Util.getRegion(pos_angle, th, tw); // calculate the angle b/w major 4 axis
		// Places the point on the rectangle's edge along the angle: on the vertical side for
		// region 0, on the horizontal side for region 1.
		switch (region) {
			case 0:
				x = rx;
				y = Mathf.Abs(rx * Mathf.Tan(pos_angle * Mathf.Deg2Rad));
				break;
			case 1:
				x = Mathf.Abs(ry / Mathf.Tan(pos_angle * Mathf.Deg2Rad));
				y = ry;
				break;
			default:
				x = 0; y = 0;
				break;
		}

		int quadrant = Util.getQuadrant(pos_angle); // quadrant of the circle
		// Quadrants 2 to 4 flip the signs, since the edge values above are absolute.
		switch (quadrant) {
			case 2:
				x*=-1;
				break;
			case 3:
				x*=-1;
				y*=-1;
				break;
			case 4:
				y*=-1;
				break;
		}		

		// Now the seats can overflow because they are outside/next to the circle, this code brings them back inside circle,
		// and then pushes them 
		float dist = rx - ry;
		
		// Past the straight middle part, the point is placed where the ray y = x·tan θ meets a
		// circle of radius ry centred at (±dist, 0). That comes from solving x²·sec²θ − 2·dist·x +
		// dist² − ry² = 0, so the ends are rounded.
		if (Mathf.Abs(x) > dist) {
			if (x < 0) dist *= -1;
			float a = Mathf.Pow (1/Mathf.Cos(pos_angle * Mathf.Deg2Rad), 2);
			float b = -2*dist;
			float c = Mathf.Pow (dist, 2) - Mathf.Pow(ry, 2);
			float disc = Mathf.Pow(b, 2) - 4*a*c;
			float t1 = (-1*b + Mathf.Sqrt(disc)) / (2*a);
			float t2 = (-1*b - Mathf.Sqrt(disc)) / (2*a);
			float _x = t1;
			// Keeps the root on the same side as the original x.
			if (Mathf.Sign(_x) != Mathf.Sign(x)) _x = t2;
			x = _x;
			y = x * Mathf.Tan(pos_angle * Mathf.Deg2Rad);
		}

		//Distance to push the seat items
		if (Mathf.Abs(x) > rx - w / 2) {
			follow = Mathf.Abs(x) - (rx - w / 2) - dist_fol;
			if (x > 0) x -= follow; else if (x < 0) x += follow;
		}
		
		if (Mathf.Abs(y) > ry - h / 2) {
			follow = Mathf.Abs(y) - (ry - h / 2) - dist_fol;
			if (y > 0) y -= follow; else if (y < 0) y += follow;
		}

		return new Vector3(x, y, 0);
		
	}

	public virtual void onClickBtnBack()
	{
		Hashtable Params = new Hash {
			{"msg","Are you sure you want to leave the room?"},
			{"buttons","No | Yes"},
			{"hide_close", true},
			{"callback", new CallableAction<int>(delegate(int btn_index) {
				// Button index 1 is "Yes", the second label in "No | Yes".
				switch(btn_index) {
					case 1:
					{
						this.onLeaveRoom();
						break;
					}
				}
			})}
		};
		Util.showMessage(Params);
	}
	
	public virtual void onClickBtnCheck()
	{
		string seat_id = _room.getSeatId();
		Hashtable Params = new Hash ();
		// Each button sends its action code "e" with the room id and the user's seat id; the new
		// state comes back as an "nm" event.
		Params ["e"] = "ch";
		Params ["rid"] = _room.room_id;
		Params ["sid"] = seat_id;
		playerActivity(Params);
	}
	
	public virtual void onClickBtnFold()
	{
		string seat_id = _room.getSeatId();
		Hashtable Params = new Hash ();
		Params ["e"] = "fld";
		Params ["rid"] = _room.room_id;
		Params ["sid"] = seat_id;
		playerActivity(Params);
	}
	
	public virtual void onClickBtnCall()
	{
		string seat_id = (string) _room.getSeatId();
		Hashtable Params = new Hash ();
		Params ["e"] = "cl";
		Params ["rid"] = _room.room_id;
		Params ["sid"] = seat_id;
		playerActivity(Params);
	}

	public virtual void onClickBtnRaise()
	{
		string seat_id = _room.getSeatId();
		long cash = getCurrentRaiseSliderValue();
		Hash Params = new Hash ();
		Params ["e"] = "rs";
		Params ["rid"] = _room.room_id;
		Params ["sid"] = seat_id;
		// The raise amount comes from the slider position and is sent as a string.
		Params ["c"] = cash.ToString();
		playerActivity(Params);
	}
	
	public virtual void onClickBtnAllIn()
	{
		string seat_id = _room.getSeatId();
		Hash Params = new Hash ();
		Params ["e"] = "ali";
		Params ["rid"] = _room.room_id;
		Params ["sid"] = seat_id;
		playerActivity(Params);
	}

	public virtual void onClickOption(Hashtable _params, PokerOptionsCtrl target)
	{
		// Maps option words to the same handlers as the buttons; unknown words do nothing.
		switch (_params["action"] as string) {
		case "check":
			onClickBtnCheck();
			break;
		case "fold":
			onClickBtnFold();
			break;
		case "call":
			onClickBtnCall();
			break;
		case "raise":
			onClickBtnRaise();
			break;
		case "allin":
			onClickBtnAllIn();
			break;
		default:
			break;
		}
	}

	private void removeOptions() 
	{
		if (_go["poker_options"] != null) {
			// Destroy runs at the end of the frame, so the entry is set to null at once to let a
			// new checkbox be made right away.
			UnityEngine.Object.Destroy(_go["poker_options"] as UnityEngine.Object);
			_go["poker_options"] = null;
		}
	}

	public virtual void addXP()
	{
		int new_xp = (int) Main.instance.user.stats("xp");
		
		// Example: the snapshot at 120 and current XP at 150 show "+30", and the snapshot becomes
		// 150; no change shows nothing.
		int xp_step = new_xp - user_xp;
		if (xp_step != 0) {
			
			GameObject inst = Util.createInstance(XPUpdate, gameObject);
			_go["update_xp"] = inst;
			string update_text = string.Empty;
			if (xp_step > 0) update_text = "+" + xp_step; else update_text = xp_step.ToString();
			
			inst.transform.Find("XP").gameObject.GetComponent<UILabel>().text = update_text;
			animateXP (inst);
			user_xp = new_xp;
		}
	}
	
	public virtual void animateXP(GameObject inst)
	{
		float time = 1.5f;
		float delay = 0;
		Vector3 from = new Vector3 (0, -220, 0);
		// Sums the local positions of the nested panels to place the XP bar in this panel's space;
		// from there the chain goes hideXP, removeXP, then updateLevel.
		Vector3 to = TopBar.transform.localPosition;
		to += TopLeft.transform.localPosition;
		to += LevelPanel.transform.localPosition;
		to += ProgressBackground.transform.localPosition;
		TweenPosition tween = TweenPosition.Begin (inst, time, to);
		tween.from = from;
		tween.delay = delay;
		EventDelegate ed = new EventDelegate ();
		ed.target = this;
		ed.methodName = "hideXP";
		EventDelegate.Set (tween.onFinished, ed);
	}
	
	public virtual void hideXP()
	{
		float time = .5f;
		// Fades out from the current alpha, then removeXP runs.
		TweenAlpha tween = TweenAlpha.Begin (_go["update_xp"] as GameObject, time, 0);
		tween.method = UITweener.Method.EaseOut;
		tween.delay = 0;
		tween.SetStartToCurrentValue();
		
		EventDelegate ed = new EventDelegate ();
		ed.target = this;
		ed.methodName = "removeXP";
		EventDelegate.Set (tween.onFinished, ed);
	}
	
	public virtual void removeXP ()
	{
		if (_go["update_xp"] != null) {
			UnityEngine.Object.Destroy(_go["update_xp"] as UnityEngine.Object);
			_go.Remove("update_xp");
		}
		// The level and bar are refreshed even when no XP object was present.
		updateLevel ();
	}
	
	public virtual void updateLevel()
	{
		if (Main.instance != null)
		{
			Hashtable level = Items.getGroupItem ("LEVELS", ((int)Main.instance.user.stats("l")).ToString()) as Hashtable;
			Level.text = "Level "+Util.locale (level, "n");
			updateXP ();
		}
	}
	
	public virtual void updateXP ()
	{
		float delay = 0.3f;
		float duration = 1;
		int level = (int) Main.instance.user.stats("l");
		Hashtable current_level_data = Items.getGroupItem ("LEVELS", level.ToString()) as Hashtable;
		Hashtable last_level_data = Items.getGroupItem ("LEVELS", (level-1).ToString()) as Hashtable;
		float previous_level_xp_limit = 0;
		if (last_level_data != null) previous_level_xp_limit = UnityScript.Lang.UnityBuiltins.parseFloat((last_level_data["C"] as Hashtable)["xp"] as string);
		float current_level_xp_limit = UnityScript.Lang.UnityBuiltins.parseFloat((current_level_data["C"] as Hashtable)["xp"] as string);
		float current_xp = Main.instance.user.stats("xp");
		float old_value = XP.gameObject.transform.localScale.x;
		
		// The bar fill within the level. Example: previous limit 100, current limit 199 and XP 150
		// give 50 / 100 = 0.5; below 0 it stays 0.
		float new_value = (current_xp-previous_level_xp_limit)/(current_level_xp_limit-previous_level_xp_limit+1);
		// A full bar is treated as empty, so the second pass after a level-up starts from zero.
		if (old_value == 1) old_value = 0;
		if (new_value < 0) new_value = 0;
		
		Hashtable progress_bar_config = new Hash();
		progress_bar_config["delay"] = delay;
		progress_bar_config["onUpdate"] = "TweenXPFill";
		
		if (old_value <= new_value) {
			// The tween takes as many seconds as the fraction it fills, after a 0.3 s delay.
			duration = new_value - old_value;
			
			progress_bar_config["from"] = old_value;
			progress_bar_config["to"] = new_value;
			progress_bar_config["time"] = duration;
			
			iTween.ValueTo(gameObject, progress_bar_config);
		} else {
			// On a level-up the bar first fills to 1, and then updateXP runs again for the new
			// level.
			duration = 1-old_value;
			
			progress_bar_config["from"] = old_value;
			progress_bar_config["to"] = 1;
			progress_bar_config["time"] = duration;
			progress_bar_config["oncomplete"] = "updateXP";

			iTween.ValueTo(gameObject, progress_bar_config);
		}
	}
	
	/// <summary>
	/// Called by iTween through the "onUpdate" name; the bar is filled by setting its horizontal
	/// scale.
	/// </summary>
	public virtual void TweenXPFill(float val)
	{
		float value = val;
		Vector3 scale = XP.gameObject.transform.localScale;
		scale.x = value;
		XP.gameObject.transform.localScale = scale;
	}

	private void onAtomicUpdate(Hashtable _event)
	{
		// The user object can fire after the panel is destroyed.
		if (this == null) return;
		setNotificationCount ((int)Main.instance.user.atomic("n"));
	}

	public virtual void setNotificationCount (int count)
	{
		// Zero or negative counts hide the badge.
		if (count <= 0) {
			if (NotificationCount.gameObject.activeSelf) NotificationCount.gameObject.SetActive(false);
		} else {
			if (!NotificationCount.gameObject.activeSelf) NotificationCount.gameObject.SetActive(true);
			NotificationCount.text = count.ToString();
		}
	}

	public virtual void onClickNotifications()
	{
		PlayModeComponentsCtrl.instance.showNotifications();
	}

	public virtual void onClickLeaderboard()
	{
		string table_name = Util.locale(_itemConf, "n");
		// Two leaderboard tabs for this table, each using the same widget with a different "s"
		// value.
		WindowManager.instance.showWindow(UIController.instance.ScrollWindowFSWTT, new Hash {
			{"title", table_name},
			{"tabs", new UnityScript.Lang.Array(new Hash[]{
				new Hash{
					{"id","wins"},
					{"label","WINS"},
					{"selected",true},
					{"widgets",new UnityScript.Lang.Array(new Hash[]{
						new Hash{
							{"prefab",UIController.instance.LeaderboardWidget},
							{"options",new Hash {
								{"s","wc_d"},
								{"tbid",_itemConf["item_id"]},
							}},
						}
					})},
				},
				new Hash{
					{"id","winnings"},
					{"label","BEST WINS"},
					{"selected",false},
					{"widgets",new UnityScript.Lang.Array(new Hash[]{
						new Hash{
							{"prefab",UIController.instance.LeaderboardWidget},
							{"options",new Hash {
								{"s","bw_d"},
								{"tbid",_itemConf["item_id"]},
							}},
						}
					})},
				}
			})},
		});
	}

	public virtual void updateDepth()
	{

	}

	private void toggleChat()
	{
		// Toggles the chat: an open panel is destroyed, and a new one opens only once a room is
		// joined.
		if (playerChatPanel != null) {
			UnityEngine.Object.Destroy(playerChatPanel.gameObject);
			playerChatPanel = null;
			return;
		} else if (_room != null) {
			
			Util.updateAppstats("ocbc");
			
			playerChatPanel = Util.createInstance(PlayerChatPanel, gameObject).GetComponent<PlayerChatPanelCtrl>();
			playerChatPanel.init();
		}

	}

	public virtual void onClickBtnChat()
	{
		toggleChat();
	}

	public virtual void rejoinSocket()
	{
		UnityEngine.Debug.Log ("rejoinSocket");
		Hashtable _params = new Hash {
			{"rmid",_room.room_id}
		};
		// Reconnects with no callback, so no redraw follows; the watchdog or the next event gap
		// brings the screen back in sync.
		IO.api("rooms/get_socket_address", _params, delegate(Hashtable response){
			if (response["host"] != null) {
				this.initiateSocket((string) response["host"], null);
			} else {
				Util.showMessage(new Hash {
					{"msg", "Game server not found!"},
					{"buttons", "Leave Room"},
					{"hide_close", true},
					{"callback", new CallableAction<int>(delegate(int btn_index) {
						this.onLeaveRoom();
					})}
				});
			}
		}, new Hash());
	}

	public virtual void onClickBtnScreenshot()
	{
		// The file name uses the current time with every non-alphanumeric character changed to
		// "_".
		string tag = Regex.Replace(DateTime.Now.ToString(), "[^0-9a-zA-Z]", "_");
		string fn = "QuaneTix_"+tag+".png";
		Application.CaptureScreenshot(fn);

		Util.showNotification("Screenshot is saved to Gallery");
		// After one second, every screenshot with the same prefix in persistentDataPath, where
		// Unity writes it on mobile, is moved to the external screenshots folder, which is created
		// first if needed.
		Util.lazyExec("move_screenshot", 1, new CallableAction(() => {
			string newFolder = "/sdcard/QuaneTix/Screenshots/";

			if (!Directory.Exists(newFolder)) {
				Directory.CreateDirectory(newFolder);
			}

			string path = Application.persistentDataPath;
			string fileName;
			string[] files = Directory.GetFiles(path, "QuaneTix*.png");
			for (int i=0; i<files.Length; i++ ) {					
				var y = files[i].Split("/"[0]);
				fileName = y[y.Length - 1].ToString();
				File.Move (files[i], newFolder + fileName);
			}
		}), null);

		SoundController.instance.Play("CAMERA");
	}

	public virtual void onClickBtnPokerHands()
	{
		WindowManager.instance.showWindow(UIController.instance.ScrollWindowFSWT, new Hash {
			{"tabs", new UnityScript.Lang.Array(new Hash[]{
				new Hash{
					{"id","poker_hands"},
					{"label","POKER HANDS"},
					{"selected",true},
					{"widgets",new UnityScript.Lang.Array(new Hash[]{
						new Hash{
							{"prefab",UIController.instance.PokerHandsWidget}
						}
					})},
				}
			})},
		});
	}

	public virtual void onClickBtnInvite()
	{
		WindowManager.instance.showWindow(UIController.instance.ScrollWindowFSWTT, new Hash {
			{"title", "INVITE TO ROOM"},
			{"tabs", new UnityScript.Lang.Array(new Hash[]{
				new Hash{
					{"id","invite"},
					{"label","Your Friends"},
					{"selected",true},
					{"widgets",new UnityScript.Lang.Array(new Hash[]{
						new Hash{
							{"prefab",RoomInviteWidget}
						}
					})},
				}
			})},
		});
	}

	public virtual void onClickBtnRejoin()
	{
		// Opens the buy-in window for this table; its result comes back through buyInFromWindow.
		UIController.instance.showBuyInWindow((string)_itemConf["item_id"]);
	}

	public virtual void setDealerMessage(string msg)
	{
		scaleDealer();
		DealerMessage.gameObject.SetActive(true);
		// The message fades in over 0.2 s, and a named lazyExec fades it out five seconds later.
		TweenAlpha tween = TweenAlpha.Begin(DealerMessage.gameObject, .2f, 1);
		DealerMessage.text = msg;
		Util.lazyExec("setMessage_hide", 5, new CallableAction(delegate() {
			_hideDealerMessage();
		}), this);
	}

	private void _hideDealerMessage()
	{
		TweenAlpha tween = TweenAlpha.Begin(DealerMessage.gameObject, .2f, 0);
	}

	public virtual void OnDestroy ()
	{
		// Stops the watchdog chain along with all other coroutines; the socket is closed in
		// onLeaveRoom_now.
		StopAllCoroutines();
		_socket = null;
	}

	public virtual void setTableBgLight(float val_bg, float val_table)
	{
		// Levels become grey tints. Example: 0.7 gives (int)178.5 = 178 for each channel, fading
		// over 0.5 s.
		Color color = Util.getColor((int)(255*val_bg), (int)(255*val_bg), (int)(255*val_bg), 255);
		TweenColor.Begin(TableBackground.gameObject, .5f, color);

		color = Util.getColor((int)(255*val_table), (int)(255*val_table), (int)(255*val_table), 255);
		TweenColor.Begin(TableThumb.gameObject, .5f, color);
	}

	public virtual void scaleDealer()
	{
		StartCoroutine(_scaleDealer());
	}

	public virtual IEnumerator _scaleDealer()
	{
		// Grows the dealer to 1.1 over 0.2 s, then plays the tween back after 0.5 s.
		float scale = 1.1f;
		var tween = TweenScale.Begin(TableDealer.gameObject, .2f, new Vector3(scale, scale, scale));
		yield return new WaitForSeconds(.5f);
		tween.PlayReverse();
	}

	public virtual void buyInFromWindow(long buyin, ICallable callback)
	{
		Hashtable _params = new Hash {
			{"rmid", _room.room_id},
			{"buyin", buyin}
		};
		// Rejoins with the chosen buy-in and reconnects to the returned host; the callback runs
		// whether or not a host came back.
		Main.instance.rooms.join(_params, new CallableAction<RoomBase, Hashtable>(delegate (RoomBase room, Hashtable response) {
			if (response != null && response["host"] != null) {
				this.initiateSocket ((string)response["host"], null);
			}
			if (callback != null) callback.Call(new object[0]);
		}));
	}
}
