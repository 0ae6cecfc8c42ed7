/*
 * Base menu whose show and dismiss hooks do nothing; subclasses animate and must call the done
 * callback themselves.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BaseMenu : MonoBehaviour, IMenuItem
{
	public MenuController controller;
	public bool isModal = false;

	public virtual void OnShow(System.Action doneCallback = null)
	{
	}
	public virtual void OnDismiss(System.Action doneCallback = null)
	{
	}
}
