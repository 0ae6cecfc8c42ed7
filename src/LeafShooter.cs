using UnityEngine;

/// <summary>
/// Shootable that takes a "LeafBullet" object from the pool when shot.
/// </summary>
public class LeafShooter : MonoBehaviour, Shootable {

	private Integrator integrator;
	private Transform myTrans;
	private ObjectPool pool;

    void Awake()
    {
        myTrans = transform;
    }

    // Use this for initialization
    void Start () {
		integrator = GetComponent<Integrator>();
		pool = ObjectPool.instance;
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void Shoot() {
		// The object is taken from the pool but not set up, positioned or activated here.
		GameObject go = pool.GetObjectForType("LeafBullet", false);
	}
}
