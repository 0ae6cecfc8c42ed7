/*
 * Swings the object about the z axis like a pendulum between +maxDegree and -maxDegree. It uses a
 * constant angular acceleration whose sign flips each time the object crosses horizontal. Update
 * does the stepping, and it is held back by the game pause, by an unfired area trigger and by a
 * running reset. OnReset recomputes the motion and tweens back to the start angle.
 */
using UnityEngine;
using DG.Tweening;

public class AdvancedRotator : MonoBehaviour, IArearTriggerable, ILevelItem {
	public float maxDegree;
	public float timeOneCircle;
	public bool areaTrigger;
	
	Transform myTrans;
	
	/// <summary>
	/// Speed at horizontal. Update clamps to it and snaps to it on each crossing, so errors from
	/// frame steps do not build up.
	/// </summary>
	float maxAngularVel;
	float originalAngularVel;
	float angularVel;
	float angularAccel;

	bool isPaused;
	bool isAreaTriggered;
	bool inReset;

	Vector2 horizen = new Vector2(1f,0f);
	// Use this for initialization
	void Awake() {
		myTrans = transform;

		myTrans.rotation = Quaternion.Euler (0f, 0f, maxDegree);
		// A quarter of timeOneCircle is one leg, from an extreme to horizontal, so maxDegree =
		// a*s*s/2. Example: maxDegree 30, timeOneCircle 4 gives s = 1, angularAccel = -60 and
		// maxAngularVel = sqrt(2*60*30) = 60.
		float s = timeOneCircle / 4f;
		angularAccel = -2f * maxDegree / (s * s); 
		maxAngularVel = Mathf.Sqrt ( 2f * Mathf.Abs(angularAccel * maxDegree) );
		angularVel = 0f;
	}
	void Start () {
		
	}
	
	void Update () {
		if (GameLogicMgr.Instance.IsPause ()) {
			return;
		}
		if (areaTrigger && !isAreaTriggered) {
			return;
		}
		if (inReset) {
			return;
		}

		float rotation = myTrans.rotation.eulerAngles.z;
		angularVel += Time.smoothDeltaTime * angularAccel;
		angularVel = Mathf.Clamp (angularVel, -maxAngularVel, maxAngularVel);

		Vector2 nowVec = myTrans.rotation * horizen;
		// Atan2 of the rotated horizontal gives the signed angle in radians. Only its sign is
		// used, to tell which side of horizontal the object is on.
		float r = Mathf.Atan2 (nowVec.y, nowVec.x);

		if (r > 0) {
			myTrans.Rotate (0f, 0f, angularVel * Time.smoothDeltaTime);

			nowVec = myTrans.rotation * horizen;
			r = Mathf.Atan2 (nowVec.y, nowVec.x);
			// Crossing downward: the lower half starts at full speed, with the acceleration now
			// pushing back up.
			if (r < 0) {
				angularVel = -maxAngularVel;
				angularAccel = -angularAccel;
			}
		} else {
			myTrans.Rotate (0f, 0f, angularVel * Time.smoothDeltaTime);

			nowVec = myTrans.rotation * horizen;
			r = Mathf.Atan2 (nowVec.y, nowVec.x);
			
			if (r > 0) {
				angularAccel = -angularAccel;
				angularVel = maxAngularVel;
			}
		}
	}

	public void OnPause (bool pause){
		
	}
	public void OnReset (){
		if(areaTrigger) {
			isAreaTriggered = false;
		}

		// Recomputed because Update flips the sign of angularAccel on each crossing.
		float s = timeOneCircle / 4f;
		angularAccel = -2f * maxDegree / (s * s); 
		maxAngularVel = Mathf.Sqrt ( 2f * Mathf.Abs(angularAccel * maxDegree) );
		angularVel = 0f;

		// inReset stops Update until the sequence callback, after a 0.5 s pause and a 0.5 s turn
		// back to maxDegree.
		inReset = true;
		Sequence sequence = DOTween.Sequence ();
		sequence.AppendInterval (0.5f);
		sequence.Append (myTrans.DORotate (Quaternion.Euler (0f, 0f, maxDegree).eulerAngles, 0.5f, RotateMode.Fast));
		sequence.AppendCallback (()=>{
			inReset = false;
		});
	}
	public void OnEntertBlock (ILevelBlock block){
		
	}
	public void OnLeaveBlock (ILevelBlock block){
		
	}
	public void OnPickingTime (float time){
		
	}
	public void OnAreaTriggerEnter(Collider2D coll) {
		isAreaTriggered = true;
	}
	public void OnAreaTriggerExit(Collider2D coll) {
		
	}
}
