/*
 * Moves a pooled projectile each frame with its Integrator until a forward raycast finds a wall or
 * land, then freezes it, fades its sprite out and returns it to the object pool. Init clears the
 * per-shot state so a reused object starts unstuck, still and fully opaque.
 */
using UnityEngine;
using DG.Tweening;

public class LeafWeapon : MonoBehaviour, IRecyclable {

	public Rect colliderRect;
	private Integrator integrator;
	private Transform myTrans;
	private ObjectPool pool;
	private Generator generator;
	private SpriteRenderer sprite;
	/// <summary>
	/// Set once a wall is hit; it stops movement and further raycasts, so the fade-and-recycle
	/// sequence is started only once per shot.
	/// </summary>
	private bool onWall;

	/// <summary>
	/// An optional generator ties the fade length to its spawn rate; without one the fade lasts one
	/// second.
	/// </summary>
	public void SetGenerator(Generator generator) {
		this.generator = generator;
	}

	void Awake() {
		integrator = GetComponent<Integrator>();
		sprite = GetComponent<SpriteRenderer>();
		myTrans = this.transform;
	}

	// Use this for initialization
	void Start () {
		pool = ObjectPool.instance;
		Init();
	}

	public void Init() {
		onWall = false;
		myTrans.localScale = Vector2.one;
		integrator.vel = Vector2.zero;
		sprite.color = Color.white;
	}

	public void Recycle() {
		pool.PoolObject(gameObject);
	}

	private void CheckCollision() {
		// The ray starts at the object's position, points along its local right axis and is half
		// the rect width long; with a width of 40 it reaches 20 units ahead.
		RaycastHit2D[] hits = Physics2D.RaycastAll(myTrans.position,myTrans.right,colliderRect.width/2);
		foreach(RaycastHit2D hit in hits) {
			Collider2D collider = hit.collider;
			if(collider.CompareTag("Wall") || collider.CompareTag("Land")) {
				onWall = true;
				Sequence s = DOTween.Sequence();
				if(generator!=null)
					s.Append(sprite.DOFade(0,0.8f * 1f/generator.numPerSecond));
				else
					s.Append(sprite.DOFade(0,1));
				s.AppendCallback(()=>{
					Recycle();
				});
				break;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(!onWall) {
			Vector2 pos = myTrans.localPosition;
			myTrans.localPosition = integrator.Integrate(pos);
			CheckCollision();
		}
		
	}
}
