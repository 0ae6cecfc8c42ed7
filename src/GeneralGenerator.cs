using UnityEngine;

/// <summary>
/// Spawns pooled prefabs at a random offset and rotation under a chosen parent.
/// </summary>
public class GeneralGenerator : Generator {

    public GameObject prefab;
    public bool autoSetParent = true;
	public Transform parent;

	protected virtual void Awake() {
		_Awake();
	}

	// Use this for initialization
	protected virtual void Start () {
		_Start();

		// With autoSetParent off, spawned objects go under the parent set in the inspector, or
		// under this generator itself when none is set.
		if (autoSetParent) {
			parent = transform.parent;
		} else if (parent == null) {
			parent = transform;
		}
	}
	
	// Update is called once per frame
	protected virtual void Update () {
		timer += TimeMgr.instance.deltaTime;
		if (timer > interval) {
			timer = 0;
			GameObject go = pool.GetObjectForType(prefab.name, false);
			Generatable gb = go.GetComponent(typeof(Generatable)) as Generatable;
			if (gb != null) {
				gb.SetRandomOffset(new Vector2(Random.Range(-offsetRange.x, offsetRange.x), 
					Random.Range(-offsetRange.y, offsetRange.y)));
			} 
			go.transform.parent = parent;
			// Objects without Generatable get the random offset as a local position instead,
			// applied after parenting so it is relative to the parent.
			if (gb == null) {
				go.transform.localPosition = new Vector2(Random.Range(-offsetRange.x, offsetRange.x), 
					Random.Range(-offsetRange.y, offsetRange.y));
			}
			// Random.Range with floats includes both ends, so rotateRange.x to rotateRange.y
			// degrees inclusive.
			go.transform.rotation = Quaternion.Euler(0, 0, Random.Range(rotateRange.x, rotateRange.y));

			IRecyclable rcb = go.GetComponent(typeof(IRecyclable)) as IRecyclable;
			if (rcb != null) {
				rcb.Init();
			}
		}

	}
}
