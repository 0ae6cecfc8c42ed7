using UnityEngine;
using PELTARO;

/// <summary>
/// Pushes blowable objects straight away from its centre, or towards it when direction is negative.
/// </summary>
public class LocalRadialDirectionalWind : LocalWind {

	public float direction = 1;
	private Transform myTrans;

	// Use this for initialization
	void Awake () {
		myTrans = transform;
	}

	public override Vector2 GetDir (IBlowable blowable, Vector2 pos)
	{
		var center = (Vector2)myTrans.position;
		// The magnitude of direction scales the result, so a value of 2 gives a vector of length
		// 2.
		return (pos-center).normalized * direction;
	}
	
}
