/*
 * Invokes actionEvent after each successful base action. With alwaysOpen, the action is always
 * available and canDoTipsAction is set back to true after each run. Because the class lists
 * ILevelItem again with empty explicit methods, interface calls reach these and not the base
 * OnReset.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class EventContrlTipsHandler : ControlTipsActionHandler, ILevelItem {
	public UnityEvent actionEvent;
	public bool alwaysOpen;

	#region implemented abstract members of ILevelItem

	void ILevelItem.OnReset ()
	{
	}

	void ILevelItem.OnPause (bool isPause)
	{
	}

	void ILevelItem.OnEntertBlock (ILevelBlock block)
	{
	}

	void ILevelItem.OnLeaveBlock (ILevelBlock block)
	{
	}

	void ILevelItem.OnPickingTime (float time)
	{
	}

	#endregion

	public override bool DoTipsAction ()
	{
		if(base.DoTipsAction()) {
			actionEvent.Invoke();
			if(alwaysOpen) {
				SetCanDoTipsAction(true);
			}
			return true;
		}
		return false;
	}

	public override bool CanDoTipsAction ()
	{
		if(alwaysOpen) {
			return true;
		}else {
			return base.CanDoTipsAction();
		}
	}
}
