using System;
using UnityEngine;
using UnityScript.Lang;
using System.Collections;
using Boo.Lang;
using Boo.Lang.Runtime;
using Array = UnityScript.Lang.Array;

[Serializable]
public class WindowManager : MonoBehaviour
{
	[NonSerialized]
	public static WindowManager instance;
	
	private Hashtable _singletons;
	private Array _windows;
	/// <summary>
	/// Depth starts at 200 so window masks and panels draw above lower UI panels.
	/// </summary>
	private int _depth_counter = 200;
	private bool _waiting_for_exit_confirm; // we are using this to prevent multiple message boxes in case Android BACK is clicked multiple times
	private ICallable _onWindowCloseCallback;

	public WindowManager()
	{
		this._singletons = new Hashtable();
		this._windows = new Array();
		// Kept in a field so the same instance can be passed to removeEventListener later.
		this._onWindowCloseCallback = new CallableFunc(delegate(object[] args) {
			onWindowClose(args[0] as Hashtable);
			return null;
		});
	}
	
	/// <summary>
	/// Sets the shared instance other code reaches through WindowManager.instance.
	/// </summary>
	public virtual void Start()
	{
		instance = this;
	}
	
	public virtual void Update()
	{
		if(Input.GetKeyUp(KeyCode.Escape))
			onClickAndroidBack();
	}

	/// <summary>
	/// Order: the topmost closable window is closed first, then the poker room, and only when
	/// neither exists is the exit prompt shown.
	/// </summary>
	private void onClickAndroidBack()
	{
		Array windows = (Array) UIController.instance.WindowOverlay.GetComponentsInChildren(typeof(ClosableWindowCtrl));
		if(windows.length>0)
		{
			// The last component found is treated as the topmost window.
			ClosableWindowCtrl window = (ClosableWindowCtrl) windows[windows.length-1];
			if(window != null && !RuntimeServices.ToBool(window._options["no_close"]))
			{
				window.onClickAndroidBack();
				// When the closed window was the exit prompt, the flag is cleared so a later back
				// press can ask again.
				if(RuntimeServices.ToBool(window._options["exit_confirm"]))
					_waiting_for_exit_confirm = false;
				return;
			}
		}
		else if(PokerRoomPanelCtrl.instance != null)
		{
			PokerRoomPanelCtrl.instance.onClickBtnBack();
			return;
		}

		// no window or room to close, exit game
		if(!_waiting_for_exit_confirm)
		{
			// Blocks further exit prompts until a button is pressed.
			_waiting_for_exit_confirm = true;
			Util.showMessage(new Hash {
				{
					"msg",
					"Are you sure you want to exit the game?"
				},
				{
					"buttons",
					"Cancel | Quit"
				},
				{
					"hide_close",
					true
				},
				{
					"callback",
					new CallableFunc(delegate(object[] args) {
						int btn_index = (int) args[0];
						_waiting_for_exit_confirm = false;
						if(btn_index == 1)
							Application.Quit();
						return null;
					})
				},
				{
					"exit_confirm",
					true
				}
			});
		}
	}
	
	/// <summary>
	/// Closes the topmost window, as the back key does, unless it cannot be closed.
	/// </summary>
	public virtual void onClickWindowMask()
	{
		Array windows = (Array) UIController.instance.WindowOverlay.GetComponentsInChildren(typeof(ClosableWindowCtrl));
		ClosableWindowCtrl window = (ClosableWindowCtrl) windows[windows.length-1];
		if(!RuntimeServices.ToBool(window._options["no_close"]))
			window.close();
	}
	
	public virtual ClosableWindowCtrl showWindow(GameObject window, Hashtable options)
	{	
		GameObject win = null;
		
		// A singleton window is instantiated once per template and then reused from _singletons on
		// later calls.
		if(RuntimeServices.EqualityOperator(options["singleton"], true))
			if(_singletons[window] == null)
			{	
				win = UnityEngine.Object.Instantiate(window) as GameObject;
				_singletons[window] = win;
			}
			else win = (GameObject) _singletons[window];
		else	
			win = UnityEngine.Object.Instantiate(window);
			
		win.transform.parent = UIController.instance.WindowOverlay.transform;
		win.transform.localScale = new Vector3(1f, 1f, 1f); // Instantiate changes the scale, so we bring it back to 1
		
		ClosableWindowCtrl ctrl = win.GetComponent(typeof(ClosableWindowCtrl)) as ClosableWindowCtrl;
		// Kept inactive until _showWindow runs, so queued windows stay hidden until their turn.
		ctrl.gameObject.SetActive(false); // don't show it yet, some of the code show require the widgets to be initialized
		
		// if the window is no_queue, immediately show it
		if(RuntimeServices.EqualityOperator(options["no_queue"], true))
			_showWindow(ctrl, options);

		// If not queued, then add and show it
		else
		{
			_windows.push(new Hash {
				{
					"win",
					ctrl
				},
				{
					"options",
					options
				}
			});

			// Only the first queued window is shown now; the rest are shown one by one from
			// onWindowClose.
			if(_windows.length == 1)
				_showWindow(ctrl, options);
		}
			
		return ctrl;
	}
	
	/// <summary>
	/// Each window takes three depths plus a gap: mask at N+1, window at N+2, then the counter
	/// moves to N+12. E.g. from 200 the mask gets 201, the window 202, and the next window starts
	/// at 212.
	/// </summary>
	public virtual void _showWindow(ClosableWindowCtrl win, Hashtable options)
	{
		// increment depth
		_depth_counter++;
		
		GameObject mask = Util.createInstance(UIController.instance.Mask, UIController.instance.WindowOverlay);
		(mask.GetComponent(typeof(UIPanel)) as UIPanel).depth = _depth_counter;
		
		// This is the best place to register to onClose event.
		// We use _showWindow() twice... only once that its being called by the window manager
		// from next() in the onWindowClose() as callback
		win.addEventListener("onClose", _onWindowCloseCallback);
		
		// show runs before mask is set, so show cannot rely on win.mask.
		win.show(options);
		win.mask = mask;
		
		// trigger relayout on the component so it updates using the new depth value.
		_depth_counter++;
		win.updateDepth(_depth_counter);
		
		// Set the next depth gap
		_depth_counter += 10;
	}
	
	public virtual void onWindowClose(Hashtable @event)
	{
		// The listener is removed so a reused singleton window does not get a second handler on
		// its next show.
		ClosableWindowCtrl win = @event["target"] as ClosableWindowCtrl;
		win.removeEventListener("onClose", _onWindowCloseCallback);

		// if the mask is still there, remove it
		if(win.mask != null)
			GameObject.Destroy(win.mask);
		
		// if its not a queue, then stop here
		if(RuntimeServices.EqualityOperator(win._options["no_queue"], true))
		{
			return;
		}

		// Removes the closed window, which is always the head of the queue.
		_windows.shift();
		
		if(_windows.length > 0)
		{
			Hashtable _next_window = _windows[0] as Hashtable;	
			_showWindow(
				_next_window["win"] as ClosableWindowCtrl,
				_next_window["options"] as Hashtable
			);
		}
	}

	/// <summary>
	/// Returns the current depth and moves the counter up by one, so each caller gets a distinct
	/// depth.
	/// </summary>
	public virtual int claimDepth()
	{
		return _depth_counter++;
	}
}
