/*
 * Spawns either wind-driven leaves or leaf bullets from the pool. Leaves spawn only while the
 * global wind blows and fewer than 1000 are alive, faster as the wind grows stronger. Bullets
 * spawn at a fixed rate and accelerate along the generator's direction turned by -90 degrees.
 */
using UnityEngine;

public class LeafGenerator : Generator {

	public string prefabName = "Leaf";
	public float accel;
	public float lifeTime = 10f;

	public enum SpawnType {
		Leaf,
		LeafWeapon
	}

	private static int maxNum = 1000;
	private GlobalWindGenerator wind;

	public SpawnType spawnType;
	public static int currNum;

	void Awake() {
		_Awake();
	}

	// Use this for initialization
	void Start () {
		_Start();

		wind = GlobalWindGenerator.instance;
	}
	
	// Update is called once per frame
	void Update () {

		if (spawnType == SpawnType.Leaf) {
			if (wind.power > 0 && currNum < maxNum) {

				// Spawning slows to twice the base interval in a weak wind and speeds up to half
				// of it at peak power; for example, 2 per second gives 1 s down to 0.25 s, and
				// Lerp clamps any power above the peak.
				interval = Mathf.Lerp(initInterval * 2, initInterval * 0.5f, wind.power / wind.maxPower);

				timer += TimeMgr.instance.deltaTime;
				if (timer > interval) {
					timer = 0;
					//Generate by windpower
					GameObject go = pool.GetObjectForType(prefabName, false);
					currNum ++;
					go.transform.parent = transform;
					go.transform.localPosition = new Vector2(Random.Range(-offsetRange.x, offsetRange.x), 
						Random.Range(-offsetRange.y, offsetRange.y));
					go.SetActive(true);
					Leaf leaf = go.GetComponent<Leaf>();
					leaf.Init();
					// Each leaf lives 80% to 120% of lifeTime.
					go.GetComponent<Leaf>().SetLifeTime(Random.Range(0.8f * lifeTime, 1.2f * lifeTime));
				}  
			}
		} else if (spawnType == SpawnType.LeafWeapon) {
			// This ignores the guard in _Awake, so numPerSecond must be positive here.
			interval = 1 / numPerSecond;
			timer += TimeMgr.instance.deltaTime;

			if (timer > interval) {
				timer = 0;
				GameObject go = pool.GetObjectForType("LeafBullet", false);
				go.transform.parent = transform;
				go.transform.localPosition = Vector2.zero;
				go.SetActive(true);
				go.GetComponent<LeafWeapon>().Init();
				go.GetComponent<LeafWeapon>().SetGenerator(this);

				Integrator integrator = go.GetComponent<Integrator>();
				// The bullet's acceleration and sprite share the same rotation, so it flies the
				// way it faces.
				integrator.accel = (Quaternion.Euler(
					transform.rotation.eulerAngles + new Vector3(0, 0, -90)) * (Vector3.right * accel));
				go.transform.rotation  = Quaternion.Euler(transform.rotation.eulerAngles + new Vector3(0, 0, -90));
			}
		}
	}
}
