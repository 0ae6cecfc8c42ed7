using UnityEngine;

/// <summary>
/// Caches its Rigidbody2D in Awake.
/// </summary>
public class ForeAplier : MonoBehaviour {
	public float force;
	Rigidbody2D myRigidBody;
	// Use this for initialization
	void Awake () {
		myRigidBody = GetComponent<Rigidbody2D> ();
	}
	
}
