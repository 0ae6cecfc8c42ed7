/*
 * Animator state behaviour that logs on leaving its state and resets the jump trigger, so a
 * trigger still set then cannot start another jump.
 */
using UnityEngine;

public class HeroAnim_Jump : StateMachineBehaviour {

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Debug.Log("jump exit");
		animator.ResetTrigger("jump");
	}

	public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
	{
	}
}
