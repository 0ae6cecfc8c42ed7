/*
 * Holds pooled spawned objects that drift at a jittered velocity for a set lifetime and then
 * return to the pool, plus helpers that move a trail's first point. SetParameters must come before
 * Init, because Init copies the lifetime it reads.
 */
using UnityEngine;
using PELTARO;
using System;
using System.Collections.Generic;

public

class TrainRendererExtensions
{
	/// <summary>
	/// The index argument is not used; point 0 is written.
	/// </summary>
	public static void SetPosition(TrailRenderer tr,int index, Vector3 position)
	{
		SetPosition(tr,position);
	}

	public static void SetPosition(TrailRenderer tr, Vector3 position)
	{
		tr.SetPosition (0, position);
	}

	/// <summary>
	/// Moves the trail's first point to the object's local position.
	/// </summary>
	public static void Reset(TrailRenderer tr,MonoBehaviour _this) {
		var pos = _this.transform.localPosition;
		SetPosition(tr,pos);
	}
}

public class SpawnableObject : MonoBehaviour,Generatable,IRecyclable {

	private float lifeTime;
	private Vector2 vel;

	private float _lifeTime;
	private Transform myTrans;
	private ObjectPool pool;
	private float initLengthTime;
	private TrailRenderer trail;

	void Awake() {
		myTrans = transform;
		trail = GetComponent<TrailRenderer>();
		if(trail != null)
			initLengthTime = trail.time;
	}

	void Start() {
		pool = ObjectPool.instance;
	}

	public void SetRandomOffset(Vector2 offset) {
		myTrans.localPosition = new Vector3(offset.x,offset.y);
	}

	public void SetParameters(Dictionary<string,object> parameters) {
		// Values must be a boxed float and a boxed Vector2, since unboxing needs the exact type;
		// missing keys give a lifetime of 5 and a velocity of (1,1).
		lifeTime = parameters.ContainsKey("lifeTime") ? (float)parameters["lifeTime"] : 5;

		vel = parameters.ContainsKey("vel") ? (Vector2)parameters["vel"] : Vector2.one;
		// Each component is scaled by a random factor from 0.8 to 1.2: a velocity of (10,20) gives
		// x in 8 to 12 and y in 16 to 24.
		vel = new Vector2(
			UnityEngine.Random.Range(0.8f*vel.x,1.2f*vel.x),
			UnityEngine.Random.Range(0.8f*vel.y,1.2f*vel.y));
	}

	public void Init() {
		_lifeTime = lifeTime;

		if(trail != null) {
			// The trail time is restored to the value read in Awake, and the widths are randomised
			// for each spawn.
			trail.time = initLengthTime;
			trail.startWidth = UnityEngine.Random.Range(.5f,1.5f);
			trail.endWidth = UnityEngine.Random.Range(3,5f);
		}
	}

	public void Recycle() {
		// An object without a TrailRenderer has no trail to reset.
		if(trail != null)
			TrainRendererExtensions.Reset(trail,this);
		pool.PoolObject(gameObject);
	}

	// Update is called once per frame
	void Update () {
		_lifeTime -= TimeMgr.instance.deltaTime;
		// The object returns to the pool on the first frame its remaining life drops below zero,
		// and it does not move on that frame.
		if(_lifeTime < 0) 
			Recycle();
		else {
			Vector2 localPosition = myTrans.localPosition;
			localPosition += TimeMgr.instance.deltaTime * vel;
			myTrans.localPosition = localPosition;
		}
	}
}
