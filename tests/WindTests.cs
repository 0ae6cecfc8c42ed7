using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// JOBS.md 13, 16, 17: winds, leaves, generators and the pool, in scenes built around the host's.
public class WindTests : GameTest {
	static float Mixer(string name) { float v; GameScene.mixer.mixer.GetFloat(name, out v); return v; }

	static T Trigger<T>(string name, float x, float y, float w, float h) where T : Component {
		T c = GameScene.Add<T>(name, null, x, y);
		BoxCollider2D box = c.gameObject.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(w, h);
		return c;
	}

	static BezierCurveManager Curve(string name, Transform parent, float x, float y) {
		BezierCurveManager curve = GameScene.Add<BezierCurveManager>(name, parent, x, y);
		curve.points = new[] { new Vector2(0, 0), new Vector2(300, 0), new Vector2(700, 500), new Vector2(1000, 500) };
		return curve;
	}

	static float Off(BezierCurveManager curve, Vector2 p) {
		return Enumerable.Range(0, 201).Min(k => Vector2.Distance(p, curve.GetPositionAtTime(k / 200f)));
	}

	// A leaf prefab (placeholder sprite) under the host's inactive prefab root.
	static GameObject LeafPrefab() {
		SpriteRenderer r = GameScene.Box("Leaf", GameScene.prefabs, 20, 10, Color.white, 0, 0);
		r.gameObject.AddComponent<Integrator>();
		r.gameObject.AddComponent<BoxCollider2D>();
		r.gameObject.AddComponent<Rigidbody2D>();
		Leaf leaf = r.gameObject.AddComponent<Leaf>();
		leaf.sprites = new[] { r.sprite };
		leaf.initAccel = new Vector2(0, -50);
		leaf.selfFactorRange = new Vector2(0.5f, 1);
		leaf.sizeRange = new Vector2(1, 2);
		return r.gameObject;
	}

	static GameObject BulletPrefab() {
		SpriteRenderer r = GameScene.Box("LeafBullet", GameScene.prefabs, 10, 4, Color.white, 0, 0);
		r.gameObject.AddComponent<Integrator>();
		r.gameObject.AddComponent<LeafWeapon>().colliderRect = new Rect(0, 0, 20, 4);
		return r.gameObject;
	}

	static GlobalWindGenerator GlobalWind(float power, float waveSpeed) {
		GlobalWindGenerator wind = GameScene.Add<GlobalWindGenerator>("GlobalWind");
		wind.windDir = Vector2.right;
		wind.alterWindDir = new Vector2(1, 1);
		wind.power = power;
		wind.wavePerSecond = 60;
		wind.windAccel = power * 2;
		wind.waveSpeed = waveSpeed;
		return wind;
	}

