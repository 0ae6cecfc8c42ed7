/*
 * Drops an object under a constant downward acceleration until it would pass below a set height,
 * then disables itself.
 */
using UnityEngine;
using PELTARO;

public class LightDroper : MonoBehaviour {

	private Transform myTrans;
	private Vector2 accel;
	private Vector2 tempVec2;
	public float endPointY = -10112.9f;
	private Vector2 vel = Vector2.zero;

	// Use this for initialization
	void Start () {
		myTrans = transform;
		accel = new Vector2(0,-1080);
	}

	// Update is called once per frame
	void Update () {
		tempVec2 = myTrans.position;
		// Velocity is updated before position, so in a 0.1 s frame from rest it becomes -108 and
		// the object moves -10.8.
		vel += accel * TimeMgr.instance.deltaTime;
		tempVec2 += vel * TimeMgr.instance.deltaTime;
		// The position below the end point is never written, so the object stays at its last
		// position above it.
		if(tempVec2.y < endPointY) {
			this.enabled = false;
			return;
		}
		myTrans.position = tempVec2;
	}
}
