/*
 * Drives one global gust of wind as a four-state cycle: Generating waits for a random start, Accel
 * ramps power up to the inspector value, Waving swings power and direction on a cosine for 6 to 12
 * seconds, and Fall fades both toward zero and straight down before returning to Generating. Every
 * blowable object queries the same direction and power through the IBlowee methods. Each frame the
 * normalised power also sets the "Leaves" and "EnvironmentWind" volumes and the mixer wind effect.
 */
using UnityEngine;
using PELTARO;

public class GlobalWindGenerator : SingletonMonoBehaviourClass<GlobalWindGenerator>, IBlowee {

    public Vector2 windDir;
    public Vector2 alterWindDir;
	public float power;
	public float wavePerSecond;
	public float windAccel;
	public float waveSpeed;
	public float windMaxVolume;
	public float windMinVolume;
	public float enviromentWindMaxVolume;
	public float enviromentWindMinVolume;

	public enum State {
		Generating,
		Accel,
		Waving,
		Fall
	}

	private float generateP;
	private float initWindAccel;
	private float initPower;
	private Vector2 initDir;
	private Vector2 alterInitDir;
	private Vector2 _dir;
	private float waveTime;
	private float waveTimer;
	private float fallTimer;
	private float initFallPower;
	private Vector2 initFallDir;
	private float fallTime;
	private State state;
	private float windGenerateCondition;
	private float originalMinWindVolume;

	public float maxPower {
		get {
			return initPower;
		}
	}

	// For IBlowee interface
	public Vector2 GetDir(IBlowable blowable, Vector2 pos) {
		return _dir;
	}

	public float GetPower(IBlowable blowable, Vector2 pos) {
		return power;
	}

	public float GetMaxAccelSqr() {
		return float.MaxValue;
	}
    public void ParserIntegrator(Integrator integrator) { }
	public Vector2 dir {
		get {
			return _dir;
		}
	}

	public GameObject GetGO() {
		return gameObject;
	}

	void Awake() {
		// The inspector power becomes the peak (maxPower), and power is then zeroed so play begins
		// calm.
		initPower       = power;
		initDir         = windDir.normalized;
		alterInitDir    = alterWindDir.normalized;
		initWindAccel   = windAccel;
		power           = 0;
		// This is a per-Update chance, so at 60 updates a second it averages wavePerSecond gusts;
		// for example, 0.5 gives about 0.0083 per frame.
		generateP       = wavePerSecond / 60;
		state = State.Generating;
		originalMinWindVolume = enviromentWindMinVolume;
	}

	void Start() {
		// The environment floor volume fades in from 0 to its inspector value over 2 seconds.
		enviromentWindMinVolume = 0;
		DG.Tweening.DOTween.To(()=> {return enviromentWindMinVolume;}, x=>{enviromentWindMinVolume = x;}, 
			originalMinWindVolume, 2f);
	}

	 // Update is called once per frame
	void Update () {
		if (state == State.Generating) {
			float x = Random.Range(0f, 1f);
			// A small non-zero power moves the cycle on; the gust's acceleration is 0.5 to 2 times
			// the base, and its alternate direction takes each component between those of the two
			// base directions.
			if (x < generateP) {
				power = 0.01f;
				state = State.Accel;
				windAccel = Random.Range(0.5f * initWindAccel, 2f * initWindAccel);
				alterWindDir = new Vector2(Random.Range(initDir.x, alterInitDir.x),
					Random.Range(alterInitDir.y, initDir.y)).normalized;
			}
		} else if (state == State.Accel) {
			// Power can overshoot initPower by one frame's step before Waving starts.
			if (power < initPower) {
				power += windAccel * TimeMgr.instance.deltaTime;
			} else {
				state = State.Waving;
				waveTime = Random.Range(6f, 12f);
			}
		} else if (state == State.Waving) {
			waveTimer += TimeMgr.instance.deltaTime * waveSpeed;
			// Both sides are scaled by waveSpeed, so the wave lasts waveTime seconds while
			// waveSpeed only changes how fast the cosine cycles.
			if (waveTimer < waveTime * waveSpeed) {
				float f = (1 + Mathf.Cos(waveTimer)) / 2f;
				// f runs from 0 to 1, so power swings between 10% and 90% of the peak; with a peak
				// of 10 it goes from 9 at f = 1 down to 1 at f = 0, while the direction moves from
				// initDir to alterWindDir.
				power = initPower / 10 + 8 * initPower / 10 * f;
				_dir = Vector2.Lerp(initDir, alterWindDir, f).normalized;
			} else {
				waveTimer = 0f;
				state = State.Fall;
				fallTime = Random.Range(0.5f, 1f);
				initFallPower = power;
				initFallDir = _dir;
			} 
		} else if (state == State.Fall) {
			fallTimer += TimeMgr.instance.deltaTime;
			// Power fades linearly to zero over 0.5 to 1 seconds as the direction turns toward
			// straight down.
			if (fallTimer < fallTime) {
				float f = fallTimer / fallTime;
				power = Mathf.Lerp(initFallPower, 0, f);
				_dir = Vector2.Lerp(initFallDir, -Vector2.up, f).normalized;
			} else {
				fallTimer = 0f;
				power = 0;
				state = State.Generating;
			}
		}

		// The leaves volume only follows the wind in these two sections.
		if (GameLogicMgr.Instance.currGameSection.name == "LevelDesignSection"
			|| GameLogicMgr.Instance.currGameSection.name == "LevelBossSection") {
			if (windMinVolume < 0) {
				windMinVolume = 0;
			}
			if (windMaxVolume < windMinVolume) {
				windMaxVolume = windMinVolume;
			}
			SoundMgr.Instance.SetBgmVolume("Leaves", windMinVolume + Mathf.InverseLerp(0, initPower, power) * (windMaxVolume - windMinVolume));
		}

		if (enviromentWindMinVolume < 0) {
			enviromentWindMinVolume = 0;
		}
		if (enviromentWindMaxVolume < enviromentWindMinVolume) {
			enviromentWindMaxVolume = enviromentWindMinVolume;
		}

		// InverseLerp clamps to 0..1, so any overshoot above the peak still gives full volume.
		float w = Mathf.InverseLerp(0, initPower, power);
		SoundMgr.Instance.SetBgmVolume("EnvironmentWind", enviromentWindMinVolume + w * (enviromentWindMaxVolume - enviromentWindMinVolume));
		AudioMixerMgr.instance.WindEffect(w);
	}

	public bool debug;

	void OnGUI() {
		if (! debug) return;
		GUI.BeginGroup(new Rect(10, 100, 200, 200));
		GUILayout.Label("Win Dir: " + _dir);
		GUILayout.Label("Win power: " + power);
		GUILayout.Label("Win state: " + state);
		if (_dir.x != 0 || _dir.y != 0) {
			Vector2 s = new Vector2(50, 100);
			Vector2 d = _dir;
			// GUI coordinates grow downward, so y is flipped to draw the vector as it points in
			// the world.
			d.y *= -1;
			GuiHelper.DrawLine(s, s + d * 80, Color.green, 1);
			d = initDir;
			d.y *= -1;
			GuiHelper.DrawLine(s, s + d * 80, Color.red, 1);
			d = alterWindDir;
			d.y *= -1;
			GuiHelper.DrawLine(s, s + d * 80, Color.red, 1);
		}
		GUI.EndGroup();
	}

}
