/*
 * Starts the app. Awake prepares config, error tracing and local storage. Start records the shared
 * instance, builds a session id, shows the splash screen and queues init through Util.lazyExec.
 * init chains asynchronous stages (update check, items, store, login), each running in the
 * previous stage's callback while the splash text and progress move forward. After login, a
 * blocked user gets a message that cannot be closed. Other users reach initDone, which opens the
 * last room or the city panel and starts a 20-second sync loop. A 5-second loop watches
 * connectivity, and long pauses, or any pause during startup, reload the scene.
 */
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using Boo.Lang.Runtime;
using Soomla.Store;
using UnityEngine;
using UnityScript.Lang;
using Random = UnityEngine.Random;

// MAIN
[System.Serializable]
public class Main : MonoBehaviour
{
	[System.NonSerialized]
	public static Main instance;

	public UpdateManager updateManager = new UpdateManager();
	public User user = new User();
	public Rooms rooms = new Rooms();
	public IO io = new IO();
	public UserStore userStore = new UserStore();
	public AtlasManager atlasManager = new AtlasManager();
	public PushNotificationHandler pushNotificationHandler = new PushNotificationHandler();
	
	private SplashScreenCtrl _splash_window;
	private string FLURRY_API = "YOUR_FLURRY_API_KEY";
	
	public string session_id;
	/// <summary>
	/// Set only in initDone. A pause that happens before it becomes true reloads the scene on
	/// resume.
	/// </summary>
	public bool _init_done = false;
	/// <summary>
	/// Timestamp recorded when the app pauses, and 0 when no pause is pending. On resume, a
	/// difference above 30 triggers a reload.
	/// </summary>
	private long _last_pause_time;
	private bool _has_connectivity = true;
	/// <summary>
	/// Holds the offline window while it is shown and null otherwise, which stops a second window
	/// from opening.
	/// </summary>
	private ClosableWindowCtrl _connectivity_screen;
	
	/// <summary>
	/// Unity runs Awake before any Start, so config and LocalStore are ready when Start reads and
	/// writes local values.
	/// </summary>
	public virtual void Awake()
	{
		__Config.init();
		ErrorTrace.setup();
		DisableSystemUI.DisableNavUI();
		LocalStore.init();
	}
	
	public virtual void Start ()
	{
        FlurryAgent.Instance.onStartSession(FLURRY_API);
		// This is written on every start, so when no room is stored, initDone opens the city panel
		// with cid 2911.
		LocalStore.setValue("city", new Hash {{"cid", "2911"}});
		
		instance = this;
		// Example: version code 12, timestamp T and random 345 give "12:T_345". The int form of
		// Random.Range excludes 99999999.
		session_id = __Config.version_code.ToString() + ":" + Util.getCurrentTimeStamp() + "_" + Random.Range(0, 99999999);
		showSplash();
		Util.lazyExec ("main_init", 1, new CallableAction(() => {
			init();
		}), null);
	}
	/// <summary>
	/// Each stage runs inside the previous stage's callback. Items load only after checkUpdates
	/// reports back, and login starts only after items are loaded and the store handlers are in
	/// place.
	/// </summary>
	private void init() {
		initSettings();
	    userStore.init();
		rooms.init();

        // CONTROLLERS
        UIController.instance.init();

		// CHECK CONNECTIVITY
		checkConnectivity();
		
		// CHECK CLIENT UPDATE
		updateManager.checkUpdates(new CallableAction(delegate()
		{
			setSplashText("Loading Chips...");
			setSplashProgress(10);

			// ITEMS
			Items.init(new CallableAction(delegate()
			{
				// The handlers are assigned before Initialize, so events raised during store setup
				// already have a receiver.
				StoreEvents.OnSoomlaStoreInitialized = onSoomlaStoreInitialized;
				StoreEvents.OnMarketPurchase = onMarketPurchase;
				StoreEvents.OnMarketPurchaseCancelled = onMarketPurchaseCancelled;

				// SOOMLA
		    	SoomlaStore.Initialize(new MarketAssets());
				SoomlaStore.StartIabServiceInBg();
					
		    	setSplashText("Loading Downtown...");
		    	setSplashProgress(20);
		
				// MODULES
				setSplashText("Loading Casinos...");
				setSplashProgress(50);
                
                // LOGIN
                Login.setCallback(new CallableAction<string>(onLoginCallback));
                // Login reports through the callback set just above, and the flow continues in
                // onLoginCallback.
                Login.init();
			}));
	    }));
	}
	
	
	public virtual void onSoomlaStoreInitialized () {}
	
