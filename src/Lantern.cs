/*
 * Lantern target that recoils when hit, plays light effects after a delay and drifts in wind.
 * While it is blown, Update integrates its position through the Integrator using the wind force
 * plus any braking acceleration. The wind enter and exit callbacks compute braking accelerations.
 * After the wind leaves, a reversal of velocity makes it glide back onto its SinMove path and
 * re-enable that path. OnReset freezes Update for 0.5 s before _Reset clears the motion state.
 * With needArearTrigger set, it stays idle until the player enters its area.
 */
using UnityEngine;
using System.Collections;
using PELTARO;
using DG.Tweening;

public class Lantern : Attackable, IBlowable, IArearTriggerable, ILevelItem {
    public Animator lightAnimator1;
    public Animator lightAnimator2;
    public Animator lightBackground;
    public GameObject particleEffectPrefab;

	public Transform upperFireTarget;
	public Transform bottomFireTarget;
	public Transform blowPinTargetTrans;

    public float windAffectFactor = 1f;
	public float dampingFactor = 1f;
	public float maxSpeedInWind = 0;
	public bool dampingInWindWhenEnter = false;
	public bool needArearTrigger = false;

	/// <summary>
	/// Squared so that speed checks compare against sqrMagnitude. It is computed once in Awake, so
	/// a later change to maxSpeedInWind has no effect.
	/// </summary>
	private float maxSpeedSquare = 0;
	private Animator animator;
	private Transform myTrans;
	private Integrator integrator;
	private SinMove sinmove = null;    // lantern will stay at destination by sin move
	private bool available = true, areaTriggered = true;
	private IBlowee currBlowee = null;
	private bool beBlowed = false;
	private bool isCollideWithWall = false;
	private Vector2 colldeNormal;
	private Vector2 lastVel = Vector2.zero;
	/// <summary>
	/// Extra braking acceleration computed on wind entry and added to the wind force while
	/// dampingInWindTimer counts down.
	/// </summary>
	private Vector2 dampingInWindAccel = Vector2.zero;
	/// <summary>
	/// The timer counts down from the braking time. When a decrement carries it below zero, the
	/// next blown frame strips velocity along intoWindDir and clears the braking.
	/// </summary>
	private float dampingInWindTime = 0;
	private float dampingInWindTimer = 0;
	/// <summary>
	/// Direction of motion at wind entry. Velocity along it is removed when braking ends, or on
	/// wind exit when there is no pin target.
	/// </summary>
	private Vector2 intoWindDir;

	private Collider2D collider;
	/// <summary>
	/// Set by OnReset and cleared by _Reset 0.5 s later; Update does nothing in between.
	/// </summary>
	private bool restting = false;
	/// <summary>
	/// The glide back to the sine path, kept so that React and OnReset can complete it at once.
	/// </summary>
	private Tween pinTween;

	void Awake() {
		animator = GetComponent<Animator>();
		collider = GetComponent<BoxCollider2D>();
        if (animator != null) {
			animator.StopPlayback();
		}
		myTrans = transform;
		integrator = GetComponent<Integrator>();
		sinmove = GetComponent<SinMove>();
		maxSpeedSquare = maxSpeedInWind * maxSpeedInWind;
		areaTriggered = !needArearTrigger;
	}

	void Start() {
		base.Start();
	}

	void OnTriggerEnter2D(Collider2D coll) {
		if (integrator == null) {
			return;
		}

		if (coll.CompareTag("Wall") || coll.CompareTag("Land")) {
			// Velocity is reversed and set to a random length of 0.4 to 0.5; for example, (3, 0)
			// becomes between (-0.4, 0) and (-0.5, 0). A zero velocity normalizes to zero and
			// stays zero.
			colldeNormal = -(integrator.vel.normalized);
			integrator.vel = colldeNormal * Random.Range(0.4f, 0.5f);
			isCollideWithWall = true;
		}
	}

