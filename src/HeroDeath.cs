/*
 * Brings the player back into view: the player skeleton's alpha tweens to 1 over 0.1 s while the
 * player scales from zero to its prior scale, then FixSide runs.
 */
using UnityEngine;
using DG.Tweening;
using PELTARO;

public class HeroDeath : MonoBehaviour {
    
    private void OnGhost2Man()
    {
        var skeleton = PlayerControllerDemo.Instance.GetComponent<SkeletonAnimator>().skeleton;

        DOTween.To(x => skeleton.a = x, skeleton.a, 1, 0.1f);
        // Scale is read before being zeroed, so the tween grows back to the original size.
        var currScale = PlayerControllerDemo.Instance.transform.localScale;
        PlayerControllerDemo.Instance.transform.localScale = Vector3.zero;
        PlayerControllerDemo.Instance.transform.DOScale(currScale, 0.1f).OnComplete(()=> {
            PlayerControllerDemo.Instance.FixSide();
        });
    }
}
