/*
 * Spawns a pooled prefab each interval under a chosen parent and hands it a random offset within
 * ±offsetRange plus this generator's lifeTime and vel through a parameter dictionary, then
 * initialises it. The interval and the pool come from the Generator base.
 */
using UnityEngine;
using System.Collections.Generic;

public class DirectionalWindTrackGenerator : Generator {

    public GameObject prefab;
    public bool autoSetParent = true;
	public float lifeTime;
	public Vector2 vel;
	public Transform parent;

	void Awake() {
		_Awake();
	}

	// Use this for initialization
	void Start () {
		_Start();

		// With autoSetParent off, parent keeps its inspector value; if that is null, spawned
		// objects end up at the scene root.
		if (autoSetParent) {
			parent = transform.parent;
		}
	}
	
	// Update is called once per frame
	void Update () {
		timer += TimeMgr.instance.deltaTime;
		if (timer > interval) {
			timer = 0;
			GameObject go = pool.GetObjectForType(prefab.name, false);
			go.transform.parent = parent;

			Generatable gb = go.GetComponent(typeof(Generatable)) as Generatable;
			if (gb != null) {
				gb.SetRandomOffset(new Vector2(Random.Range(-offsetRange.x, offsetRange.x), 
					Random.Range(-offsetRange.y, offsetRange.y)));
				Dictionary<string, object> paras = new Dictionary<string, object>();
				paras.Add("lifeTime", lifeTime);
				paras.Add("vel", vel);
				gb.SetParameters(paras);
			}

			IRecyclable rcb = go.GetComponent(typeof(IRecyclable)) as IRecyclable;
			rcb.Init();
		}

	}
}
