/*
 * The first time an object named Hero enters the trigger, this sends the blackMan object running
 * off to the right and then hides it; exits are ignored.
 */
using DG.Tweening;
using UnityEngine;

public class SceneTriggerHandler : ColliderTriggerHandler
{
    public Transform blackManTrans;
    public AnimationClip blackman_runClip;

    public override void _onTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.name == "Hero" && !entered)
        {
            entered = true;

            Sequence seq = DOTween.Sequence();

            seq.AppendInterval(0.8f);
            var blackManAninator = blackManTrans.GetComponent<Animator>();
            seq.AppendCallback(() => {
                blackManAninator.SetTrigger("run");
            });
            // The target x is fixed when the trigger fires, and the move runs from 0.8 s to 6.8 s
            // on the timeline.
            seq.Append(blackManTrans.DOMoveX(blackManTrans.position.x + 5760, 6f));
            // Placed at 1.2 s, this speeds the animator from 1 to 2 over 3 s while the move is
            // still running.
            seq.Insert(1.2f, DOTween.To((x) => {
                blackManAninator.speed = x;
            }, 1, 2, 3f));
            seq.AppendCallback(() => {
                blackManAninator.speed = 1;
                blackManAninator.ResetTrigger("run");
                blackManAninator.SetTrigger("stand2");
                blackManTrans.gameObject.SetActive(false);
            });
        }
    }

    public override void _onTriggerExit2D(Collider2D coll)
    {

    }
}
