/*
 * Inspector-set trigger that asks MenuMgr to show its menu through its controller, but only when
 * no managed menu is showing or animating.
 */
using UnityEngine;
using PELTARO;

public class BaseMenuLauncher : MonoBehaviour {

	public BaseMenu BaseMenu;
	public MenuController controller;
	public bool isModal = false;
	public KeyCode[] dissmissKeys;

	public void Launch()
	{
		if (!MenuMgr.Instance.IsShowed && !MenuMgr.Instance.InAnimation)
		{
			MenuMgr.Instance.ShowMenu(controller, BaseMenu, dissmissKeys, isModal);
		}
	}
}
