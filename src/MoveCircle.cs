/*
 * Turns centerTrans from a start angle at a constant rate for a set duration, then snaps it to the
 * end angle.
 */
using UnityEngine;
using PELTARO;
public class MoveCircle : MonoBehaviour
{
	public Transform centerTrans;
	Transform myTrans;
	float radius;
	bool emmit;
	float rotateTime;
	float rotateTimer;
	float endDegree;
	float speed;

	void Awake ()
	{
		myTrans = transform;
	}

	void Update ()
	{
		if (emmit) {
			centerTrans.Rotate (0f, 0f, speed * SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime); 
			rotateTimer += SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
			if (rotateTimer >= rotateTime) {
				emmit = false;
				rotateTimer = 0;
				centerTrans.rotation = Quaternion.Euler (0f, 0f, endDegree);
			}
		}
	}

	public void Emmit (float startDegree, float endDegree, float duration)
	{
		emmit = true;
		// Speed is a magnitude, so the turn is always toward increasing z. For example, 0 to 90
		// over 2 seconds gives 45 degrees per second.
		speed = Mathf.Abs (endDegree - startDegree) / duration;
		rotateTime = duration;
		this.endDegree = endDegree;
		centerTrans.rotation = Quaternion.Euler (0f, 0f, startDegree);
	}
}
