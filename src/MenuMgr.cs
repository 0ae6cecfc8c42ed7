/*
 * Singleton holding the active controller and menu. ShowMenu records both and forwards to the
 * controller; DissmissMenu forwards to the stored controller. IsShowed and InAnimation return
 * false when no controller is stored, which happens again once a dismiss completes and clears it.
 */
using UnityEngine;
using System;
using PELTARO;

public class MenuMgr : SingletonMonoBehaviourClass<MenuMgr>
{
    public static MenuMgr Instance { get { return instance; } }
    [HideInInspector]
    public MenuController dialogController;
    [HideInInspector]
    public int menuCount;
    [HideInInspector]
    public BaseMenu currMenu;

    public bool IsShowed { get { if (dialogController != null) return dialogController.IsShowed; else return false; } }
    public bool InAnimation { get { if (dialogController != null) return dialogController.InAnimation; else return false; } }

    public void ShowMenu(MenuController controller, BaseMenu menu, KeyCode[] dissmisskeys, bool isModal, Action done = null)
    {
        this.dialogController = controller;
        this.currMenu = menu;
        this.dialogController.ShowMenu(menu, dissmisskeys, isModal, done);
    }

    public void DissmissMenu(BaseMenu menu, System.Action done = null)
    {
        // Uses the stored controller, so this needs a prior ShowMenu whose dismiss has not yet
        // completed.
        this.dialogController.Dissmiss(menu, done);
    }
}
