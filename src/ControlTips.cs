/*
 * A trigger zone that shows a control prompt. When a collider tagged "Player" enters, it makes
 * itself ControlTipsMgr's current prompt and asks the manager to show it over 0.2 s. On exit it
 * asks the manager to hide it. While its handler allows the action, Update keeps tipsContent
 * facing the right way when the parent is mirrored. The handler reads sfxName and volume when the
 * action fires.
 */
using UnityEngine;
using DG.Tweening;
using PELTARO;

public class ControlTips : MonoBehaviour {
	public bool selfTirgger = true;
	public SpriteRenderer tipsContent;
	public ControlTipsActionHandler handler;
	public string sfxName;
	public float volume;

	/// <summary>
	/// Only SetState changes this flag and IsShowed reads it; nothing else in this class sets it.
	/// </summary>
	bool showed;

	public void SetState(bool showed) {
		this.showed = showed;
	}

	public bool IsShowed {
		get {return showed;}
	}

	// Update is called once per frame
	void Update () {
		


		if(handler != null) {
			if(handler.canDoTipsAction) {
				// lossyScale is the parent's world scale, so any negative x anywhere up the
				// hierarchy counts as mirrored.
				Vector2 scale = tipsContent.transform.parent.lossyScale;
				Vector2 localScale = tipsContent.transform.localScale;
				if(scale.x < 0) {
					// A negative local x cancels the mirrored parent: a parent world x of -2 and a
					// local x of 0.5 become -0.5, so the prompt reads normally. The y scale is
					// forced to 1 in both branches.
					tipsContent.transform.localScale = new Vector2( -1 * Mathf.Abs(localScale.x),1);
				}else {
					tipsContent.transform.localScale = new Vector2(Mathf.Abs(localScale.x),1);
				}
			}
		}


	}

    void OnTriggerEnter2D(Collider2D other)
    {
	// With selfTirgger off, both trigger callbacks return at once and the zone never shows or
	// hides itself.
	if(!selfTirgger) {
		return;
	}

        if (other.CompareTag("Player"))
        {
		ControlTipsMgr.Instance.SetCurrTips(this);
		ControlTipsMgr.Instance.ShowTips(this,0.2f);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
	if(!selfTirgger) {
		return;
	}
        if (other.CompareTag("Player"))
        {
		// Clears the current prompt on exit only when it is this one.
		if(ControlTipsMgr.Instance.GetCurrTips() == this) {
			ControlTipsMgr.Instance.SetCurrTips(null);
		}
		ControlTipsMgr.Instance.HideTips(this,0.2f);
        }
    }

}
