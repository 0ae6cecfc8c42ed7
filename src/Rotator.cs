/*
 * Spins the object about z at speed degrees per second times direction, scaled by TimeMgr. When a
 * door or area trigger is required, it waits until OnActive or a Player entering the area starts
 * it, then keeps spinning. OnReset acts only with needReset set, restoring the start rotation and
 * direction and re-arming the wait.
 */
using UnityEngine;
using PELTARO;

public class Rotator : MonoBehaviour, IDoorTriggerable, IArearTriggerable, ILevelItem {
	public float speed;
	public bool needReset = false;
	public bool needAreaTrigger;
	public bool needDoorTrigger;
	public int direction=1;
	
	Transform myTrans;
	Quaternion initQuat;
	int originalDirection;

	//目前的需求，转板只需要触发一次即可
	bool triggered = true;
	
	void Awake (){
		myTrans = transform;

		initQuat = myTrans.rotation;
		triggered = true;
		if (needDoorTrigger || needAreaTrigger) {
			triggered = false;
		}
		// Saved so OnReset can undo any change made to direction during play.
		originalDirection = direction;
	}
	
	// Use this for initialization
	void Start () {
		
	}
	
	public void OnReset()
	{
		if (!needReset) {
			return;
		}
		direction = originalDirection;
		myTrans.rotation = initQuat;
		triggered = true;
		if (needDoorTrigger || needAreaTrigger) {
			triggered = false;
		}
	}
	
	public void OnPause(bool isPause)
	{
		
	}

	void Update ()
	{
		if (GameLogicMgr.Instance != null && GameLogicMgr.Instance.IsPause ()) {
			return;
		}
		if (!triggered) {
			return;
		}
		float rotation = myTrans.rotation.eulerAngles.z;
		// eulerAngles.z comes back in 0 to 360, so adding the step and rebuilding the quaternion
		// wraps without a jump.
		myTrans.rotation = Quaternion.Euler (0f, 0f, rotation + direction * speed * SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime);
	}
	
	public void OnAreaTriggerEnter(Collider2D coll)
	{

		if (coll.CompareTag ("Player")) {
			triggered = true;
		}
	}
	
	public void OnAreaTriggerExit(Collider2D coll)
	{

	}
	
	public void OnActive (int index)
	{
		triggered = true;
	}
	
	public void OnEntertBlock(ILevelBlock block)
	{
		
	}
	
	public void OnLeaveBlock(ILevelBlock block)
	{
		
	}
	
	public void OnPickingTime(float time)
	{
		
	}
}
