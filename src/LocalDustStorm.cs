/*
 * Cycles a dust storm through idle, a transition and a harmful phase, and resets the level if the
 * player is inside while it is harmful. State 0 counts up to interval, state 2 lasts
 * transitionTime with the collider and emission on, and state 1 lasts hurtTime while Hurtable is
 * true, then goes back to 0. OnReset restores the starting timer and turns everything off.
 */
using UnityEngine;
using PELTARO;
using DG.Tweening;

public class LocalDustStorm : MonoBehaviour,ILevelItem {

	public float transitionTime = 1;

	public float hurtTime;
	public float interval;
	public float startDelay;
	public bool activeAtStart;

	public ParticleSystem ps;

	private bool isHurt;
	private float timer;
	private bool playerIn;
	/// <summary>
	/// 0 idle, 2 transition, 1 harmful; the order of the cycle is 0 → 2 → 1 → 0.
	/// </summary>
	private int state;
	private BoxCollider2D boxCollider;
	private SpriteRenderer sprite;

	public bool Hurtable() {
		return isHurt;
	}

	void OnTriggerEnter2D (Collider2D other) {
		if(other.CompareTag("Player")) {
			playerIn = true;
		}
	}

	void OnTriggerExit2D (Collider2D other) {
		if(other.CompareTag("Player")) {
			playerIn = false;
		}
	}

	void Awake() {
		sprite = GetComponent<SpriteRenderer>();
		if(sprite != null) {
			sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,0);
		}

		boxCollider = GetComponent<BoxCollider2D>();
		boxCollider.enabled = false;
	}

	public void OnReset() {
		if(activeAtStart) {
			// Starting at interval makes the first storm come as soon as the delay has passed.
			// With an interval of 3 and a delay of 1 the timer starts at 2 and fires after 1
			// second.
			timer = interval;	
		} else {
			timer = 0;
		}
		timer -= startDelay;
		state = 0;
		isHurt = false;
		playerIn = false;

		boxCollider.enabled = false;
		if(ps != null) 
			ps.enableEmission = false;
		if(sprite != null) {
			sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,0);
		}
	}

	public void OnPause(bool isPause) {
		
	}

	// Use this for initialization
	void Start () {
		if(activeAtStart) {
			timer = interval;	
		}
		timer -= startDelay;
	}
	
	// Update is called once per frame
	void Update () {
		// While the game is paused all timers hold still.
		if(GameLogicMgr.Instance.IsPause())
			return;

		switch(state) {
		case 0:
			timer += TimeMgr.instance.deltaTime;
			if(timer >= interval) {
				state = 2;
				timer = 0;

				if(ps != null) 
					ps.enableEmission = true;
				boxCollider.enabled = true;
				if(sprite != null) {
					// The sprite darkens over the transition and turns red once the tween ends.
					sprite.DOColor(Color.black,transitionTime).OnComplete(()=>{
						sprite.color = Color.red;
					});
				}
			}
			break;
		case 1:
			timer += TimeMgr.instance.deltaTime;
			if(timer >= hurtTime) {
				state = 0;
				timer = 0;
				isHurt = false;
				if(ps != null) 
					ps.enableEmission = false;
				boxCollider.enabled = false;
				if(sprite != null) {
					sprite.DOFade(0,transitionTime).OnComplete(()=>{
						sprite.color = new Color(sprite.color.r,sprite.color.g,sprite.color.b,0);
					});
				}
			}

			// This runs on every frame of the harmful state, including the frame on which it ends.
			if(playerIn) 
				GameLogicMgr.Instance.Reset();

			break;
		case 2:
			timer += TimeMgr.instance.deltaTime;
			if(timer >= transitionTime) {
				state = 1;
				timer = 0;
				isHurt = true;
			}
			break;
		}
	}

	public void OnEntertBlock (ILevelBlock block)
	{
	}
	
	public void OnLeaveBlock (ILevelBlock block) { 
	}

	public void OnPickingTime(float time) {

	}
}