	[Fact]
	public void HeroRidesTheBumperThenRisesInAnUpdraftIntoARadialPull() {
		BezierCurveManager curve = null;
		Engine.Load(() => {
			GameScene.Build();
			curve = Curve("bumper", null, 0, 100);
			curve.gameObject.AddComponent<PolygonCollider2D>().isTrigger = true;
			BezierCurveCollider strip = curve.gameObject.AddComponent<BezierCurveCollider>();
			strip.width = 200;
			strip.interval = 0.1f;
			curve.gameObject.AddComponent<LocalWindBumper>();
			LocalDirectionalWind up = Trigger<LocalDirectionalWind>("updraft", 3000, 400, 300, 800);
			up.power = 8000; up.maxHeroYSpeed = 500; up.minHeroYSpeed = -300;
			LocalRadialDirectionalWind pull = GameScene.Add<LocalRadialDirectionalWind>("pull", null, 3000, 1000);
			CircleCollider2D round = pull.gameObject.AddComponent<CircleCollider2D>();
			round.isTrigger = true; round.radius = 150;
			pull.power = 5000; pull.direction = -1; pull.maxHeroYSpeed = 400; pull.minHeroYSpeed = -400;
			BoxCollider2D floor = GameScene.Add<BoxCollider2D>("ground", null, 0, -50);
			floor.size = new Vector2(8000, 100); floor.tag = "Land";
		});
		PlayerControllerDemo hero = GameScene.hero;
		Transform t = hero.transform;
		Engine.Step();
		hero.gameObject.SetActive(true);
		// The hero stands at the bumper's start: carried along the curve at the offset he entered with.
		float far = 0;
		Engine.Step();
		while (hero.currState == ActionState.passiveAirWithWind && t.position.x < 950) {
			Engine.Step();
			far = Mathf.Max(far, Off(curve, t.position));
			Assert.True(Time.time < 4);
		}
		Assert.InRange(far, 60, 100);
		Engine.Run(0.3f);
		Assert.Equal(ActionState.passiveAir, hero.currState);
		Assert.True(t.position.x > 1000);
		Engine.Run(1.5f);
		Assert.Equal(ActionState.stand, hero.currState);

		// In the updraft he rises at its speed cap, with the fast-wind effect full.
		t.position = new Vector3(3000, 0, 0);
		Engine.Run(0.5f);
		Assert.Equal(ActionState.passiveAirWithWind, hero.currState);
		Assert.Equal(500, hero.GetVelocityY(), 3);
		Assert.Equal(-8, Mixer("FastWindVolume"), 3);
		// Near its top the radial wind, entered last, takes him and holds him around its centre.
		float vMax = 0;
		for (int i = 0; i < 300; i++) {
			Engine.Step();
			vMax = Mathf.Max(vMax, hero.GetVelocityY());
		}
		Assert.True(vMax <= 500);
		Assert.Equal(ActionState.passiveAirWithWind, hero.currState);
		Assert.True(Vector2.Distance(t.position, new Vector2(3000, 1000)) < 80);
		Assert.InRange(hero.GetVelocityY(), -400, 400);
		Assert.Equal(-16, Mixer("FastWindVolume"), 3);
	}

	[Fact]
	public void GlobalWindGustDrivesPowerDirectionSoundAndWavingGrass() {
		GlobalWindGenerator wind = null;
		Animator grass = null;
		Engine.Load(() => {
			GameScene.Build();
			wind = GlobalWind(10, 2);
			wind.windMinVolume = 0.2f; wind.windMaxVolume = 1;
			wind.enviromentWindMinVolume = 0.1f; wind.enviromentWindMaxVolume = 0.8f;
			grass = GameScene.Add<Animator>("grass");
			grass.runtimeAnimatorController = GameScene.Controller("Grass", "Wave 1 loop", "", "");
			grass.gameObject.AddComponent<WindWavable>();
		});
		Engine.Step();
		GameScene.logic.PushSection(GameScene.firstSection);
		Engine.Step();
		AudioSource leaves = SoundMgr.Instance.GetAudioSource("Leaves"), ambience = SoundMgr.Instance.GetAudioSource("EnvironmentWind");
		bool full = false, waved = false, fell = false, calm = false;
		for (int i = 0; i < 960 && !calm; i++) {
			Engine.Step();
			float w = Mathf.Clamp01(wind.power / 10);
			Assert.Equal(1 + 0.2f * w, Mixer("WindPitch"), 3);
			Assert.Equal(0.2f + 0.8f * w, leaves.volume, 3);
			// The ambience floor fades in from 0 over the first 2 s.
			if (Time.time > 2) Assert.Equal(0.1f + 0.7f * w, ambience.volume, 3);
			Assert.Equal(wind.power / 10, grass.speed, 3);
			Assert.Equal(wind.power, grass.GetFloat("windPower"), 3);
			full |= wind.power >= 10;
			if (full && wind.dir.y >= 0 && wind.power < 10) {
				// Waving: between 10% and 90% of the power, turning between the two directions.
				Assert.InRange(wind.power, 0.999f, 9.001f);
				Assert.InRange(wind.dir.y, 0, 0.71f);
				waved = true;
			}
			fell |= waved && wind.dir.y < -0.9f && wind.power < 1;
			calm = fell && wind.power == 0;
		}
		Assert.True(calm);
	}

