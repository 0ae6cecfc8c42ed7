/*
 * Reads the keyboard and the active InControl device every frame, folds them into a few KeyCodes
 * (A, D, W, S for directions, J for any face button, R, Escape), and sends KeyDown/KeyUp to every
 * registered IInputEventHandler whose channel is open. Handlers join at once through
 * RegisterInputEventHandler, but leaving is deferred to a free list that Update drains before
 * dispatch, so the broadcast loops never see the list change under them. A global flag and a
 * per-handler flag in channel gate delivery. Update also handles a title-screen shortcut, an
 * invincibility toggle and opening the pause menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InputMgr : MonoBehaviour {

	/// <summary>
	/// Cache filled lazily by Instance; it stays null while no InputMgr exists in the scene.
	/// </summary>
	private static InputMgr _instance;

	/// <summary>
	/// Reassigned from InputManager.ActiveDevice at each Update, so a change of active device takes
	/// effect on the next frame.
	/// </summary>
	InControl.InputDevice device;

	public KeyCode optionButton;
	public KeyCode confirmButton;

	public PauseMenu pauseMenu;
	public PauseMenuController pauseMenuController;

	/*
		D-Pad
	*/

	InControl.InputControl leftControl;
	/// <summary>
	/// Each direction pairs a d-pad control with a left-stick control; Update ORs both with one
	/// keyboard key, so handlers see a single KeyCode per direction and one event even if both
	/// sources fire in the same frame.
	/// </summary>
	InControl.InputControl leftAnalogControl;

	InControl.InputControl rightControl;
	InControl.InputControl rightAnalogControl;

	InControl.InputControl upControl;
	InControl.InputControl upAnalogControl;

	InControl.InputControl downControl;
	InControl.InputControl downAnalogControl;

	/*
		button action 1 ~ 4
	*/

	InControl.InputControl action1Control;
	InControl.InputControl action2Control;
	InControl.InputControl action3Control;
	InControl.InputControl action4Control;

	/*
		bumper left / right
	*/

	InControl.InputControl leftBumperControl;
	InControl.InputControl rightBumperControl;

	/*
		trigger left / right
	*/

	InControl.InputControl leftTriggerControl;
	InControl.InputControl rightTriggerControl;

	/*
		option / start
	*/

	InControl.InputControl optionControl = null;
	InControl.InputControl startControl = null;

	/*
		event system
	*/

	List<IInputEventHandler> handlers = new List<IInputEventHandler>();
	/// <summary>
	/// Handlers waiting for removal; they are taken out of handlers by ProcessFreeList, not by
	/// UnRegisterInputEventHandler.
	/// </summary>
	List<IInputEventHandler> freeList = new List<IInputEventHandler>();
	/// <summary>
	/// Maps each handler to a boxed bool, true meaning it receives events; every handler in
	/// handlers keeps an entry here, which the (bool) casts in Update depend on.
	/// </summary>
	Hashtable channel = new Hashtable();

	/// <summary>
	/// Global gate; when false, nothing after ProcessFreeList in Update is dispatched.
	/// </summary>
	bool enableInput = true;

	public static InputMgr Instance {
		get {
			// The scene search runs only while the cache is null, so the first call after the
			// object exists pays for it.
			if (_instance == null) {
				_instance = FindObjectOfType<InputMgr>();
			}				
			return _instance;
		}
	}

	/// <summary>
	/// A handler with no entry, such as one never registered or already removed, reports closed.
	/// </summary>
	public bool IsChannelOpen(IInputEventHandler handler) {
		if (channel.ContainsKey(handler))
			return (bool)channel[handler];
		return false;
	}

	/// <summary>
	/// No duplicate check: a handler added twice sits in the list twice and receives each event
	/// twice.
	/// </summary>
	public void RegisterInputEventHandler(IInputEventHandler handler) {
		handlers.Add(handler);
		// An existing entry is kept, so a handler closed with EnableInput(handler, false) before
		// registering stays closed.
		if (!channel.ContainsKey(handler))
			channel[handler] = true;			
	}

	/// <summary>
	/// Removal is only queued; the handler keeps receiving events until the next Update runs
	/// ProcessFreeList, so this is safe to call from inside KeyDown or KeyUp.
	/// </summary>
	public void UnRegisterInputEventHandler(IInputEventHandler handler) {
		freeList.Add(handler);
	}

	void ProcessFreeList() {
		// Walks backwards so RemoveAt(i) never shifts an index still to be visited.
		for (int i=freeList.Count-1; i>=0; i--) {
			var handler = freeList[i];

			// Remove drops only the first match, so a handler registered twice stays once after
			// one unregister.
			handlers.Remove(handler);
			// A handler registered again before this runs is still in the list and keeps its entry.
			if (channel.ContainsKey (handler) && !handlers.Contains (handler))
				channel.Remove (handler);
			freeList.RemoveAt(i);
		}
	}

	public void EnableInput(bool enable) {
		Debug.Log ("[EnableInput] enable: " + enable);
		enableInput = enable;
	}

	public void EnableInput(IInputEventHandler handler, bool enable) {
		Debug.Log ("[EnableInput] handler: " + handler + " enable: " + enable);
		// Creates the entry if it is missing, even for a handler that is not registered.
		channel [handler] = enable;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		//
		// 在 title 按了 startkey 便進入遊戲
		//
		if (Input.anyKeyDown &&
			null != GameLogicMgr.Instance.currGameSection && 
			"LevelTitle" == GameLogicMgr.Instance.currGameSection.sectionName) {

			// Only the handler that is the current game section receives the key; the return skips
			// the rest of the frame, including the free list and the enableInput gate.
			foreach(var handler in handlers) {

				if (handler != GameLogicMgr.Instance.currGameSection)
					continue;

        		// Any key on the title is turned into J, the key the fire buttons also send.
        		handler.KeyDown(KeyCode.J);
				return;
			}            		
        }

			device = InControl.InputManager.ActiveDevice;

			//
			//  D-Pad
			//
			leftControl = device.GetControl(InControl.InputControlType.DPadLeft);
			leftAnalogControl = device.GetControl(InControl.InputControlType.LeftStickLeft);
			rightControl = device.GetControl(InControl.InputControlType.DPadRight);
			rightAnalogControl = device.GetControl(InControl.InputControlType.LeftStickRight);
			upControl = device.GetControl(InControl.InputControlType.DPadUp);
			upAnalogControl = device.GetControl(InControl.InputControlType.LeftStickUp);
			downControl = device.GetControl(InControl.InputControlType.DPadDown);
			downAnalogControl = device.GetControl(InControl.InputControlType.LeftStickDown);

			//
			//  button action 1 ~ 4
			//
			action1Control = device.GetControl(InControl.InputControlType.Action1);
			action2Control = device.GetControl(InControl.InputControlType.Action2);
			action3Control = device.GetControl(InControl.InputControlType.Action3);
			action4Control = device.GetControl(InControl.InputControlType.Action4);

			//
			// bumper left / right
			//
			leftBumperControl = device.GetControl (InControl.InputControlType.LeftBumper);
			rightBumperControl = device.GetControl(InControl.InputControlType.RightBumper);

			//
			// trigger left / right
			//
			leftTriggerControl = device.GetControl (InControl.InputControlType.LeftTrigger);
			rightTriggerControl = device.GetControl (InControl.InputControlType.RightTrigger);

			//
			// option / start
			//
			optionControl = device.GetControl(InControl.InputControlType.Options);
			startControl = device.GetControl (InControl.InputControlType.Start);

			//
			//  button action control
			//
			bool actionWasPressed = action1Control.WasPressed || 
				action2Control.WasPressed || 
				action3Control.WasPressed || 
				action4Control.WasPressed;

			// Together with actionWasPressed, any of the four face buttons counts as J, so
			// pressing two at once still gives one event.
			bool actionWasReleased = action1Control.WasReleased || 
				action2Control.WasReleased || 
				action3Control.WasReleased || 
				action4Control.WasReleased;

			// Runs before the enableInput gate, so pending removals still happen while input is
			// disabled.
			ProcessFreeList();

			//
			// enable input, if disable input, return directly
			//
			if (!enableInput)
				return;

			//
			//  D-Pad
			//

			//
			// left key down / pressed
			//
			if (Input.GetKeyDown(KeyCode.A) || 
				leftControl.WasPressed || 
				leftAnalogControl.WasPressed) {

				// Iterating handlers directly means a handler that registers during this loop
				// would change the list being enumerated.
				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyDown(KeyCode.A);
				}            		
			}

			//
			// left key up / release
			//
			if (Input.GetKeyUp(KeyCode.A) || 
				leftControl.WasReleased || 
				leftAnalogControl.WasReleased) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyUp(KeyCode.A);
				}            		
			}

			//
			// right key down / pressed
			//
			if (Input.GetKeyDown(KeyCode.D) || 
				rightControl.WasPressed || 
				rightAnalogControl.WasPressed) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyDown(KeyCode.D);
				}            		
			}

			//
			// right key up / release
			//
			if (Input.GetKeyUp(KeyCode.D) ||
				rightControl.WasReleased || 
				rightAnalogControl.WasReleased) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyUp(KeyCode.D);
				}            		
			}

			//
			// up key down / pressed
			//
			if (Input.GetKeyDown(KeyCode.W) || 
				upControl.WasPressed ||
				upAnalogControl.WasPressed) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyDown(KeyCode.W);
				}            		
			}

			//
			// up key up / release
			//
			if (Input.GetKeyUp(KeyCode.W) || 
				upControl.WasReleased ||
				upAnalogControl.WasReleased) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyUp(KeyCode.W);
				}            		
			}				

			//
			// down key down / pressed
			//
			if (Input.GetKeyDown(KeyCode.S) || 
				downControl.WasPressed || 
				downAnalogControl.WasPressed) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyDown(KeyCode.S);
				}
			}

			//
			// down key up / release
			//
			if (Input.GetKeyUp(KeyCode.S) || 
				downControl.WasReleased ||
				downAnalogControl.WasReleased) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyUp(KeyCode.S);
				}
			}				

			//
			// button action 1 ~ 4
			//

			//
			// fire
			//
			if (Input.GetKeyDown(KeyCode.J) || 
			    actionWasPressed) {

				// The same actionWasPressed also feeds the invincibility check below, so a face
				// button pressed with the right trigger held sends J and toggles invincibility.
				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyDown(KeyCode.J);
				}
			}

			if (Input.GetKeyUp(KeyCode.J) || 
			    actionWasReleased) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyUp(KeyCode.J);
				}
			}

			if (Input.GetKeyUp(KeyCode.J) || 
			    actionWasReleased) {

				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyUp(KeyCode.J);
				}
			}

			//
			// trigger left / right combo special key
			//
			if (Input.GetKeyDown(KeyCode.R) || 
			    (leftTriggerControl.State && rightTriggerControl.State)) {

				// State is the held state, not a press edge, so KeyDown(R) repeats every frame
				// while both triggers are held, while keyboard R sends it once per press.
				foreach(var handler in handlers) {

					if (!(bool)channel [handler])
						continue;

					handler.KeyDown(KeyCode.R);
				}
			}

			//
			// action + right trigger toggles invincibility
			//
			if (Input.GetKeyDown(KeyCode.P) || 
			    (actionWasPressed && rightTriggerControl.State)) {

				// Sent straight to the player controller, bypassing handlers and their channels.
				GameLogicMgr.Instance.playerController.EnableInvincible (!GameLogicMgr.Instance.playerController.IsInvincible());
			}


			//
			// option / start
			//
			if (startControl.WasPressed || 
				optionControl.WasPressed || 
				Input.GetKeyDown(KeyCode.Escape)) {

				// Acts only when no menu is open or the pause menu is the one on top, so other
				// menus keep the start, options and Escape keys to themselves.
				if (0 == MenuMgr.instance.menuCount ||
					MenuMgr.instance.currMenu == pauseMenu) {

					if (GameLogicMgr.Instance.IsStartPlay &&
						!Talkr.instance.InTalking()) {

						if (!GameLogicMgr.Instance.IsPause()) {
							// Opened only when not already paused; when it is already paused, the
							// Escape broadcast below still goes out.
							MenuMgr.instance.ShowMenu (pauseMenuController, pauseMenu, new KeyCode[]{KeyCode.Escape}, true, null);

						}

						// Runs after the menu is shown, so handlers see Escape both when the pause
						// menu opens and when it is already open.
						foreach(var handler in handlers) {

							if (!(bool)channel [handler])
								continue;

							handler.KeyDown(KeyCode.Escape);
						}
					}  
				}

			}
	}
}