	void OnTriggerExit2D(Collider2D coll) {
		if (integrator == null) {
			return;
		}

		if (coll.CompareTag("Wall") || coll.CompareTag("Land")) {
			isCollideWithWall = false;
		}
	}

	override public void Update() {
		if (GameLogicMgr.Instance.IsPause() || restting) {
			return;
		}

		if (!areaTriggered) {
			return;
		}

		base.Update();

		// Only a blown lantern is moved here; otherwise SinMove or tweens place it.
		if (beBlowed) {
			Vector2 oldPos = myTrans.position;
			if (currBlowee != null) {
				Vector2 accel = currBlowee.GetDir(this, oldPos) * currBlowee.GetPower(this, oldPos) * windAffectFactor + dampingInWindAccel;
				// Against a wall, the force is reversed and scaled by a random 0.3 to 1. It is
				// halved again if the next step would exceed the speed cap.
				if (isCollideWithWall) {
					accel = -accel * Random.Range(0.3f, 1);
				
					if ((integrator.vel + accel * TimeMgr.instance.deltaTime).sqrMagnitude > maxSpeedSquare) {
						accel *= 0.5f;
					}
				}

				integrator.accel = accel;

				// Outside braking, going over maxSpeedInWind zeroes this frame's acceleration,
				// which caps further speed-up without slowing the lantern.
				if (dampingInWindTimer == 0 && integrator.vel.sqrMagnitude > maxSpeedSquare) {
					integrator.accel = Vector2.zero;
				}
			}

			myTrans.position = integrator.Integrate(oldPos);
			Vector2 currVel = integrator.vel.normalized;

			// With the wind gone, a negative dot product between this frame's direction and the
			// last frame's means the motion has reversed. The lantern then makes this point the
			// sine path's origin and glides 0.5 s to the path's current position before SinMove
			// resumes.
			if (currBlowee == null && Vector2.Dot(currVel, lastVel) < 0) {
				beBlowed = false;
				sinmove.SetInitPos(oldPos);
				if (gameObject.name == "lantern (60)") {
					Debug.Log("lantern (60) blowed outsied accel: " + integrator.accel + " time: " + Time.time);
				}
				pinTween = myTrans.DOMove(sinmove.GetCurrentPos(), 0.5f).OnComplete(() => {
					sinmove.enabled = true;
					pinTween = null;
				});
			} else if (dampingInWindTimer > 0.0001f) {
				dampingInWindTimer -= TimeMgr.instance.deltaTime;
			} else if (dampingInWindTimer < -0.0001f) {
				Vector2 INTOWindVel = Vector3.Project(integrator.vel, intoWindDir);
				integrator.vel += -INTOWindVel;
				dampingInWindTimer = 0;
				dampingInWindAccel = Vector2.zero;
			}

			// Only the normalized direction is kept, since the reversal test needs nothing more.
			lastVel = currVel;
		}
	}

	IEnumerator _PlayAnimation(string name, float time) {
		yield return new WaitForSeconds(time);
		if (lightAnimator1 != null)	{
			animator.Play("hit3");
		}

		// The first light is turned within ±40° and the second 50 to 110° beyond it, so 10° gives
		// 60 to 120°.
		float rotate = Random.Range(-40f, 40f);
		if (lightAnimator1 != null)	{
			lightAnimator1.transform.rotation = Quaternion.Euler(0, 0, rotate);
			lightAnimator1.Play("lanternLight");
		}

		if (lightAnimator2 != null)	{
			lightAnimator2.transform.rotation = Quaternion.Euler(0, 0, rotate + Random.Range(50f, 110f));
			lightAnimator2.Play("lanternLightAlter");
		}

        if (lightBackground != null) {
            lightBackground.Play("lanternLightBackground");
        }

        if (particleEffectPrefab != null)
        {
            GameObject effect1 = GameObject.Instantiate(particleEffectPrefab);
            effect1.transform.parent = transform;
            effect1.transform.localPosition = Vector2.zero;
            effect1.transform.rotation = Quaternion.Euler(0, 0, 0);
            // One effect sits upright at the upper fire point and the other is flipped 180° at the
            // bottom one, and both are parented to the lantern.
            effect1.transform.position = upperFireTarget.position;

            GameObject effect2 = GameObject.Instantiate(particleEffectPrefab);
            effect2.transform.parent = transform;
            effect2.transform.localPosition = Vector2.zero;
            effect2.transform.rotation = Quaternion.Euler(0, 0, -180);
            effect2.transform.position = bottomFireTarget.position;
        }
	}