	[Fact]
	public void LeavesSpawnWhileWindBlowsFadeAndComeBackFromThePool() {
		ObjectPool pool = null;
		LeafGenerator gen = null;
		Engine.Load(() => {
			GameScene.Build();
			GlobalWind(100, 1);
			pool = GameScene.Add<ObjectPool>("pool");
			pool.objectPrefabs = new[] { LeafPrefab(), BulletPrefab() };
		});
		Engine.Step();
		Vector3 cam = GameScene.cam.transform.position;
		var bullets = new List<LeafGenerator>();
		Engine.Load(() => {
			gen = GameScene.Add<LeafGenerator>("leaves", null, cam.x, cam.y + 300);
			gen.numPerSecond = 4; gen.offsetRange = new Vector2(200, 20); gen.lifeTime = 0.5f;
			foreach (string tag in new[] { "Wall", "Land" }) {
				LeafGenerator shooter = GameScene.Add<LeafGenerator>("shooter" + tag, null, cam.x + 500 * bullets.Count, cam.y);
				shooter.spawnType = LeafGenerator.SpawnType.LeafWeapon;
				shooter.numPerSecond = 2; shooter.accel = 1000;
				BoxCollider2D stop = GameScene.Add<BoxCollider2D>(tag, null, shooter.transform.position.x, cam.y - 300);
				stop.size = new Vector2(200, 20); stop.tag = tag;
				bullets.Add(shooter);
			}
		});
		var seen = new Dictionary<GameObject, bool>();
		int reused = 0, bulletsStopped = 0;
		bool blown = false;
		for (int i = 0; i < 480; i++) {
			Engine.Step();
			foreach (Leaf leaf in Object.FindObjectsOfType<Leaf>()) if (!seen.ContainsKey(leaf.gameObject)) seen[leaf.gameObject] = true;
			foreach (GameObject go in seen.Keys.ToArray()) {
				if (go.activeSelf && !seen[go]) {
					reused++;
					Assert.Equal(gen.transform, go.transform.parent);
					Assert.Equal(1, go.GetComponent<SpriteRenderer>().color.a);
				} else if (!go.activeSelf && seen[go]) {
					// Faded out, then back in the pool.
					Assert.Equal(pool.transform, go.transform.parent);
					Assert.True(go.GetComponent<SpriteRenderer>().color.a < 0.05f);
				}
				seen[go] = go.activeSelf;
				blown |= go.activeSelf && go.GetComponent<Integrator>().vel.x > 20;
			}
			foreach (LeafWeapon b in Object.FindObjectsOfType<LeafWeapon>()) {
				if (b.GetComponent<SpriteRenderer>().color.a < 1) {
					// Stopped on the wall or floor top (y = -290 under the shooter), fading.
					Assert.InRange(b.transform.localPosition.y, -290, -278);
					bulletsStopped++;
				}
			}
		}
		Assert.True(blown);
		Assert.True(reused > 5);
		Assert.True(seen.Count < 20);
		Assert.True(bulletsStopped > 0);
		Assert.True(pool.GetComponentsInChildren<LeafWeapon>(true).Length + bullets.Sum(s => s.GetComponentsInChildren<LeafWeapon>().Length) <= 6);
	}

