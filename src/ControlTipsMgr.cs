/*
 * Fades a tip's content graphic in and out with DOTween and records one current tip that callers
 * set and read. ShowTips makes the content visible at zero alpha and fades it to full. HideTips
 * fades to zero and only then clears the tip's state and disables the content.
 */
using UnityEngine;
using DG.Tweening;

public class ControlTipsMgr : MonoBehaviour
{
    static ControlTipsMgr _instance;

    public static ControlTipsMgr Instance
    {
        get
        {
            // While no instance is found, each access searches the scene again and returns null.
            if (_instance == null)
            {
                _instance = FindObjectOfType<ControlTipsMgr>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// ShowTips and HideTips never change this field.
    /// </summary>
    ControlTips currTips;

    public void SetCurrTips(ControlTips tips)
    {
        currTips = tips;
    }

    public ControlTips GetCurrTips()
    {
        return currTips;
    }

    public void ShowTips( ControlTips tips, float duration )
    {
        if(tips != null)
        {
            Debug.Log("ControlTipsMgr [ShowTips]");
            // A hide still fading would disable the content and clear the state after this show.
            tips.tipsContent.DOKill();
            if(!tips.tipsContent.enabled)
            {
                tips.tipsContent.enabled = true;
            }
            tips.SetState(true);
            // Alpha restarts at zero so every show fades from transparent; RGB is kept.
            tips.tipsContent.color = new Color( tips.tipsContent.color.r, tips.tipsContent.color.g, tips.tipsContent.color.b, 0f);
            var tipsScale = tips.transform.lossyScale;
            // A negative world x-scale flips this tip's local x to -1.
            if(tipsScale.x < 0f)
            {
                tips.transform.localScale = new Vector2(-1f, 1f);
            }
            tips.tipsContent.DOFade(1f, duration);
        }
    }

    public void HideTips( ControlTips tips, float duration )
    {
        if(tips != null)
        {
            Debug.Log("ControlTipsMgr [HideTips]");
            // The callback runs only if the fade finishes, so a ShowTips killing it keeps the tip
            // enabled.
            tips.tipsContent.DOFade(0f, duration).OnComplete(delegate{

                tips.SetState(false);
                tips.tipsContent.enabled = false;
                Debug.Log("[HideTips] done");
            });   
        }
    }
}