	override public void PlayAnimationAfterTime(string name, float time) {
		if (animator != null) {
			StartCoroutine(_PlayAnimation(name, time));
		}
	}

	override public void React(Vector2 dir, float delay = 0) {
		// A lantern that is being blown ignores hits.
		if (beBlowed) {
			return;
		}

		base.React(dir, 0);

		SinMove sinMove = GetComponent<SinMove>();
		// A glide back onto the sine path is finished first, so the path is on again after the
		// reaction.
		if (pinTween != null) {
			pinTween.Kill(true);
		}
		// The current SinMove state is saved so it is restored as it was, not forced on.
		bool sinEnabled = sinMove.enabled;
		sinMove.enabled = false;
		Vector2 oldPos = myTrans.position;
		// Integer Random.Range excludes its maximum, so the recoil is 25 to 29 units. The lantern
		// stays unavailable for the delay plus 0.5 s of movement.
		Vector2 dest = oldPos + dir.normalized * Random.Range(25, 30);
		Sequence sequence = DOTween.Sequence();
		available = false;

		// reaction
		sequence.AppendInterval(delay);
		sequence.Append(myTrans.DOMove(dest, 0.2f));
		sequence.Append(myTrans.DOMove(oldPos, 0.3f));
		sequence.AppendCallback(() => {
			sinMove.enabled = sinEnabled;
			available = true;
		});
	}

	override public bool Available() {
		return available;
	}

	void _Reset() {
		if (integrator != null) {
			integrator.vel = Vector2.zero;
			integrator.accel = Vector2.zero;
			lastVel = Vector2.zero;
			intoWindDir = Vector2.zero;
			dampingInWindAccel = Vector2.zero;
			dampingInWindTimer = 0;
			// Reset does not clear currBlowee, so a lantern still inside a wind resumes blowing
			// with zeroed velocity.
			if (currBlowee != null) {
				beBlowed = true;
			}
		}

		available = true;
		areaTriggered = !needArearTrigger;
		restting = false;
		if (gameObject.name == "lantern (60)") {
			Debug.Log("lantern (60) [_Reset] accel: " + integrator.accel);
		}
	}

	/// <summary>
	/// Blowing stops immediately and Update is frozen for the 0.5 s until _Reset runs. A lantern
	/// drifting after the wind has left, or tweening back, is put on its sine path again.
	/// </summary>
	public void OnReset() {
		if (beBlowed && currBlowee == null) {
			sinmove.enabled = true;
		}
		beBlowed = false;
		restting = true;
		if (gameObject.name == "lantern (60)") {
			Debug.Log("lantern (60) [OnReset] accel: " + integrator.accel);
		}
		if (pinTween != null) {
			pinTween.Kill(true);
		}
		Invoke("_Reset", 0.5f);
	}

	public void OnPause(bool isPause) {
	}