	[Fact]
	public void GeneratorsHandOutPooledEffectsTracksAndBullets() {
		ObjectPool pool = null;
		BezierCurveManager curve = null;
		Engine.Load(() => {
			GameScene.Build();
			SpriteRenderer fx = GameScene.Box("Spark", GameScene.prefabs, 10, 10, Color.white, 0, 0);
			fx.gameObject.AddComponent<Integrator>();
			BezierEffectElement element = fx.gameObject.AddComponent<BezierEffectElement>();
			element.speed = 500; element.downTime = 0.5f;
			GameScene.Box("glow", fx.transform, 5, 5, Color.white, 0, 0).gameObject.AddComponent<Arounder>().width = 40;
			SpawnableObject track = GameScene.Add<SpawnableObject>("Track", GameScene.prefabs);
			track.gameObject.AddComponent<TrailRenderer>();
			pool = GameScene.Add<ObjectPool>("pool");
			pool.objectPrefabs = new[] { fx.gameObject, track.gameObject, BulletPrefab() };
			curve = Curve("curve", null, 0, 0);
			GameScene.Add<GeneralGenerator>("sparks", curve.transform).prefab = fx.gameObject;
			curve.GetComponentInChildren<GeneralGenerator>().numPerSecond = 2;
			DirectionalWindTrackGenerator tracks = GameScene.Add<DirectionalWindTrackGenerator>("tracks", curve.transform, 0, -500);
			tracks.prefab = track.gameObject; tracks.numPerSecond = 2; tracks.lifeTime = 1; tracks.vel = new Vector2(100, 0);
			Shooter shooter = GameScene.Add<Shooter>("shooter");
			shooter.numPerSecond = 4;
			shooter.gameObject.AddComponent<LeafShooter>();
		});
		var sparks = new HashSet<BezierEffectElement>();
		var trackSeen = new HashSet<SpawnableObject>();
		bool swung = false, coasted = false;
		int sparkSpawns = 0, trackSpawns = 0;
		for (int i = 0; i < 360; i++) {
			var before = Object.FindObjectsOfType<BezierEffectElement>().ToList();
			var tracksBefore = Object.FindObjectsOfType<SpawnableObject>().ToList();
			Engine.Step();
			foreach (BezierEffectElement e in Object.FindObjectsOfType<BezierEffectElement>()) {
				if (!before.Contains(e)) { sparkSpawns++; sparks.Add(e); }
				float t = e.GetBezierTimer();
				if (t > 0 && t <= 1) Assert.InRange(Off(curve, e.transform.position), 0, 4);
				if (t > 1) {
					// Past the curve's end it coasts on along the last tangent, fading.
					Assert.InRange(e.transform.position.y, 499, 502);
					Assert.True(e.transform.position.x > 1000);
					Assert.True(e.GetComponent<SpriteRenderer>().color.a < 1);
					coasted = true;
				}
				swung |= Mathf.Abs(e.transform.GetChild(0).localPosition.y) > 10;
			}
			foreach (SpawnableObject o in Object.FindObjectsOfType<SpawnableObject>()) {
				if (!tracksBefore.Contains(o)) { trackSpawns++; trackSeen.Add(o); }
				Assert.InRange(o.transform.localPosition.x, 0, 121);
			}
		}
		Assert.True(coasted && swung);
		Assert.True(sparkSpawns > sparks.Count && trackSpawns > trackSeen.Count);
		Assert.Equal(trackSeen.Count, trackSeen.Count(o => o.gameObject.activeSelf || o.transform.parent == pool.transform));
		// The shooter took a bullet from the pool four times a second.
		Assert.InRange(Object.FindObjectsOfType<LeafWeapon>().Length, 22, 24);
	}

	[Fact]
	public void LocalWindBlowsALanternOffItsSinePathAndALeafAlong() {
		Lantern lantern = null;
		Leaf leaf = null;
		Engine.Load(() => GameScene.Build());
		Engine.Step();
		Vector3 cam = GameScene.cam.transform.position;
		Engine.Load(() => {
			LocalDirectionalWind wind = Trigger<LocalDirectionalWind>("gust", cam.x, cam.y, 400, 400);
			wind.power = 400; wind.direction = Vector2.right;
			lantern = GameScene.Add<Lantern>("lantern", null, cam.x + 150, cam.y);
			lantern.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(40, 60);
			lantern.gameObject.AddComponent<Rigidbody2D>();
			lantern.gameObject.AddComponent<Integrator>();
			lantern.gameObject.AddComponent<SinMove>().bias = 10;
			lantern.maxSpeedInWind = 300; lantern.dampingFactor = 0.9f;
			leaf = Object.Instantiate(LeafPrefab(), new Vector3(cam.x - 150, cam.y + 100, 0), Quaternion.identity).GetComponent<Leaf>();
		});
		leaf.SetLifeTime(100);
		SinMove sine = lantern.GetComponent<SinMove>();
		Integrator drift = leaf.GetComponent<Integrator>();
		Engine.Run(0.5f);
		Assert.False(sine.enabled);
		Assert.True(lantern.transform.position.x > cam.x + 190);
		Assert.True(drift.vel.x > 50);
		// Out of the wind the leaf drifts on under the calm global wind; the lantern brakes, turns
		// back and is tweened onto its sine path around where it stopped.
		Engine.Run(3.5f);
		Assert.True(leaf.transform.position.x > cam.x + 200);
		Assert.Equal(0, drift.accel.x);
		Assert.True(sine.enabled);
		Assert.Equal(sine.GetCurrentPos(), (Vector2)lantern.transform.position);
		Assert.True(lantern.transform.position.x > cam.x + 200);
	}
}
