/*
 * Catches a fire projectile and relaunches it. On entry by a "launcherFire" collider while empty,
 * it stores the FireLuancherFire, stops it, pulls it to its own position over 0.1 s and parents
 * it. Action, reached through Attackable, unparents the fire and turns it to this transform's up
 * over 0.1 s. It then fires the projectile at fireSpeed and fireAccel and marks it as player fire.
 * With needCooldown it retracts and turns off its BoxCollider2D, and Available stays false until
 * the cooldown ends. With once set, it fades out and deactivates instead. OnReset completes any
 * cooldown and restores all state.
 */
using UnityEngine;
using DG.Tweening;

public class FireContainer : Attackable,ILevelItem {
	public float fireSpeed;
	public float fireAccel;
	public bool needCooldown;
	public float cooldownTime;
	public bool isOverrideFireDisappearTime;
	public float overrideFireDisappearTime;
	public bool once;

	/// <summary>
	/// The fire's sort order is restored to this value if it leaves without being launched.
	/// </summary>
	[SerializeField][ReadOnly]
	int originalFireSpriteOrder = 290;
	/// <summary>
	/// The sort order given to a fire while it is caught and when it is launched.
	/// </summary>
	[SerializeField][ReadOnly]
	int fireAbsorbedSpriteOrder = 230;


	#region On wait for cooldown
	float cooldownTimer;
	#endregion
	bool isCoolDown;

	Transform myTrans;
	FireLuancherFire currFire ;
	/// <summary>
	/// fireIn marks that a fire entered. fireAbsorbed marks that Absorb actually captured it.
	/// Action needs both fireAbsorbed and a non-null currFire.
	/// </summary>
	bool fireIn;
	bool fireAbsorbed;
	GameLogicMgr logic;

	Animator animator;
	Color originalColor;
	Sequence currCoolDownSequence;


	void Awake() {
		myTrans = transform;
		animator = GetComponent<Animator>();
	}

	// Use this for initialization
	void Start () {
		base.Start();
		logic = GameLogicMgr.Instance;
	}

	/// <summary>
	/// Overridden with an empty body, so timed animation requests from Attackable have no effect on
	/// this container.
	/// </summary>
	public override void PlayAnimationAfterTime (string name, float time)
	{
	}

	void CoolDown() {
		isCoolDown = true;
		currCoolDownSequence = DOTween.Sequence();
		animator.Play("retract");
		// Turning the collider off as the first step stops a new fire from entering while the
		// container is retracted.
		currCoolDownSequence.AppendCallback(delegate {
			gameObject.GetComponent<BoxCollider2D>().enabled = false;
		});
		if(once) {
			// The 0.5 s interval runs alongside the independent 0.5 s fades below, so the object
			// deactivates just as the sprites reach zero alpha.
			currCoolDownSequence.AppendInterval(0.5f);
			SpriteRenderer[] sprs = this.gameObject.transform.GetComponentsInChildren<SpriteRenderer>();
			foreach(SpriteRenderer spr in sprs) {
				spr.DOFade(0,0.5f);
			}
			currCoolDownSequence.AppendCallback(delegate {
				this.gameObject.SetActive(false);
			});
		}else {
			// Timeline after retracting: wait cooldownTime, play "extend", wait 1 s, then accept
			// fire again. For example, a cooldownTime of 2 re-enables the collider about 3 s after
			// Action.
			currCoolDownSequence.AppendInterval(cooldownTime);
			currCoolDownSequence.AppendCallback(delegate{
				animator.Play("extend");
			});
			currCoolDownSequence.AppendInterval(1);
			currCoolDownSequence.AppendCallback(delegate {
				isCoolDown = false;
				currCoolDownSequence = null;
				gameObject.GetComponent<BoxCollider2D>().enabled = true;
			});
		}
	}

	public override bool Action (Attackable _next)
	{
		if(currFire != null && fireAbsorbed) {
			currFire.transform.parent = myTrans.parent;
			currFire.Absorb(false);
			currFire.GetComponent<SpriteRenderer>().sortingOrder = fireAbsorbedSpriteOrder;
			if(isOverrideFireDisappearTime) {
				currFire.disappearTime = overrideFireDisappearTime;
			}
			// A z angle of the container's z + 90 points the fire's right axis, its travel
			// direction, along the container's up. A container at 0° gives a fire at 90°, which
			// moves along (0,1).
			currFire.transform.DORotate(new Vector3(0,0,myTrans.eulerAngles.z + 90),0.1f)
				.OnComplete(delegate {
					// currFire may have been cleared during the 0.1 s turn, for example by
					// OnReset.
					if(currFire != null) {
						currFire.Fire(myTrans.up * fireSpeed,myTrans.up * fireAccel);
						currFire.FireByPlayer();
						fireIn = false;
						currFire = null;
					}
					fireAbsorbed = false;
				});
			if(needCooldown) {
				// Cooldown starts right away, so the retract animation overlaps the 0.1 s turn.
				CoolDown();
			}


		}else {

		}


		// Returns true even when nothing was caught.
		return true;
	}

	public override bool Available ()
	{
		return !isCoolDown;
	}

	void Absorb() {
		if(currFire == null) {
			return;
		}
		fireAbsorbed = true;
		currFire.Absorb(true);
		currFire.GetComponent<SpriteRenderer>().sortingOrder = fireAbsorbedSpriteOrder;
		// Zero velocity and acceleration stop the fire's own movement, so the DOMove tween alone
		// brings it to the container.
		currFire.Fire(Vector2.zero,Vector2.zero);
		currFire.transform.DOMove(myTrans.position,0.1f)
			.OnComplete(delegate {
				// Parenting waits until the move finishes, and is skipped if the fire left or was
				// reset meanwhile.
				if(currFire != null) {
					currFire.transform.parent = myTrans;
				}
			});
		currFire.transform.DORotate(new Vector3(0,0,myTrans.eulerAngles.z + 90),0.1f);
	}

	void Update() {
		if(logic.IsPause()) {
			return;
		}

	}

	void OnTriggerEnter2D(Collider2D other) {
		string tag = other.gameObject.tag;
		// Only one fire is held at a time; others entering while fireIn is set are ignored.
		if(tag == "launcherFire" && !fireIn) {
			fireIn = true;
			currFire = other.gameObject.GetComponent<FireLuancherFire>();
			Absorb();
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		string tag = other.gameObject.tag;
		if(tag == "launcherFire" &&  fireIn) {
			FireLuancherFire f = other.gameObject.GetComponent<FireLuancherFire>();
			// Exits of fires other than the held one are ignored.
			if(currFire == f) {
				fireIn = false;
				currFire.GetComponent<SpriteRenderer>().sortingOrder = originalFireSpriteOrder;
				currFire = null;
			}
		}
	}



	#region implemented abstract members of ILevelItem

	public void OnReset ()
	{
		// Passing true includes inactive children, so sprites faded out by a once cooldown come
		// back.
		SpriteRenderer[] sprs = this.gameObject.transform.GetComponentsInChildren<SpriteRenderer>(true);
		foreach(SpriteRenderer spr in sprs) {
			spr.DOFade(1,0.1f);
		}
		if(currCoolDownSequence != null) {
			// Finishing any pending cooldown first means the active state, collider and flags set
			// on the lines below are what remain.
			currCoolDownSequence.Complete();
		}
		gameObject.SetActive(true);
		animator.Play("extend");
		gameObject.GetComponent<BoxCollider2D>().enabled = true;
		fireIn = false;
		fireAbsorbed = false;
		currFire = null;
		isCoolDown = false;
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
