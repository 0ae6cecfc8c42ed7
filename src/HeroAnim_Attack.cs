/*
 * Animator state behaviour whose enter and exit hooks are both empty overrides.
 */
using UnityEngine;

public class HeroAnim_Attack : StateMachineBehaviour {

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
	}
}