	public void _OnWindEnter(IBlowee wind) {
		if (integrator == null) {
			return;
		}

		if (gameObject.name == "lantern (60)") {
			Debug.Log("lantern (60) [_OnWindEnter] accel: " + integrator.accel);
		}

		// The sine path is turned off so that Update's integration controls the position.
		sinmove.enabled = false;

		currBlowee = wind;
		beBlowed = true;
		if (dampingInWindWhenEnter) {
			Vector2 dir = wind.GetDir(this, myTrans.position);
			Vector2 bias = wind.GetGO().transform.position - myTrans.position;
			Vector2 v0 = integrator.vel;
			float timeX;
			float timeY;

            if (bias.x == 0) {
                dampingInWindAccel.x = 0;

                timeX = 0;
            }
            else {
                // Braking comes from v² = 2ad over the distance to the wind object's position. For
                // v0.x = 4 and bias.x = 2, a.x = -16/4 = -4 and timeX = 1 s. The longer of the two
                // axis times becomes the braking time.
                dampingInWindAccel.x = -(v0.x * v0.x) / (2 * bias.x);
                if (dampingInWindAccel.x == 0) {
                    timeX = 0;
                }
                else {
                    timeX = Mathf.Abs(v0.x / dampingInWindAccel.x);
                }
            }

            if (bias.y == 0) {
				dampingInWindAccel.y = 0;

				timeY = 0;
			}
            else {
                dampingInWindAccel.y = -(v0.y * v0.y) / (2 * bias.y);
                if (dampingInWindAccel.y == 0) {
                    timeY = 0;
                }
                else {
                    timeY = Mathf.Abs(v0.y / dampingInWindAccel.y);
                }
            }

            dampingInWindTime = Mathf.Max(timeX, timeY);
            dampingInWindTimer = dampingInWindTime;
		}

		if (gameObject.name == "lantern (60)") {
			Debug.Log("dampingInWindTime: " + dampingInWindTime + "  dampingInWindTimer: " + dampingInWindTimer + " accel: " + integrator.accel);
		}
		
		intoWindDir = integrator.vel.normalized;
	}

	public void _OnWindExit(IBlowee wind) {
		if (integrator == null) {
			return;
		}

		// Exits from any wind other than the current one are ignored, so one overlapping wind
		// cannot end another's blow.
		if (currBlowee == null || wind != currBlowee) {
			return;
		}

		if (gameObject.name == "lantern (60)") {
			Debug.Log("lantern (60) [_OnWindExit] accel: " + integrator.accel);
		}

		Vector2 currPos = myTrans.position;
		if (blowPinTargetTrans == null) {
			// Without a pin target, the acceleration opposes the wind, scaled by dampingFactor,
			// and the into-wind velocity is dropped. The lantern then slows and turns back until
			// Update's reversal check sends it to the sine path.
			integrator.accel = -wind.GetDir(this, currPos) * wind.GetPower(this, currPos) * dampingFactor;
			Vector2 INTOWindVel = Vector3.Project(integrator.vel, intoWindDir);
			integrator.vel += -INTOWindVel;
		} else {
			Vector2 targetPos = blowPinTargetTrans.position;
			Vector2 bias = targetPos - currPos;
			Vector2 v0 = integrator.vel;

			if (gameObject.name == "lantern (60)") {
				Debug.Log("lantern (60) [_OnWindExit] bias: " + bias + " v0: " + v0);
			}

			if (bias.x == 0) {
				integrator.accel.x = 0;
			}
			else {
				// With a pin target, the same per-axis formula brakes toward it. For v0.y = -3 and
				// bias.y = -1.5, a.y = -9/-3 = 3.
				integrator.accel.x = -(v0.x * v0.x) / (2 * bias.x);
			}

			if (bias.y == 0) {
				integrator.accel.y = 0;
			}
			else {
				integrator.accel.y = -(v0.y * v0.y) / (2 * bias.y);
			}
		}

		if (gameObject.name == "lantern (60)") {
			Debug.Log("lantern (60) [_OnWindExit] accel: " + integrator.accel + " myPos: " + myTrans.position);
		}

		// Clearing this makes Update stop applying wind force and start watching for the velocity
		// reversal.
		currBlowee = null;
	}

	public Bounds GetBounds() {
		return new Bounds();
	}

	public void OnAreaTriggerEnter(Collider2D coll) {
		if (coll.CompareTag ("Player")) {
			// Only the player activates the lantern, and only _Reset turns it idle again.
			areaTriggered = true;
		}
	}

	public void OnAreaTriggerExit(Collider2D coll) {
	}

	public void OnEntertBlock(ILevelBlock block) {

	}

	public void OnLeaveBlock(ILevelBlock block) {
        
	}
}
