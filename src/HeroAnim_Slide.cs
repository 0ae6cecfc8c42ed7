/*
 * Animator state behaviour with an empty override of the state-exit hook.
 */
using UnityEngine;

public class HeroAnim_Slide : StateMachineBehaviour {

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}
}
