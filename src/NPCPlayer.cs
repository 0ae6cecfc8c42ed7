/*
 * Drives an NPC character through a state machine whose states are named by FatBoyState, where
 * each state's Enter method sets an animator trigger and its Exit method clears it. While standing
 * and not in battle the NPC turns to face the player every frame, and while running it plays
 * footsteps at a fixed interval. A battle plays a track clip on the parent proxy's animator, and
 * OnReset restarts that clip after a delay. OnPause saves both animators' positions and replays
 * them on resume. GoToNextSection tweens the NPC to a target, fades it out and deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;
using MonsterLove.StateMachine;
using StateMachineBehaviour = MonsterLove.StateMachine.StateMachineBehaviour;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using PELTARO;
using Spine.Unity;

public class NPCPlayer : StateMachineBehaviour, ILevelItem, ITalkable {
	/// <summary>
	/// Every value except invalid and talk has matching _Enter/_Exit methods below, and
	/// ChangeFatBoyState maps strings onto these values.
	/// </summary>
	public enum FatBoyState {
		invalid,
		stand,
		run,
		jump,
		lip,
		talk,
		land,
		fly,
		think,
		flyDown
	}
	
	Transform myTrans;
	public SWS.splineMove nextPm;
	public Transform nextSectionTargetTrans;
	public ControlTips toTriggerControlTips;
	public bool onlyTalk;

	string originalTalkId;
	List<UnityEvent> originalEvents;
	SWS.splineMove sm;
	BoxCollider2D collider;
	float originalSpeed;
	SWS.PathManager pm;
	Animator animator;
	bool inBattle;

	NPCPlayerProxy proxy;
	Animator proxyAnimator;

	float audioTimer;
	/// <summary>
	/// PlayFootstepSound sums TimeMgr delta time against this value, so with a delta of 0.06 the
	/// sound plays on the fourth frame (0.24) and the excess 0.04 is dropped.
	/// </summary>
	float footStepInterval = 0.2f;
	float freezeTimeSelf;
	/// <summary>
	/// Saved by OnPause when pausing and replayed on resume, for this object and for the proxy.
	/// </summary>
	float freezeTimeProxy;
	int freezeStateSelf;
	int freezeStateProxy;
	public float resetTime = 1f;
	/// <summary>
	/// Multiplies the x scale in every facing change, so -1 mirrors what "right" means for this
	/// sprite.
	/// </summary>
	public int originalDir = 1;
	public float gotoNextSectionTime = 3f;

	/// <summary>
	/// Caches the path, speed, events and talk id, and registers the enum with the state machine
	/// before Start calls ChangeState. proxyAnimator stays null when the parent has no
	/// NPCPlayerProxy.
	/// </summary>
	void Awake() {
		myTrans = transform;

		animator = GetComponent<Animator>();
		sm = GetComponent<SWS.splineMove>();
		pm = sm.pathContainer;
		collider = GetComponent<BoxCollider2D>();
		originalEvents = sm.events;
		originalSpeed = sm.speed;
		originalTalkId = GetComponent<TalkrContrlTipsHandler>().id;
		Initialize<FatBoyState> ();

		proxy = transform.parent.GetComponent<NPCPlayerProxy>();
		if (proxy != null) {
			proxyAnimator = proxy.GetComponent<Animator>();
		}
	}

	// Use this for initialization
	void Start () {
		GetComponent<TalkrContrlTipsHandler>().SetCanDoTipsAction(true);
        ChangeState(FatBoyState.stand);
        transform.localScale = new Vector2(1 * originalDir, 1);
	}
	
	public void StartBattle(object myParams = null) {
		inBattle = true;
		if (proxyAnimator != null) {
			proxyAnimator.Play ("FatboyMoveWithTrack");
		}
	}

	/// <summary>
	/// Unlike StartBattle, this returns early when a battle is already running, so the track clip
	/// is not restarted from its current point.
	/// </summary>
	public void StartBattleWitoutParams() {
		if (inBattle) {
			return;
		}
		inBattle = true;
		if (proxyAnimator != null) {
			proxyAnimator.Play ("FatboyMoveWithTrack");
		}
	}

	public void EndBattle() {
		inBattle = false;
	}

	#region states
	void stand_Enter(object userData = null) {
		// "override" plays the clip at once instead of waiting for a trigger transition. OnReset
		// uses it right after it re-enables the animator.
		if (userData != null && (string)userData == "override") {
			animator.Play ("stand");
		} else {
			animator.SetTrigger ("stand");	
		}	
	}

	void stand_Update() {
		if (inBattle) {
			return;
		}

		// Uses the x offset to the player: a positive offset faces right (scale x = originalDir),
		// and zero or negative faces left.
		Transform player = GameLogicMgr.Instance.playerController.GetGO().transform;

		if ((player.position - myTrans.position).x > 0) {
			myTrans.localScale = new Vector2 (1 * originalDir, 1);
		} else {
			myTrans.localScale = new Vector2 (-1 * originalDir, 1);
		}
	}
		
	void stand_Exit(object userData = null) {
		// Clears a trigger that may not have been consumed, so it cannot fire a transition later
		// in another state.
		animator.ResetTrigger ("stand");
	}

	void run_Enter(object userData = null) {
		if (userData != null && (string)userData == "override") {
			animator.Play ("run");
		} else {
			animator.SetTrigger ("run");	
		}

		ResetFootstepSound();
	}

	void run_Update() {
		PlayFootstepSound();
	}

	void ResetFootstepSound() {
		audioTimer = 0;
	}

	/// <summary>
	/// Call once per frame while running. run_Enter and run_Exit zero the timer, so every run
	/// starts a full interval before its first step.
	/// </summary>
	void PlayFootstepSound () {
		audioTimer += TimeMgr.instance.deltaTime;
		if (audioTimer > footStepInterval) {
			audioTimer = 0;	
			SoundMgr.Instance.PlaySfx("FatBoyFootStep");
		}
	}

	void run_Exit(object userData = null) {
		animator.ResetTrigger ("run");
		ResetFootstepSound();
	}

	void jump_Enter(object userData = null) {
		animator.SetTrigger ("jump");	
	}

	void jump_Exit(object userData = null) {
		animator.ResetTrigger ("jump");
	}

	void lip_Enter(object userData = null) {
		animator.SetTrigger ("lip");	
	}

	void lip_Exit(object userData = null) {
		animator.ResetTrigger ("lip");
	}

	void land_Enter(object userData = null) {
		animator.SetTrigger ("land");
		SoundMgr.Instance.PlaySfx("FatBoyPawnDown");

	}

	void land_Exit(object userData = null) {
		animator.ResetTrigger ("land");
	}

	void think_Enter(object userData = null) {
		animator.SetTrigger ("think");	
	}

	void think_Exit(object userData = null) {
		animator.ResetTrigger ("think");
	}

	void fly_Enter(object userData = null) {
		// If the fly clip is already playing, it restarts from normalized time 0 instead of
		// setting a trigger.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName ("fly")) {
			animator.Play ("fly", -1, 0);
		} else {
			animator.SetTrigger ("fly");	
		}
			
	}

	void fly_Exit(object userData = null) {
		animator.ResetTrigger ("fly");
	}

	void flyDown_Enter(object userData = null) {
		animator.SetTrigger ("flyDown");
	}

	void flyDown_Exit(object userData = null) {
		animator.ResetTrigger ("flyDown");
	}
	#endregion

	void Jump() {
		ChangeState (FatBoyState.jump);
	}

	public void JumpInFuture(float time) {
		// Invoke finds the method by its name string, so renaming Jump stops this call without a
		// compile error.
		Invoke ("Jump", time);
	}

	public void ChangeActionState(object stateParam) {
		string state = (string)stateParam;
		ChangeFatBoyState (state);
	}

	public void ChangeFatBoyState(string state) {
		// Unknown strings log an error and fall back to stand, so ChangeState always gets a valid
		// state.
		FatBoyState enumState = FatBoyState.stand;
		switch (state) {
		case "stand":
			enumState = FatBoyState.stand;
			break;
		case "run":
			enumState = FatBoyState.run;
			break;
		case "jump":
			enumState = FatBoyState.jump;
			break;
		case "land":
			enumState = FatBoyState.land;
			break;
		case "lip":
			enumState = FatBoyState.lip;
			break;
		case "talk":
			enumState = FatBoyState.talk;
			break;
		case "fly":
			enumState = FatBoyState.fly;
			break;
		case "flyDown":
			enumState = FatBoyState.flyDown;
			break;
		case "think":
			enumState = FatBoyState.think;
			break;
		default:
			Debug.LogError ("state not found state: " + state);
			break;
		}

		ChangeState (enumState);
	}

	/// <summary>
	/// The jump clip leads into fly, and lip, land and think each return to stand.
	/// </summary>
	void AnimeEnd_jump () {
		ChangeState (FatBoyState.fly);
	}

	void AnimeEnd_lip () {
		ChangeState (FatBoyState.stand);
	}

	void AnimeEnd_land () {
		ChangeState (FatBoyState.stand);
	}

	void AnimeEnd_think () {
		ChangeState (FatBoyState.stand);
	}

	public void EnableNextTrigger() {
		if (toTriggerControlTips != null) {
			toTriggerControlTips.gameObject.SetActive (true);
		}
	}

	/// <summary>
	/// Sets the run state and moves in a straight line to nextSectionTargetTrans over
	/// gotoNextSectionTime. It then stands, waits 1 second, fades the skeleton alpha to 0 over 0.5
	/// seconds and deactivates the object.
	/// </summary>
	public void GoToNextSection(object param) {
		SetDirection (1);
		ChangeState (FatBoyState.run);

		if (toTriggerControlTips != null) {
			toTriggerControlTips.gameObject.SetActive (true);
		}


		myTrans.DOPath (new Vector3[] {
			myTrans.position,
			nextSectionTargetTrans.position
		}, gotoNextSectionTime, PathType.Linear, PathMode.Full3D).SetEase (Ease.Linear).OnComplete (() => {
			ChangeState (FatBoyState.stand);
			SkeletonAnimator sa = GetComponent<SkeletonAnimator> ();
			Sequence seq = DOTween.Sequence ();

			seq.AppendInterval (1);
			seq.Append(DOTween.ToAlpha (() => {
				return sa.skeleton.GetColor ();
			}, x => {
				sa.skeleton.SetColor (x);
			}, 0, 0.5f));
			seq.AppendCallback (() => {
				gameObject.SetActive(false);
			});
		});
	}

	/// <summary>
	/// Any dir of zero or less faces left.
	/// </summary>
	public void SetDirection(int dir) {
		if (dir > 0) {
			transform.localScale = new Vector2 (1 * originalDir, 1);
		} else {
			transform.localScale = new Vector2 (-1 * originalDir, 1);
		}
	}

	public void ChangePath(SWS.PathManager pm) {
	}

	public void StartPhase2() {
		proxyAnimator.Play("FatboyMoveWithTrack2");
	}
		
	/// <summary>
	/// A talk-only NPC gets back its original talk id and tips. If no battle is running, nothing
	/// happens. Otherwise the collider and animator are off for resetTime, and then the proxy track
	/// restarts at 0 and run is forced with "override".
	/// </summary>
	public void OnReset() {
		
		if (onlyTalk) {
			GetComponent<TalkrContrlTipsHandler>().id = originalTalkId;
			GetComponent<TalkrContrlTipsHandler>().SetCanDoTipsAction(true);
			return;
		}

		if (!inBattle) {
			return;
		}

		collider.enabled = false;
		SetDirection(1);
		animator.enabled = false;
		Sequence seq = DOTween.Sequence ();
		seq.AppendInterval (resetTime);
		seq.AppendCallback (() => {
			collider.enabled = true;
			if (proxyAnimator != null) {
				proxyAnimator.Play ("FatboyMoveWithTrack", -1, 0);		
			}
			animator.enabled = true;
			ChangeState(FatBoyState.run, "override");
			inBattle = true;
		});
	}

	public void Talk(string id) {
		Talkr.instance.StartTalk (TalkBox.TalkboxType.Other, id, null, gameObject);
	}

	public void StoryTalk(string id) {
		Debug.Log ("[StoryTalk]");

		// Player input stays off until the talk's completion callback turns it back on.
		InputMgr.Instance.EnableInput (PlayerControllerDemo.Instance, false);
		Talkr.instance.StartTalk (TalkBox.TalkboxType.Other, id, ()=> {
			Debug.Log("enable input");
			InputMgr.Instance.EnableInput (PlayerControllerDemo.Instance, true);	
		}, gameObject);
	}

	/// <summary>
	/// The animator is disabled while paused. On resume the saved layer-0 state hash and normalized
	/// time are replayed, so each clip continues from where it stopped.
	/// </summary>
	public void OnPause (bool isPause) {
		if (isPause) {
			freezeStateSelf = animator.GetCurrentAnimatorStateInfo(0).fullPathHash;
			freezeTimeSelf = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
			animator.enabled = false;
			if (proxyAnimator != null) {
				freezeStateProxy = proxyAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash;
				freezeTimeProxy = proxyAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
				proxyAnimator.enabled = false;
			}
		} else {
			animator.enabled = true;
			animator.Play (freezeStateSelf, 0, freezeTimeSelf);
			if (proxyAnimator != null) {
				proxyAnimator.enabled = true;
				proxyAnimator.Play (freezeStateProxy, 0, freezeTimeProxy);
			}
		}
	}

	public void OnEntertBlock(ILevelBlock block) {

	}

	public void OnLeaveBlock(ILevelBlock block) {
		
	}

	public void OnPickingTime (float time) {

	}
}
