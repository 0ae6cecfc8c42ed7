/*
 * Shows its dialog through MenuMgr with its controller, dismiss keys and modal flag, unless a
 * managed menu is already showing or animating.
 */
using UnityEngine;
using PELTARO;

public class MenuLauncher : MonoBehaviour {

	public BaseMenu dialog;
	public MenuController controller;
	public bool isModal = false;
	public KeyCode[] dissmissKeys;

	public void Launch()
	{
		if (!MenuMgr.Instance.IsShowed && !MenuMgr.Instance.InAnimation)
		{
			MenuMgr.Instance.ShowMenu(controller, dialog, dissmissKeys, isModal);
		}
	}
}