	/// <summary>
	/// Sends the store's original JSON and signature to the server as sd and sig. Either one is
	/// sent empty when the store's extra data lacks it.
	/// </summary>
	public virtual void onMarketPurchase (Soomla.Store.PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
	{
		string itemId = pvi.ItemId;
		Hashtable itemConf = Items.getItem(itemId);
		
		string signature_data = string.Empty;
		string signature = string.Empty;
		
		if(extra.ContainsKey("originalJson")) signature_data = extra["originalJson"];
		if(extra.ContainsKey("signature")) signature = extra["signature"];
		
		Hashtable postData = new Hash {
			{"sd", signature_data},
			{"sig", signature}
		};

		IO.api("purchase/buy", postData, delegate (Hashtable response) {
			if(object.Equals(response["status"], "s")) {
				// The alert appears only when a positive amount comes back in _ls.c. The message
				// shows the item's OB.dbup.c value as cash, and the received amount only decides
				// whether the alert is shown.
				long receivedAmount = Util.getLong(response, "_ls.c", 0);
				if(receivedAmount > 0) {
					long price = Util.getLong(itemConf, "OB.dbup.c", 0);
					string msg = "You have bought " + Util.locale(itemConf, "n") + " and have received " + Util.formatCash(price) + " Chips";
					
					Util.alert("Market", msg);
				}
			} else {
				Util.alert("Error", "There was a trouble while buying chips. Please try again.");
			}
		}, new Hash());
	}
	public virtual void onMarketPurchaseCancelled (Soomla.Store.PurchasableVirtualItem pvi)
	{
		Util.showNotification("Purchase was cancelled", "chips");
	}
	
	/// <summary>
	/// On first run this stores Volume and Vibrate with a value of 1. Later runs apply the stored
	/// volume to AudioListener, but vibration is only given a default here.
	/// </summary>
	private void initSettings() {
		Hashtable volume_settings = LocalStore.getValue("Volume");
		if(volume_settings != null) AudioListener.volume = RuntimeServices.UnboxSingle(volume_settings["v"]);
		else LocalStore.setValue("Volume", new Hash {
			{"v", 1}
		});

		Hashtable vibration_settings = LocalStore.getValue("Vibrate");
		if(vibration_settings == null) LocalStore.setValue("Vibrate", new Hash {
			{"v", 1}
		});
	}
	/// <summary>
	/// Loads the user from the login session data. On failure the login window opens again. A blk
	/// flag of "1" shows the suspension message; otherwise push registration runs and initDone is
	/// queued.
	/// </summary>
	private void onLoginCallback(string session_data){
		setSplashText("Loading User...");
		setSplashProgress(80);
		Util.showNotification("Please wait...", "gf");
		instance.user.init(session_data, new CallableAction<bool>(delegate(bool status) {
			if(status==true) {
				if(object.Equals(user.info("blk", string.Empty), "1")) {
					showBlockedMessage();
					setSplashText("Error loading user...");
				} else {
					pushNotificationHandler.register();

					setSplashText("Entering Downtown...");
					// New installs skip the welcome-back notice and get the name and avatar
					// windows in initDone instead.
					if(!user.new_install) Util.showNotification("Welcome Back \n [ffff66]" + instance.user.name() + "[-]", "gf");
					setSplashProgress(100);
					
					Util.lazyExec ("init_done", 1, new CallableAction(() => {
						initDone();
					}), null);
				}
		  	} else {
				Login.showLogin(new Hash());
		  	}
		}));
	}


  	/// <summary>
  	/// The message has no close option and shows itself again after any button press, so it stays
  	/// on screen until the app quits.
  	/// </summary>
  	private void showBlockedMessage(){
    	Hashtable options = new Hash {
			{"msg", instance.user.user_id + " - This account has been permanently suspended due to repeated violation of terms of service."},
			{"buttons", "Exit | Contact"},
			{"hide_close", true},
			{"no_queue", false},
			{"no_close", true},
			{"callback", new CallableAction<int>((int btn_index) => {
						if(btn_index == 0) Application.Quit();
						else if(btn_index == 1) {
							// The subject is percent-encoded: %20 is a space and %23 is "#".
							string url = "mailto:" + __Config.DEV_EMAIL + "?subject=dtcasino%20%23" + instance.user.user_id + "%20suspended";
          					Application.OpenURL(url);
						}
						showBlockedMessage();
					})
			}
		};
		Util.showMessage(options);
	 }

	/// <summary>
	/// _init_done is set first, so pauses from here on no longer force a reload just for being
	/// early.
	/// </summary>
	private void initDone() {
		_init_done = true;

		closeSplashScreen(0f);
		
		UIController.instance.loadPlayMode();
		SoundController.instance.loadSoundConf();
			
		if(user.new_install) askForNameAndAvatar();
		
		// PRELOAD LAST TABLE
		if(!object.Equals(user.info("rmid", string.Empty), string.Empty)) {
			RoomBase rm = instance.rooms.getRoomInstance((string) user.info("rmid", string.Empty));
			UIController.instance.loadPokerRoomPanel(new Hash {
				{"rmid", user.info("rmid", string.Empty)},
				{"tbid", rm.info("tbid", string.Empty)}
			});
		} else {
			UIController.instance.loadCityTableSelectPanel(LocalStore.getValue("city"));
		}
			
		// _checkSync waits 20 seconds, calls user/check_sync without error display or retry, and
		// schedules the next round from the response callback.
		checkSync();
		Accounts.checkUpdateUserInfo();
	}
  	
  	private void askForNameAndAvatar() {
		
	    Hash characterOptions = new Hash {
			{"msg", "Welcome to Downtown Vegas! First, choose your identity in the city!"},
			{"buttons", " Continue "},
			{"timeout", 5}
		};
		Util.showCharacterMessage(characterOptions);
		
		WindowManager.instance.showWindow(UIController.instance.AvatarWindow, new Hash {
			{"hide_gravatar", 1}
		});

		WindowManager.instance.showWindow(UIController.instance.NameWindow, new Hash {
			{"re_eval_name", 1}
		});
	}
	  
	private void checkSync() {
		StartCoroutine(_checkSync());
	}
	private IEnumerator _checkSync() {
		yield return new WaitForSeconds(20);
		
		IO.api("user/check_sync", new Hash {}, delegate (Hashtable response) {
			checkSync();
		}, new Hash {
			{"show_err", false},
			{"no_retry", true}
		});
	}
	
	private void showSplash() {
	    ClosableWindowCtrl window = WindowManager.instance.showWindow(UIController.instance.SplashScreen, new Hash {
			{"no_close", true},
			{"no_queue", true}
		});
	    // The splash controller is kept so setSplashText and setSplashProgress can update it. Both
	    // do nothing once it has been closed and set to null.
	    _splash_window = (SplashScreenCtrl) window.GetComponent(typeof(SplashScreenCtrl));
	    setSplashText("Connecting...");
	    setSplashProgress(0);
	}
	public virtual void setSplashText(string msg) {
		if(_splash_window) _splash_window.setText(msg);
	}
	public virtual void setSplashProgress(int val) {
		if(_splash_window) _splash_window.setSplashProgress(val);
	}
	public virtual void closeSplashScreen(float delay) {
		StartCoroutine(_closeSplashScreen(delay));
	}
	public virtual IEnumerator _closeSplashScreen(float delay) {
		// With a delay of 0 there is no yield, so the window closes during the StartCoroutine call
		// itself.
		if(delay > 0f) yield return new WaitForSeconds(delay);
		if(_splash_window) {
			_splash_window.close();
			_splash_window = null;
		}
	}
	
	public static void ReloadApplication() {
		// Reloads the current scene, which runs Awake and Start again on its objects.
		Application.LoadLevel(Application.loadedLevel);
	}
	
	public virtual void OnApplicationPause(bool pause) {
		// Pauses are ignored completely while the login window exists.
		if(LoginWindowCtrl.instance != null) return;
		if(pause)
			_last_pause_time = Util.getCurrentTimeStamp();
		else {
			long current_time = Util.getCurrentTimeStamp();
			// Example: paused at 1000 and resumed at 1031 gives 31 > 30, so the scene reloads
			// unless the market widget is open. Resumed at 1020, it reloads only if initialization
			// had not finished.
			if(_last_pause_time > 0 && (current_time - _last_pause_time) > 30) {
				if(MarketWidgetCtrl.instance != null)
					return;
				ReloadApplication();
			} else if(_last_pause_time > 0 && !_init_done) {
				ReloadApplication();
			}
			
			// Zero marks that no pause is pending, so the next resume does not count the time as a
			// pause.
			_last_pause_time = 0;
			DisableSystemUI.DisableNavUI();
		}
	}
	
	
	
	// CHECK CONNECTIVITY
	private void checkConnectivity() {
		// While offline, the window opens once and is treated as a pause. Coming back online
		// closes it and resumes through OnApplicationPause(false), which can reload the app.
		if(Application.internetReachability == NetworkReachability.NotReachable) {
			if(!_connectivity_screen) {
				ClosableWindowCtrl window = WindowManager.instance.showWindow(UIController.instance.ConnectivityScreen, new Hash {
					{"no_queue", true}
				});
				_connectivity_screen = window;
				OnApplicationPause(true);
			}
		} else if(_connectivity_screen != null) {
			_connectivity_screen.close();
			_connectivity_screen = null;
			OnApplicationPause(false);
		}
		
		StopCoroutine(checkConnectivity_wait());
		StartCoroutine(checkConnectivity_wait());
	}
	/// <summary>
	/// Calls checkConnectivity again every 5 seconds, which keeps the check looping for the
	/// component's lifetime.
	/// </summary>
	private IEnumerator checkConnectivity_wait() {
		yield return new WaitForSeconds(5);
		checkConnectivity();
	}
	
	
    	
     public virtual void OnApplicationQuit()
     {
		// Ends the analytics session started in Start.
		FlurryAgent.Instance.onEndSession();
     }
     /// <summary>
     /// Stops the background billing service that init started.
     /// </summary>
     public virtual void OnDestroy()
     {
         //Soomla
         SoomlaStore.StopIabServiceInBg();
     }
}
