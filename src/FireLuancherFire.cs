/*
 * A pooled projectile that moves itself. Each unpaused frame, Update integrates velocity and
 * acceleration on TimeMgr time and counts toward disappearTime, returning the object to ObjectPool
 * when the time runs out. It also ends the noHurt window. Absorb(true) freezes the projectile and
 * tints it yellow; Absorb(false) starts a blue-tinted noHurtTime grace. Hitting "Land" or "Wall"
 * plays the disappear clip and pools the object when the clip ends. Reset clears per-shot state
 * for reuse and restores the disappearTime recorded at the last Fire.
 */
using UnityEngine;
using DG.Tweening;

public class FireLuancherFire : MonoBehaviour ,ILevelItem {
	Vector2 vel;
	Vector2 accel;
	GameLogicMgr logic;

	Vector2 tempVec2;

	Transform myTrans;
	public float disappearTime;
	public float originalDisappearTime;
	float disappearTimer;

	ObjectPool op;

	bool absorbed;
	SpriteRenderer sprite;
	int oldOrder;

	new Collider2D collider;

	public float noHurtTime;
	public Animator disappearAnimator;
	public AnimationClip disappearClip;

	float noHurtTimer;
	bool noHurt;
	
	bool fireByPlayer;

	bool disappearing;
	Sequence disappearSequence;

	public bool isFireByPlayer() {
		return fireByPlayer;
	}

	public void FireByPlayer() {
		fireByPlayer = true;
	}

	/// <summary>
	/// The fire can hurt only when it is not held by a container and not in its grace window.
	/// </summary>
	public bool Hurtable() {
		return !absorbed && !noHurt;
	}

	public void Fire(Vector2 vel,Vector2 accel) {
		this.vel = vel;
		this.accel = accel;
		// Records the current disappearTime as the value Reset restores, so callers set
		// disappearTime before calling Fire.
		originalDisappearTime = disappearTime;
	}

	void InterpolatePos(float dt) {
		tempVec2 = myTrans.position;
		// Velocity is updated before position is moved. For example, vel (1,0), accel (2,0) and dt
		// 0.5 give vel (2,0) and a move of 1 unit.
		vel += accel * dt;
		tempVec2.x += vel.x * dt;
		tempVec2.y += vel.y * dt;
		myTrans.position = tempVec2;
	}

	void Awake() {
		myTrans = transform;
		sprite = GetComponent<SpriteRenderer>();
		oldOrder = sprite.sortingOrder;
		collider = GetComponent<BoxCollider2D>();
	}

	// Use this for initialization
	void Start () {
		logic = GameLogicMgr.Instance;
		op = ObjectPool.instance;
		// Registers itself as a level item of the current section.
		logic.RegisterLevelItem(logic.currSection,this);
		originalDisappearTime = disappearTime;
	}

	public void Absorb(bool absorbed) {
		this.absorbed = absorbed;
		if(absorbed) {
			// While absorbed, Update returns early, so the fire neither moves nor expires, and the
			// zeroed timer gives it a full lifetime after release.
			sprite.sortingOrder = oldOrder + 1;
			sprite.DOColor(Color.yellow,0.4f);
			disappearTimer = 0; 
		}else {
			// Starts the grace window that Update counts down. The tint sequence adds up to
			// noHurtTime + 0.1 s: for noHurtTime 1, that is 0.2 s to blue, a 0.8 s hold, then 0.1
			// s back to white.
			noHurt = true;
			noHurtTimer = 0; //显示无敌计时
			disappearTimer = 0;
			Sequence s = DOTween.Sequence();
			s.Append(sprite.DOColor(Color.blue,noHurtTime / 5f));
			s.AppendCallback(delegate {
				sprite.sortingOrder = oldOrder;
			});
			s.AppendInterval(noHurtTime  / 5f * 4);
            s.Append(sprite.DOColor(Color.white,0.1f));
		}
	}

	public void Reset() {
		// A disappear still pending would pool the object again, maybe after it is reused.
		if(disappearSequence != null) {
			disappearSequence.Kill();
		}
		disappearTimer = 0;
		sprite.color = Color.white;
		absorbed = false;
		noHurt = false;
		noHurtTimer = 0;
		fireByPlayer = false;
		disappearing = false;
		disappearTime = originalDisappearTime;
		collider.enabled = true;

	}

	#region ILevelItem implementation

	public void OnReset ()
	{
		Reset();
		// Resets the projectile and then returns it to the pool.
		op.PoolObject(gameObject);
	}

	public void OnPause (bool pasue)
	{
	}

	#endregion

	void OnTriggerEnter2D(Collider2D coll) {
		string tag = coll.gameObject.tag;
		if(tag == "Land" || tag == "Wall") {
			disappearAnimator.Play("disappear");
			disappearing = true;
			// The collider is turned off so no further hits register. The disappearing flag stops
			// movement while the clip plays, and the sprite is made transparent so only the
			// disappear animation shows.
			collider.enabled = false;
			Color c = Color.white;
			c.a = 0;
			sprite.color = c;
			Sequence s = DOTween.Sequence();
			// The object is pooled once the clip's full length has passed.
			s.AppendInterval(disappearClip.length);
			s.AppendCallback(delegate {
				OnReset();
			});
			disappearSequence = s;
		}
	}

	public void Prewarm(float time) {
		// Counts the prewarm time toward the lifetime, so a prewarmed shot expires that much
		// sooner.
		disappearTimer = time;
		// Closed-form constant-acceleration displacement, v t + a t² / 2. For example, vel (4,0),
		// accel (2,0) and time 1 move the shot 5 units along x.
		float x = vel.x * time + 0.5f * accel.x * time * time;
		float y = vel.y * time + 0.5f * accel.y * time * time;
		Vector2 delta = new Vector2(x,y);
		tempVec2 = myTrans.position;		
		tempVec2 += delta;
		myTrans.position = tempVec2;
	}

	// Update is called once per frame
	void Update () {
		if(logic.IsPause()) {
			return;
		}
		if(absorbed) {
			return;
		}
		// A disappearTime of 0 turns off expiry entirely.
		if(disappearTime != 0) {
			disappearTimer += TimeMgr.instance.deltaTime;
		}
		if(disappearTime != 0 && disappearTimer > disappearTime) {
			// Expired shots reset and go back to the pool, and the early return skips the rest of
			// Update for this frame.
			Reset();
			op.PoolObject(gameObject);
			return;
		}
		if(noHurt) {
			noHurtTimer += TimeMgr.instance.deltaTime;
			// Ends the grace window once noHurtTime has passed in TimeMgr time.
			if(noHurtTimer > noHurtTime) {
				noHurtTimer = 0;
				noHurt = false;
			}
		}



		// Once the disappear sequence has started, the projectile stays where it hit.
		if(!disappearing) {
			InterpolatePos(TimeMgr.instance.deltaTime);
		}
	}

	#region ILevelItem implementation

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
