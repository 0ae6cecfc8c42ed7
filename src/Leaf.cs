/*
 * A pooled leaf pushed by the most recently entered wind, on top of its own base acceleration,
 * through an Integrator that moves it each frame. How high it sits on screen drives its squash and
 * rotation. Once its lifetime runs out or it drops well below the camera, it fades out over half a
 * second and returns to the pool, lowering LeafGenerator's shared count.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Leaf : MonoBehaviour, IBlowable, IRecyclable {

	private Transform myTrans;
	private Integrator integrator;
	private ObjectPool pool;
	private CameraControllerNew cc;

	public bool scaleInAir = true;
	public bool rotateInAir = true;
	public Vector2 initAccel;
	public float yLimit;
	public Vector2 selfFactorRange;
	public Vector2 sizeRange;
	public Sprite[] sprites;
	public float scaleFactor;
	public float initDegree;
	public bool impulseByWind;

	private float timer;
	private float lifeTime;
	private List<IBlowee> bloweeStack = new List<IBlowee>();
	private float selfFactor;
	private SpriteRenderer sprite;
	private Vector2 initScale;
	private BoxCollider2D collider;
	private bool active = true;
	private LineRenderer line;
	private Transform cameraTrans;
	private bool inRecycle;

	void Awake() {
		myTrans = transform;
		selfFactor = Random.Range(selfFactorRange.x, selfFactorRange.y);
		sprite = GetComponent<SpriteRenderer>();
		line = GetComponent<LineRenderer>();
		if (line != null) {
			line.material = new Material(Shader.Find("Particles/Additive"));
			line.SetColors(Color.red, Color.red);
			line.SetWidth(5f, 5f);
			line.SetVertexCount(2);
		}
		collider = GetComponent<BoxCollider2D>();
	}

	// Use this for initializatioin
	void Start () {
		integrator = GetComponent<Integrator>();
		pool = ObjectPool.instance;
		cc = CameraControllerNew.Instance;
		cameraTrans = cc.transform;
		Init();
	}

	public void SetLifeTime(float time) {
		lifeTime = time;
	}

	public void Init() {
		// On a freshly created leaf the integrator is still null until Start, so earlier calls do
		// nothing and Start runs Init itself.
		if (integrator != null) {
			integrator.accel = initAccel;
			integrator.vel = Vector2.zero;
			sprite.sprite = sprites[Random.Range(0, sprites.Length)];
			sprite.color = Color.white;
			selfFactor = UnityEngine.Random.Range(selfFactorRange.x, selfFactorRange.y);
			active = true;
			inRecycle = false;
			if (scaleInAir) {
				// Size follows selfFactor's place in its range; for example, with range 0.5 to 1.5
				// a factor of 1 gives t = 0.5, halfway between the sizes.
				myTrans.localScale = Vector2.Lerp(new Vector2(sizeRange.x, sizeRange.x), new Vector2(sizeRange.y, sizeRange.y), 
					(selfFactor - selfFactorRange.x) / (selfFactorRange.y - selfFactorRange.x));
			}
			initScale = myTrans.localScale;
			myTrans.localRotation = Quaternion.Euler(0, 0, initDegree);
			bloweeStack.Clear();
			// The global wind is the fallback at the bottom of the stack; wind zones entered later
			// sit above it.
			bloweeStack.Add(GlobalWindGenerator.instance);
		}
	}

	void Cull() {
		Bounds b = sprite.bounds;
		Vector2 myPos = myTrans.position;
		// Bounds takes a size, so the screen is padded by 250 units on each side before the sprite
		// is tested against it.
		Bounds screen = new Bounds(new Vector2(cameraTrans.position.x, cameraTrans.position.y), 
			new Vector2(cc.ScreenWidth + 500, cc.ScreenHeight + 500));
		
		bool intersect = b.Intersects(screen);
		if (intersect && ! sprite.enabled) {
			sprite.enabled = true;
		} else if (! intersect && sprite.enabled) {
			sprite.enabled = false;
		}
	}
	
	// Udpate is called once per frame
	void Update () {
		if (active) {
			Vector2 initPos = myTrans.position;
			
			if (bloweeStack.Count == 0) {
				return;
			}
			// The last entered wind wins; when it exits, the previous one applies again.
			IBlowee localWind = bloweeStack[bloweeStack.Count - 1];
			
			integrator.accel = initAccel + localWind.GetDir(this, myTrans.position) 
				* localWind.GetPower(this, myTrans.position) * selfFactor;

			if (! impulseByWind) localWind.ParserIntegrator(integrator);
			
			myTrans.position = integrator.Integrate(initPos);

			// k is the leaf's height as a fraction of the screen, from 0 at the bottom edge to 1
			// at the top, clamped outside it.
			float k = (myTrans.position.y - (cameraTrans.position.y - CameraControllerNew.Instance.ScreenHeight / 2)) / 
				CameraControllerNew.Instance.ScreenHeight;
			k = Mathf.Clamp01(k);
			if (scaleInAir) {
				myTrans.localScale = new Vector2(initScale.x, Vector2.Lerp(initScale, initScale * scaleFactor, k).y);
			}
			
			if (rotateInAir) {
				// Higher leaves turn further, by up to 180 × selfFactor degrees away from
				// initDegree.
				myTrans.rotation = Quaternion.Lerp(Quaternion.Euler(0, 0, initDegree), 
				  	Quaternion.Euler(0, 0, initDegree - 90 * selfFactor * 2), k);
			}

			timer += TimeMgr.instance.deltaTime;
		} 

		// The lower limit sits one full screen height below the camera centre, half a screen below
		// the bottom edge.
		if (timer > lifeTime || myTrans.position.y < cameraTrans.position.y - CameraControllerNew.Instance.ScreenHeight) {
			// Without this guard, every frame until the fade ends would start another fade and
			// another Recycle.
			if (! inRecycle) {
				inRecycle = true;
				sprite.DOFade(0, 0.5f).OnComplete(()=> {
					Recycle();
				});
			}
		}
	}

	public void Recycle () {
		timer = 0f;
		inRecycle = false;
		// The count is shared across all leaf generators and is clamped so it never goes negative.
		LeafGenerator.currNum--;
		if (LeafGenerator.currNum < 0) {
			LeafGenerator.currNum = 0;
		}
		pool.PoolObject(gameObject);
	}
	               
	public void _OnWindEnter(IBlowee localWind) {
		bloweeStack.Add(localWind);
	}
	
	public void _OnWindExit(IBlowee localWind) {
		bloweeStack.Remove(localWind);
	}

	public Bounds GetBounds() {
		return collider.bounds;
	}

}
