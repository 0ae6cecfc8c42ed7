/*
 * A turret that spawns pooled FireLuancherFire shots. Update does nothing while paused, while stop
 * is set, or until startDelay has passed in TimeMgr time. After that it runs one of three modes:
 * turn toward the player, spin at autoRotateSpeed, or fire rings of circleFireNum shots. The first
 * two modes hold their turn while firingTime passes before each shot spawns. _Fire places each
 * shot at the launcher inside the same parent and launches it, then either advances it by a
 * prewarm time or scales and fades it in. OnReset restores rotation and timers and calls Prewarm,
 * which spawns the rings that would already be in flight.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using PELTARO;

public class FireLauncher : MonoBehaviour,ILevelItem {
	public enum Behaviour {
		autoTrackPlayer,
		autoRotate,
		cirleFire,
	}

	public Behaviour behaviour;
	Transform myTrans;
	Transform targetTrans;
	public float speed;
	public float autoRotateSpeed;
	public float fireInterval;
	/// <summary>
	/// The wait between starting a shot and spawning it; the firing flag is set during this wait.
	/// </summary>
	public float firingTime;
	public float fireSpeed; //这里用的是初速度,而不是加速度,正常来说应该用加速度!!
	public float fireAccel;
	/// <summary>
	/// Copied to each shot. A value of 0 makes the shot never expire on its own.
	/// </summary>
	public float defaultFireDisappearTime = 10;
	public int circleFireNum;
	public float circleFireDelay;
	public float startDelay;
	float startDelayTimer;
	public bool shootAtStart;

	public bool stop;

	public bool shootFadein;
	public float shootFadeinTime;
	public float prewarmTime; //预热，加速自动开火的速度

	GameLogicMgr logic;

	ObjectPool op;

	float fireTimer;

	//indicates whether firing animate is playing or not
	bool firing;

	Quaternion startQuat;

	// Use this for initialization
	void Start () {
		myTrans = this.transform;
		targetTrans = PlayerControllerDemo.Instance.transform;
		logic = GameLogicMgr.Instance;
		op = ObjectPool.instance;
		startQuat = myTrans.rotation;
		// Preloading the timer lets the first shot go on the first frame after startDelay, since
		// any deltaTime then pushes fireTimer past fireInterval.
		if(shootAtStart) {
			fireTimer = fireInterval;
		}
	}

	void _Fire(Vector2 dir,float v0,float a,float _prewarmTime = 0) {
		GameObject go;
		if(behaviour == Behaviour.cirleFire) {
			// Ring shots come from a different pool type than single shots.
			go = op.GetObjectForType("fireLauncherFirePhase2",false);
		}else {
			go = op.GetObjectForType("fireLauncherFire",false);
		}
		go.SetActive(true);
		FireLuancherFire f = go.GetComponent<FireLuancherFire>();
		f.Reset();
		go.transform.parent = myTrans.parent;
		// The shot takes the launcher's local position under the same parent, so both share one
		// local space.
		go.transform.localPosition = myTrans.localPosition;
		Vector2 normalizedDir = dir.normalized;
		// The shot's right axis points along its direction of travel.
		go.transform.right = normalizedDir;
		f.disappearTime = defaultFireDisappearTime;
		f.Fire(normalizedDir * v0,normalizedDir * a);

		// Prewarmed shots skip the fade-in, because they are placed as if already in flight.
		if(_prewarmTime > 0) {
			f.Prewarm(_prewarmTime);
		}else if(shootFadein) {
			// The shot starts at zero scale and zero alpha, and both tween to 1 over
			// shootFadeinTime.
			go.transform.localScale = new Vector3(0,0,0);
			Color c = Color.white;
			c.a = 0;
			go.GetComponent<SpriteRenderer>().color = c;
			go.transform.DOScale(new Vector3(1,1,1),shootFadeinTime);
			go.GetComponent<SpriteRenderer>().DOFade(1,shootFadeinTime);
		}
	}

	void OnFired() {

	}

	IEnumerator Fire(float after,Vector2 dir,float v0,float a) {
		firing = true;
		// SendMessage reaches every component on this GameObject. The empty OnFired below gives it
		// a receiver even when no other script handles the message.
		SendMessage("OnFired");
		// WaitForSeconds runs on Unity's scaled time, not on TimeMgr, so pausing through
		// GameLogicMgr does not stop this wait.
		yield return new WaitForSeconds(after);
		_Fire(dir,v0,a);
		firing = false;
	}

	IEnumerator _FireCircle(float after,Vector2 dir,float v0,float a,float _prewarmTime = 0) {
		yield return new WaitForSeconds(after);
		_Fire(dir,v0,a,_prewarmTime);
	}

	IEnumerator FireCircle(float after,int num,float v0,float a,float _prewarmTime = 0) {
		yield return new WaitForSeconds(after);
		// Spreads shots evenly around a full turn, starting from the launcher's right. For
		// example, num 8 gives 45° steps at 0, 45, ... 315, each delayed circleFireDelay more than
		// the last. With num 0 the loop does not run.
		float bias = 360f / num;
		float delay = 0;
		Vector2 dir = myTrans.right;

		for(int i = 0 ; i < num ; i ++) {
			StartCoroutine(_FireCircle(delay,dir,v0,a,_prewarmTime));
			dir = Quaternion.Euler(0,0,bias) * dir;
			delay += circleFireDelay;
		}
	}

	// Update is called once per frame
	void Update () {
		if(logic.IsPause()) {
			return;
		}
		if(stop) {
			return;
		}
		startDelayTimer += TimeMgr.instance.deltaTime;
		if(startDelayTimer < startDelay) {
			return ;
		}
		fireTimer += TimeMgr.instance.deltaTime;
		// The raw offset to the player; _Fire normalizes it before use.
		Vector2 delta = targetTrans.position - myTrans.position;
		switch(behaviour) {
		case Behaviour.autoTrackPlayer:
			if(!firing) {
				float playerAngle = Mathf.Atan2(delta.y,delta.x) * Mathf.Rad2Deg;
				float currAngle = Mathf.Atan2(myTrans.right.y,myTrans.right.x) * Mathf.Rad2Deg;
				// Each frame closes a fraction deltaTime * speed of the angle gap. For example, at
				// 0° facing a player at 90° with dt 0.02 and speed 5, the turret turns 90 * 0.1 =
				// 9°.
				myTrans.rotation = Quaternion.Euler(0,0,currAngle + (playerAngle - currAngle) * TimeMgr.instance.deltaTime * speed);	
				// fireTimer keeps counting during a wind-up, but a shot is only started when no
				// wind-up is running.
				if(fireTimer > fireInterval) {
					fireTimer = 0;
					StartCoroutine(Fire(firingTime,delta,fireSpeed,fireAccel));
				}
			}
			break;
		case Behaviour.autoRotate:
			if(!firing) {
				float currAngle = Mathf.Atan2(myTrans.right.y,myTrans.right.x) * Mathf.Rad2Deg;
				float angle = currAngle + autoRotateSpeed * TimeMgr.instance.deltaTime;
				myTrans.rotation = Quaternion.Euler(0,0,angle);
				if(fireTimer > fireInterval) {
					fireTimer = 0;
					StartCoroutine(Fire(firingTime,myTrans.right,fireSpeed,fireAccel));
				}
			}
			break;
		case Behaviour.cirleFire:
			// Ring mode ignores the firing flag and never rotates the launcher.
			if(fireTimer > fireInterval) {
				fireTimer = 0;
				StartCoroutine(FireCircle(firingTime,circleFireNum,fireSpeed,fireAccel));
			}
			break;
		}
	}

	IEnumerator _Prewarm(float delay) {
		yield return new WaitForSeconds(delay);
		Prewarm();
	}

	void Prewarm() {
		if(!(behaviour == Behaviour.cirleFire && prewarmTime > 0)) {
			return;
		}
		//这个值是不能执行cirlefire的时候,还要预热的值
		float s = prewarmTime - startDelay;

		// Example: prewarmTime 5, startDelay 1 and fireInterval 1.5 give s = 4 and two bursts
		// prewarmed by 1 s and 2.5 s. fireTimer becomes 4 % 1.5 = 1, and the start delay is
		// treated as over.
		if(s > 0) {

			int burstCount = Mathf.FloorToInt(s / fireInterval);
			for(int i = 0 ; i < burstCount ; i ++) {
				StartCoroutine(FireCircle(0,circleFireNum,fireSpeed,fireAccel,startDelay + i * fireInterval));
			}
			fireTimer = s % (fireInterval);
			startDelayTimer = startDelay;
		}else {
			// When prewarmTime does not exceed startDelay, only the remaining part of the delay is
			// left. For example, prewarmTime 0.5 with startDelay 1 leaves 0.5 s.
			startDelayTimer = prewarmTime;
		}
	}

	#region ILevelItem implementation

	public void OnReset ()
	{
		fireTimer = 0;
		firing = false;
		// Rotation is restored before Prewarm, so prewarmed rings start from the original facing.
		myTrans.rotation = startQuat;
		startDelayTimer = 0;
		Prewarm();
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
