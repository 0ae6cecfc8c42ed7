/*
 * Fires the handler's enter hook once, with the player's collider, when the camera's right edge
 * passes this object's x. This trips the trigger by scrolling rather than by collision.
 */
using UnityEngine;
using PELTARO;

public class CameraBorderTrigger : MonoBehaviour
{
	public enum Towards
	{
		right,
		left,
		up,
		down
	}

	Transform myTrans;
	Transform cameraTrans;

	Towards towards;

	/// <summary>
	/// Half of this, 960 units, is the distance from the camera centre to its right edge.
	/// </summary>
	float cameraWidth = 960 *2;
	float cameraHight = 540 *2;
	public ColliderTriggerHandler handler;

	public bool entered;
	// Use this for initialization
	void Awake ()
	{
		myTrans = transform;
	}

	void Start ()
	{
		cameraTrans = CameraControllerNew.Instance.transform;
	}

	// Update is called once per frame
	void Update ()
	{
		if (entered) {
			return;
		}

		if (towards == Towards.right) {
			if (cameraTrans.position.x + cameraWidth/2f > myTrans.position.x) {
				if (handler != null) {
					entered = true;
					handler._onTriggerEnter2D (PlayerControllerDemo.Instance.GetComponent<Collider2D> ());
				} 
			}
		}
	}
}
