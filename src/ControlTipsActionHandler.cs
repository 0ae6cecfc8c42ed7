/*
 * The base action for a prompt. DoTipsAction runs only when CanDoTipsAction allows it. It plays
 * the current prompt's sfxName at that prompt's volume, hides that prompt if hideWhenAction is
 * set, and returns whether it ran. Awake records the inspector values of both flags, and OnReset
 * puts them back, so a level reset undoes SetCanDoTipsAction.
 */
using UnityEngine;

public class ControlTipsActionHandler : MonoBehaviour, IControlTipsActionHandler, ILevelItem {
	public bool hideWhenAction;
	public bool canDoTipsAction;

	bool originalHideWhenActino;
	bool originalCanDoTips;
	protected virtual void Awake() {
		originalHideWhenActino = hideWhenAction;
		originalCanDoTips = canDoTipsAction;
	}

	public virtual bool DoTipsAction(){
		if(CanDoTipsAction()) {
			
			// The sound and hide target come from the manager's current prompt, not from a prompt
			// tied to this handler. A current prompt must therefore be set whenever the action can
			// run.
			if(ControlTipsMgr.Instance.GetCurrTips().sfxName != null && ControlTipsMgr.Instance.GetCurrTips().sfxName != string.Empty) {
				SoundMgr.Instance.PlaySfx(ControlTipsMgr.Instance.GetCurrTips().sfxName,ControlTipsMgr.Instance.GetCurrTips().volume);
			}
			if(hideWhenAction) {
				// Hiding is faster here (0.1 s) than the 0.2 s used when the player walks away.
				ControlTipsMgr.Instance.HideTips(ControlTipsMgr.Instance.GetCurrTips(),0.1f);
			}
			return true;
		}
		return false;
	}

	public virtual bool CanDoTipsAction() {
		return canDoTipsAction;
	}

	public virtual void SetCanDoTipsAction(bool can) {
		canDoTipsAction = can;
	}

	public virtual void SetParameter(string key,object value) {

	}

	#region ILevelItem implementation

	public void OnReset () {
		hideWhenAction = originalHideWhenActino;
		canDoTipsAction = originalCanDoTips;
	}

	public void OnPause (bool isPause)
	{
	}

	public void OnEntertBlock (ILevelBlock block)
	{
	}

	public void OnLeaveBlock (ILevelBlock block)
	{
	}

	public void OnPickingTime (float time)
	{
	}

	#endregion
}
