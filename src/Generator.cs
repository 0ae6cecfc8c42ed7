/*
 * Base spawner state: _Awake turns numPerSecond into a spawn interval and keeps a copy in
 * initInterval, and _Start fetches the shared object pool; subclasses advance timer themselves.
 */
using UnityEngine;

public class Generator : MonoBehaviour {

	public float numPerSecond;
	public Vector2 offsetRange;
	public Vector2 rotateRange;

	protected float interval;
	protected float initInterval;
	protected float timer;
	protected ObjectPool pool;

	protected void _Awake() {
		// For example, 4 per second gives 0.25 s; zero or less gives float.MaxValue, so timer
		// never passes it and nothing spawns.
		if (numPerSecond > 0) {
			interval = 1 / numPerSecond;
		} else {
			interval = float.MaxValue;
		}
		initInterval = interval;
	}

	protected void _Start() {
		pool = ObjectPool.instance;
	}

}
