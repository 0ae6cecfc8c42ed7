/*
 * Drives one menu at a time. ShowMenu stores the menu and dismiss keys, marks it showed and
 * animating, disables player input for modal menus, registers for key events and runs the menu's
 * show animation, whose callback clears the animating flag. Dissmiss runs the dismiss animation
 * and, on completion, restores input, unregisters, clears MenuMgr's current menu and controller
 * and decrements its count. MenuMgr reads IsShowed and InAnimation to refuse new menus.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MenuController : MonoBehaviour, IInputEventHandler {

	protected KeyCode[] dismissKeys;

	protected BaseMenu menu;
	
	protected bool showed = false;
	protected bool inAnimation = false;
	public bool IsShowed { get { return showed; } }
	public bool InAnimation { get { return inAnimation; } }

	void Awake()
	{
		showed = false;
		inAnimation = false;
	}

	public virtual void ShowMenu(BaseMenu menu, KeyCode[] dissmissKeys, bool isModal, System.Action done = null)
	{
		this.menu = menu;
		this.dismissKeys = dissmissKeys;
		inAnimation = true;
		showed = true;
		menu.isModal = isModal;
		if (isModal)
		{
			InputMgr.Instance.EnableInput(GameLogicMgr.Instance.playerController, false);
		}
		InputMgr.Instance.RegisterInputEventHandler(this);
		menu.OnShow(()=> {
			inAnimation = false;
			if (done != null)
			{
				done();
			}
		});

		// Balanced by the decrement in Dissmiss's completion callback.
		MenuMgr.Instance.menuCount += 1;
	}

	public virtual void Dissmiss(BaseMenu menu, System.Action doneCallback = null)
	{
		inAnimation = true;
		menu.OnDismiss(() => {
			showed = false;
			inAnimation = false;
			if (menu.isModal)
			{
				InputMgr.Instance.EnableInput(GameLogicMgr.Instance.playerController, true);
			}
			InputMgr.Instance.UnRegisterInputEventHandler(this);
			MenuMgr.Instance.currMenu = null;
			MenuMgr.Instance.dialogController = null;
			MenuMgr.Instance.menuCount -= 1;
			if (doneCallback != null)
			{
				doneCallback();
			}
		});
	}

	public virtual void OnKeyDown(KeyCode key)
    {
    }
    
    public virtual void OnKeyUp(KeyCode key)
    {
    }

    public void KeyDown(KeyCode key)
	{
		// Keys are ignored until the show animation finishes and again once a dismiss starts.
		if (menu == null || inAnimation)
		{
			return;
		}
		foreach (var k in dismissKeys)
		{
			if (k == key)
			{
				inAnimation = true;
				Dissmiss(menu);
				break;
			}
		}
		// Subclasses still receive every key, including a dismiss key that has just started a
		// dismiss.
		OnKeyDown(key);
    }
    
    public void KeyUp(KeyCode key)
	{
		OnKeyUp(key);
    }
}
