/*
 * Pushes blowable objects along a Bezier curve collider, giving direction from the curve's
 * gradient at a point and positions or gradients at a curve parameter. It notifies any IBlowable
 * on enter and exit without the tag filtering used by LocalWind.
 */
using UnityEngine;

[RequireComponent(typeof(BezierCurveCollider))]
public class LocalWindBumper : MonoBehaviour,IBlowee {

	public float power;
	public float maxAccel;
	public bool enableAccel;
	public float accelFactor;

	private float maxAccelSqr;
	private Transform myTrans;
	private BezierCurveCollider collider;
	private BezierCurveManager bezierMgr;
	/// <summary>
	/// Holds the direction from the most recent GetDir call, which ParserIntegrator reads, so
	/// GetDir must run first.
	/// </summary>
	private Vector2 dirCache;

	public Vector2 GetDir (IBlowable blowable,Vector2 pos) {
		dirCache = collider.GetGradientByPoint(pos);
		return dirCache;
	}

	public GameObject GetGO() {
		return gameObject;
	}

	public float GetOffsetFactor(IBlowable blowable,Vector2 pos) {
		return collider.GetLengthFactorByPoint(pos);
	}

	public Vector2 GetGradientByTime(float t) {
		return bezierMgr.GetGradientAtTime(t);
	}
	
	public float GetLength() {
		return bezierMgr.Length;
	}

	public float GetWidth() {
		return collider.width;
	}

	public float GetPower(IBlowable blowable,Vector2 pos) {
		if(enableAccel) {
			return power;
		}
		return power;
	}
	
	public float GetMaxAccelSqr() { 
		// This is squared on each call; a maxAccel of 30 gives 900.
		return maxAccel*maxAccel;
	}
	
	public Vector2 GetNewPos(float t,Vector2 offset) {
		var vec2 = (Vector2)bezierMgr.GetPositionAtTime(t);
		// The returned point is the curve point at t moved by offset.
		return vec2 + offset;
	}

	public void ParserIntegrator(Integrator integrator) {
		integrator.accel = Vector2.zero;
		// Acceleration is cleared and velocity is set outright, so a direction of (0,1) with power
		// 500 gives a velocity of (0,500).
		integrator.vel = dirCache * power;
	}

	void Awake() {
		myTrans = transform;
		maxAccelSqr = maxAccel*maxAccel;
		collider = GetComponent<BezierCurveCollider>();
		// Unlike the collider, the manager is not a required component and may be missing.
		bezierMgr = GetComponent<BezierCurveManager>();
	}

	void OnTriggerEnter2D (Collider2D other) {
		
		var _blowable = other.GetComponent (typeof(IBlowable));
		if (_blowable != null) {
			IBlowable blowable = (IBlowable)_blowable;
			blowable._OnWindEnter(this);
		}
	}
	
	void OnTriggerExit2D (Collider2D other) {
		
		var _blowable = other.GetComponent (typeof(IBlowable));
		if (_blowable != null) {
			IBlowable blowable = (IBlowable)_blowable;
			blowable._OnWindExit(this);
		}
	}
}
