/*
 * Moves the object along its parent's Bezier curve at a constant world speed, facing along the
 * tangent. When the curve ends, it keeps going under the Integrator with its last velocity, fades
 * its sprites and cuts its trail. It then returns itself to the object pool. Init resets timer,
 * flags, trail and colours, and does nothing until Start has run.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
[RequireComponent(typeof(Integrator))]
public class BezierEffectElement : MonoBehaviour ,Generatable,IRecyclable {
	public float speed;
	public float downTime;
	public bool debug;
	public bool onlyDebug;
	Vector2 offset;
	IRecyclable recyclable;
	#region cache
	Transform myTrans;
	BezierCurveManager bezierMgr;
	Integrator integrator;
	LineRenderer line;
	TrailRenderer trail;
	float timer;
	float _speed;
	ObjectPool pool;
	float selfFactor;
	#endregion
	bool initalized = false;
	bool readyToDown;
	bool recycled;
	float trailTime;

	void Awake(){
		myTrans = transform;
		integrator = GetComponent<Integrator>();
		line = GetComponent<LineRenderer>();
		if(line != null){
			line.sortingOrder = 800;
		}
		 trail= GetComponent<TrailRenderer>();
		if(trail != null){
			trailTime = trail.time;
		}
	}
	void Start(){
		// Expects the parent to carry a BezierCurveManager.
		bezierMgr = transform.parent.GetComponent<BezierCurveManager>();
		pool = PELTARO.SingletonMonoBehaviourClassSimple<ObjectPool>.instance;
		initalized = true;
		Init();
	}
	/// <summary>
	/// Gets the bezier timer.
	/// </summary>
	/// <returns>The bezier timer.</returns>
	public float GetBezierTimer(){
		return timer;
	}
	public void Init(){
		if(!initalized) return;
		float r = bezierMgr.Length;
		// Curve fraction per second: length 20 at speed 5 gives 0.25, so the curve takes 4
		// seconds.
		_speed = 1 / (r / speed);
		timer = 0;
		readyToDown = false;
		recycled = false;

		if(trail != null)
			trail.time = trailTime;
		
		SpriteRenderer[] renderers = transform.GetComponentsInChildren<SpriteRenderer>();
		foreach (SpriteRenderer renderer in renderers) {
			renderer.color = Color.white;
		}
	}
	public void SetRandomOffset(Vector2 offset){
		this.offset = offset;
	}
	public void SetParameters(Dictionary<string,object> parameters){
		
	}
	/// <summary>
	/// Puts the object just past the start of the curve before it goes back into the pool.
	/// </summary>
	void Reset(){

		Vector2 temp = bezierMgr.GetPositionAtTime(0.001f);
		myTrans.position = temp + offset;
	}
	public void Recycle(){
		recycled = true;
		Reset();
		pool.PoolObject(gameObject);
	}
	void Update(){
		if(recycled) return;

		timer += Time.deltaTime * _speed;
		// Recycles downTime seconds after the end: with _speed 0.25 and downTime 2 the limit is
		// 1.5.
		if(timer > 1 + downTime * _speed)
		{
			Recycle();
			return;
		}
		if(timer <= 1){
			Vector2 gradiantPoint = bezierMgr.GetGradientAtTime(timer).normalized;
			Vector2 gradialPoint = bezierMgr.GetPositionAtTime(timer);
			myTrans.position = gradialPoint + offset;
			integrator.accel = Vector2.zero;
			// Velocity is set every frame, so the Integrator carries on from the final tangent
			// once the timer passes 1.
			integrator.vel = gradiantPoint * speed;

			myTrans.rotation = Quaternion.FromToRotation(Vector2.right,gradiantPoint);
			if(line != null){
				line.SetPosition(0,myTrans.position);
				line.SetPosition(1,myTrans.position + new Vector3(gradiantPoint.x,gradiantPoint.y,0) * 100);
			}
		}else{


			Vector2 currPoint = myTrans.position;
			myTrans.position = integrator.Integrate(currPoint);
		}



		// readyToDown makes the fade start only once per run.
		if(!readyToDown && timer > 1 ){
			readyToDown =true;
			SpriteRenderer[] renderers = transform.GetComponentsInChildren<SpriteRenderer>();
			foreach (SpriteRenderer renderer in renderers) {
				renderer.DOFade(0,downTime);
			}
			if(trail != null)
				trail.time = 0;
		}



	}
}
