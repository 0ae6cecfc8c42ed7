/*
 * Spawns pooled rain streaks across a 1920×1080 area above this object and, when enabled, two
 * streams of splash animations near the camera. Rates live in countPerSec, dropPerSec and
 * lakeDropPerSec. StartRain, IntensityTo, SetRainDensity, SetDropDensity and Reset only change
 * those rates and flags, and Update reads them every frame. Streaks return to the pool through
 * reuseRain, and splashes through reuseDrop once their clip has played.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class RainMgr : MonoBehaviour {

	private static RainMgr _instance;
	public static RainMgr Instance
	{
		get {
			if (_instance == null) {
				_instance = GameObject.FindObjectOfType<RainMgr>();
			}			
			return _instance;
		}
	}

	public int countPerSec;
	public Vector2 initVelRandomRange;
	public Vector2 accelRandomRange;
	public Vector2 lifeTimeRandomRange;
	public Vector2 verticalOffsetRandomRange;
	public Vector2 rotateDegreeRandomRange;
	public Vector2 end;
	public Vector2 scaleRange;
	public float densityRange;
	public float densityRandomeThreshold;
	public float dropDisappearThreshold;

	private float SCREEN_WIDTH = 1920;
	private float SCREEN_HEIGHT = 1080;

	public bool generateFakeDrop;
	public float dropPerSec;
	public Rect FakeDropRect;
	public AnimationClip dropClip;
	private float dropTimer;

	public bool generateFakeLakeDrop;
	public float lakeDropPerSec;
	public Rect lakeDropRect;    
	public AnimationClip lakeDropClip;
	private float lakeDropTimer;
	
	public Rect invisible;

	private float timer;
	private float interval;
	private float threshold = 1.0f/60.0f;
	
	private ObjectPool pool;
	private Transform myTrans;
	private float speedMin,speedMax;

	private bool soundPlaying;

	// Use this for initialization
	void Awake () {
		myTrans = transform;
	}

	void Start()
	{
		pool = PELTARO.SingletonMonoBehaviourClassSimple<ObjectPool>.instance;
	}

	/// <summary>
	/// 開始下雨
	/// </summary>
	/// <param name="destCount">目標雨量密度</param>
	/// <param name="duration">時間</param>
	public void StartRain(int destCount,float duration)
	{
		SoundMgr.Instance.PlaySfx("rainDrop",0.3f,true,0f,duration);

		Sequence seq = DOTween.Sequence();
		seq.Append (DOTween.To (x => { this.countPerSec = (int)x; }, 0, destCount, duration));
		
		// Splash generation switches on a third of the way in. For example, destCount 80 and
		// duration 8 enable splashes at about 2.67 s, while both splash rates tween from 0 to 10
		// (integer division) between 2 s and 8 s, ending with the streak tween.
		seq.InsertCallback(duration/3f * 1f,()=>{
			generateFakeDrop = true;
			generateFakeLakeDrop = true;
		});
		seq.Insert(duration/4f * 1f,DOTween.To (x => { this.dropPerSec = (int)x; }, 0, destCount/8, (duration/4f) * 3));
		seq.Insert(duration/4f * 1f,DOTween.To (x => { this.lakeDropPerSec = (int)x; }, 0, destCount/8, (duration/4f) * 3));
	}

	public void IntensityTo(float intensity,float time)
	{
		Sequence seq = DOTween.Sequence();
		// Starts from the current rates, so it can ramp up or down; splash rates aim at an eighth
		// of the intensity, and all values are truncated to int.
		seq.Append (DOTween.To (x => { this.countPerSec = (int)x; },this.countPerSec, intensity, time));		
		seq.Insert (0,DOTween.To (x => { this.dropPerSec = (int)x; }, this.dropPerSec, intensity/8, time));
		seq.Insert (0,DOTween.To (x => { this.lakeDropPerSec = (int)x; }, this.lakeDropPerSec, intensity/8, time));
	}

	//回收function
	private void reuseRain(GameObject rainObj)
	{
		pool.PoolObject (rainObj);
	}

	//雨滴回收法
	IEnumerator reuseDrop(GameObject drop,float time)
	{
		yield return new WaitForSeconds(time);
		pool.PoolObject (drop);
	}

	public void SetRainDensity(int _countPerSec)
	{
		this.countPerSec = _countPerSec;

		// Sound starts above 30 and stops below 30, so exactly 30 keeps the current state;
		// soundPlaying prevents repeated play or stop calls.
		if(countPerSec > 30 && !soundPlaying)
		{
			SoundMgr.Instance.PlaySfx("rainDrop",0.8f,true,0f,5f);
			soundPlaying = true;
		}

		if(countPerSec < 30 && soundPlaying)
		{
			SoundMgr.Instance.StopSfx("rainDrop",2f);
			soundPlaying = false;
		}
	}

	public void SetDropDensity(int _countPerSec)
	{
		this.dropPerSec = _countPerSec;
		this.lakeDropPerSec = _countPerSec;
	}

	public void Reset()
	{
		this.countPerSec = 0;
		this.generateFakeDrop = false;		
		this.generateFakeLakeDrop = false;
		this.dropPerSec = 0;		
		this.lakeDropPerSec = 0;
	}
	
	void Update () {
		timer += PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
		// With countPerSec 0 the interval is infinite, so the timer check never passes and no rain
		// spawns.
		interval = 1.0f/countPerSec;
		int count = 1;

		if (interval < threshold)
		{
			// When the interval is shorter than one 60 fps frame, several streaks spawn at once:
			// countPerSec 240 gives an interval of about 0.0042 s and count 4, so four per frame
			// at 60 fps.
			count = (int)(threshold / interval);
		}
		
		if (timer > interval) {
			for(int i=0;i<count;i++)
			{
				GameObject rainObj = pool.GetObjectForType("rain",false);
			
				float xpos = Random.Range(-SCREEN_WIDTH/2,SCREEN_WIDTH/2);
				float ypos = Random.Range(SCREEN_HEIGHT/2 + verticalOffsetRandomRange.x,SCREEN_HEIGHT/2 + verticalOffsetRandomRange.y);

				rainObj.transform.parent = myTrans;
				rainObj.transform.localPosition = new Vector3(xpos,ypos);

				//旋轉角度 = 假風速
				float degree = Random.Range (rotateDegreeRandomRange.x,rotateDegreeRandomRange.y);
				Quaternion rotation = Quaternion.Euler (0,0,degree);
				rainObj.transform.rotation = rotation;

				Rain rain = rainObj.GetComponent<Rain>();				
				
				float y = Random.Range(initVelRandomRange.x,initVelRandomRange.y);
	
				//處理雨量taper下降
				float p = Random.Range(0f,1f);

				float a = y - initVelRandomRange.x;
				//density range converted to velocity range
				float dy = (initVelRandomRange.y - initVelRandomRange.x)*densityRange;
				
				// With probability densityRandomeThreshold, a speed beyond the densityRange
				// fraction of the range is redrawn inside that fraction. For example, range 10 to
				// 30 with densityRange 0.25 gives dy 5, so y 22 (a 12) is redrawn between 10 and
				// 15.
				if(p < densityRandomeThreshold && Mathf.Abs(a) > Mathf.Abs(dy))
				{
					y = Random.Range(initVelRandomRange.x,initVelRandomRange.y - (initVelRandomRange.y - initVelRandomRange.x)*(1-densityRange));
				}

				//計算速度
				Vector2 velDown = new Vector2(0,y);

				//依假風向,旋轉速度向量
				rain.vel = rotation*velDown;
				
				// vr places the speed in the range, 0 at initVelRandomRange.x and 1 at .y; opacity
				// then falls from 0.5 to 0.2 as vr rises.
				float vr = (velDown.y-initVelRandomRange.x)/(initVelRandomRange.y - initVelRandomRange.x);
				
				//透明度				
				var sr = rainObj.GetComponent<SpriteRenderer>();
				float a1 = 0.2f;
				float a2 = 0.5f;
				float alpha = vr*a1 + (1-vr)*a2;
				sr.color = new Color(sr.color.r,sr.color.g,sr.color.b,alpha);

				// End height goes from end.y at vr 0 to end.x at vr 1, while scale goes from
				// scaleRange.x to scaleRange.y.
				float er = (end.y-end.x)*(1-vr) + end.x;
				float er2 = (scaleRange.y - scaleRange.x)*vr + scaleRange.x;

				rain.showDrop = false;
				rainObj.transform.localScale = new Vector3(0.1f*er2,0.38f*er2,1);
				// Time for the unrotated vertical speed to cover ypos to er; for example, ypos
				// 600, er −400 and speed −500 give 2 seconds.
				float time = (er - ypos)/velDown.y;
				rain.reuseTime = time;
				rain.reuseCall = reuseRain;
			}
			
			// The timer resets after each batch, so at most count streaks spawn per frame,
			// whatever the frame time.
			timer = 0;
		}

		if(generateFakeDrop)
		{
			float dropInterval = 1.0f/dropPerSec;
			dropTimer += PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
			float dropcount = 1;
			
			if (dropInterval < threshold)
			{
				dropcount = (int)(threshold / dropInterval);
			}

			// dropTimer resets only after the loop, so once it passes the interval, all dropcount
			// splashes spawn in the same frame.
			for(int i = 0;i < dropcount;i++)
			{
				if (dropTimer > dropInterval) 
				{					
					var generateDrop = pool.GetObjectForType("raindrop",false);
					generateDrop.transform.parent = CameraControllerNew.Instance.transform;
					// Parented to the camera so the splash moves with it, at local z 100.
					generateDrop.transform.localPosition= new Vector3(Random.Range(FakeDropRect.x,FakeDropRect.x+FakeDropRect.width),Random.Range(FakeDropRect.y,FakeDropRect.y + FakeDropRect.height),100);
					generateDrop.GetComponent<Animator>().Play("raindrop");
					
					StartCoroutine(reuseDrop(generateDrop,dropClip.length));
				}	
			}

			if (dropTimer > dropInterval)
			{
				dropTimer = 0;
			}
		}

		if(generateFakeLakeDrop)
		{
			float dropInterval = 1.0f/lakeDropPerSec;
			lakeDropTimer += PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
			float dropcount = 1;
			
			if (dropInterval < threshold)
			{
				dropcount = (int)(threshold / dropInterval);
			}
			
			for(int i = 0;i < dropcount;i++)
			{
				if (lakeDropTimer > dropInterval) 
				{					
					var generateDrop = pool.GetObjectForType("raindropEffect",false);
					// Lake splashes are not reparented; the camera's world position is added to
					// the rect offset so they land around the current view at z 0.
					var pos = (Vector2)CameraControllerNew.Instance.transform.position;
					generateDrop.transform.localPosition= new Vector3(pos.x + Random.Range(lakeDropRect.x,lakeDropRect.x+lakeDropRect.width),
					                                                  pos.y + Random.Range(lakeDropRect.y,lakeDropRect.y + lakeDropRect.height),0);
					generateDrop.GetComponent<Animator>().Play("raindrop");
					
					StartCoroutine(reuseDrop(generateDrop,lakeDropClip.length));
				}	
			}
			
			if (lakeDropTimer > dropInterval)
			{
				lakeDropTimer = 0;
			}
		}
	}
}
