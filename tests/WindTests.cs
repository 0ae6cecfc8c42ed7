using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// JOBS.md 13, 16, 17: winds, leaves, generators and the pool, in scenes built around the host's.
public class WindTests : GameTest {
	/// <summary>
	/// Reads an exposed mixer parameter. GetFloat's result is ignored, so an unknown name reads 0.
	/// </summary>
	static float Mixer(string name) { float v; GameScene.mixer.mixer.GetFloat(name, out v); return v; }

	/// <summary>
	/// A square trigger of side `size` centred on (x, y). It holds the hero's vertical speed
	/// between minY and maxY while he is inside.
	/// </summary>
	static T Wind<T>(float x, float y, float size, float power, float maxY, float minY) where T : LocalWind {
		T wind = GameScene.Add<T>(typeof(T).Name, null, x, y);
		BoxCollider2D box = wind.gameObject.AddComponent<BoxCollider2D>();
		box.isTrigger = true; box.size = new Vector2(size, size);
		wind.power = power; wind.maxHeroYSpeed = maxY; wind.minHeroYSpeed = minY;
		return wind;
	}

	/// <summary>
	/// A cubic Bézier from (0, y) to (1000, y + 500). It is flat at both ends because each end's
	/// neighbouring control point shares its y.
	/// </summary>
	static BezierCurveManager Curve(float y) {
		BezierCurveManager curve = GameScene.Add<BezierCurveManager>("curve", null, 0, y);
		curve.points = new[] { new Vector2(0, 0), new Vector2(300, 0), new Vector2(700, 500), new Vector2(1000, 500) };
		return curve;
	}

	/// <summary>
	/// Nearest of 201 samples at steps of 0.005 in t. It can overstate the true distance by up to
	/// about half a sample gap.
	/// </summary>
	static float Off(BezierCurveManager curve, Vector2 p) {
		return Enumerable.Range(0, 201).Min(k => Vector2.Distance(p, curve.GetPositionAtTime(k / 200f)));
	}

	// A leaf prefab (placeholder sprite) under the host's inactive prefab root.
	static GameObject LeafPrefab() {
		SpriteRenderer r = GameScene.Box("Leaf", GameScene.prefabs, 20, 10, Color.white, 0, 0);
		foreach (System.Type t in new[] { typeof(Integrator), typeof(BoxCollider2D), typeof(Rigidbody2D) }) r.gameObject.AddComponent(t);
		Leaf leaf = r.gameObject.AddComponent<Leaf>();
		leaf.sprites = new[] { r.sprite };
		leaf.initAccel = new Vector2(0, -50);
		leaf.selfFactorRange = leaf.sizeRange = new Vector2(0.5f, 1);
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
		// The gust turns between straight right and (1, 1), whose normalised y is about 0.707. The
		// waving check allows up to 0.71.
		wind.windDir = Vector2.right; wind.alterWindDir = new Vector2(1, 1);
		// A gust starts on the first frame (a chance of 1 per frame).
		wind.wavePerSecond = 60;
		wind.power = power; wind.windAccel = power * 2; wind.waveSpeed = waveSpeed;
		return wind;
	}

	[Fact]
	public void HeroRidesTheBumperThenRisesInAnUpdraftIntoARadialPull() {
		BezierCurveManager curve = null;
		Engine.Load(() => {
			GameScene.Build();
			curve = Curve(100);
			curve.gameObject.AddComponent<PolygonCollider2D>().isTrigger = true;
			BezierCurveCollider strip = curve.gameObject.AddComponent<BezierCurveCollider>();
			strip.width = 200; strip.interval = 0.1f;
			curve.gameObject.AddComponent<LocalWindBumper>();
			// The floor's top is at y 0. The updraft spans y 0 to 900, and the radial wind spans
			// 850 to 1150, overlapping the updraft's top by 50.
			Wind<LocalDirectionalWind>(3000, 450, 900, 8000, 500, -300);
			Wind<LocalRadialDirectionalWind>(3000, 1000, 300, 5000, 400, -400).direction = -1;
			BoxCollider2D floor = GameScene.Add<BoxCollider2D>("ground", null, 0, -50);
			floor.size = new Vector2(8000, 100); floor.tag = "Land";
		});
		PlayerControllerDemo hero = GameScene.hero;
		Transform t = hero.transform;
		Engine.Step();
		// The title hides him; he stands at the bumper's start and is carried along the curve.
		hero.gameObject.SetActive(true);
		Engine.Step();
		float far = 0;
		// Time.time < 4 bounds the loop if he never leaves the wind or reaches x 950.
		while (hero.currState == ActionState.passiveAirWithWind && t.position.x < 950) {
			Engine.Step();
			far = Mathf.Max(far, Off(curve, t.position));
			Assert.True(Time.time < 4);
		}
		// The strip is 200 wide, so he may drift up to its half-width of 100 off the curve.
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
		// 500 is the updraft's maxY cap.
		Assert.Equal(500, hero.GetVelocityY(), 3);
		Assert.Equal(-8, Mixer("FastWindVolume"), 3);
		// Near its top the radial wind, entered last, pulls him in and holds him around its centre.
		Engine.Run(5);
		Assert.Equal(ActionState.passiveAirWithWind, hero.currState);
		Assert.True(Vector2.Distance(t.position, new Vector2(3000, 1000)) < 80);
		Assert.Equal(-16, Mixer("FastWindVolume"), 3);
	}

	static LocalWindBumper Bumper(BezierCurveManager curve, float interval) {
		curve.gameObject.AddComponent<PolygonCollider2D>().isTrigger = true;
		BezierCurveCollider strip = curve.gameObject.AddComponent<BezierCurveCollider>();
		strip.width = 200; strip.interval = interval;
		return curve.gameObject.AddComponent<LocalWindBumper>();
	}

	[Fact]
	public void TheBumpersStripGivesProgressUpToItsEndAndTheDirectionWhereItHeadsDown() {
		LocalWindBumper bumper = null;
		BezierCurveManager fall = null;
		Engine.Load(() => {
			// Samples at 0, 0.25, ..., 1: four boxes.
			bumper = Bumper(Curve(100), 0.25f);
			fall = GameScene.Add<BezierCurveManager>("fall", null, 2000, 0);
			// Straight down 1000, with control points 40 to either side, so the tangent leans a
			// little left and right.
			fall.points = new[] { new Vector2(0, 0), new Vector2(40, -300), new Vector2(-40, -700), new Vector2(0, -1000) };
			Bumper(fall, 0.1f);
		});
		// (1000, 600) is the curve's end, raised by its y of 100.
		Assert.InRange(bumper.GetOffsetFactor(null, new Vector2(1000, 600)), 0.95f, 1);
		// Heading down, the tangent swings a little left and right of straight down.
		for (int k = 1; k < 20; k++) Assert.True(fall.GetComponent<LocalWindBumper>().GetDir(null, fall.GetPositionAtTime(k / 20f)).y < -0.9f);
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
		// 960 frames is 16 s at 60 frames a second. The loop also ends once the calm is seen.
		for (int i = 0; i < 960 && !calm; i++) {
			Engine.Step();
			// At power 5, w is 0.5: pitch 1.1, leaves 0.6 and, past 2 s, ambience 0.45.
			float w = Mathf.Clamp01(wind.power / 10);
			Assert.Equal(1 + 0.2f * w, Mixer("WindPitch"), 3);
			Assert.Equal(0.2f + 0.8f * w, leaves.volume, 3);
			// The ambience floor fades in from 0 over the first 2 s.
			if (Time.time > 2) Assert.Equal(0.1f + 0.7f * w, ambience.volume, 3);
			Assert.Equal(wind.power / 10, grass.speed, 3);
			Assert.Equal(wind.power, grass.GetFloat("windPower"), 3);
			// The phases must come in this order: full power, waving, falling below 1 with dir.y
			// under -0.9, then a power of exactly 0.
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
		Engine.Load(() => {
			gen = GameScene.Add<LeafGenerator>("leaves", null, cam.x, cam.y + 300);
			gen.numPerSecond = 4; gen.offsetRange = new Vector2(200, 20); gen.lifeTime = 0.5f;
			foreach (float x in new[] { 500f, 1000f }) {
				LeafGenerator shooter = GameScene.Add<LeafGenerator>("shooter", null, cam.x + x, cam.y);
				shooter.spawnType = LeafGenerator.SpawnType.LeafWeapon;
				// Each shooter sits over a 200 by 20 stop 300 below it, one tagged Wall and one
				// Land. Both must stop bullets.
				shooter.numPerSecond = 2; shooter.accel = 1000;
				BoxCollider2D stop = GameScene.Add<BoxCollider2D>("stop", null, cam.x + x, cam.y - 300);
				stop.size = new Vector2(200, 20); stop.tag = x < 600 ? "Wall" : "Land";
			}
		});
		var seen = new Dictionary<GameObject, bool>();
		var stopped = new HashSet<Transform>();
		int reused = 0;
		bool blown = false;
		for (int i = 0; i < 480; i++) {
			Engine.Step();
			foreach (Leaf leaf in Object.FindObjectsOfType<Leaf>()) if (!seen.ContainsKey(leaf.gameObject)) seen[leaf.gameObject] = true;
			foreach (GameObject go in seen.Keys.ToArray()) {
				float alpha = go.GetComponent<SpriteRenderer>().color.a;
				// Handed out again whole, under the generator; recycled faded out, into the pool.
				if (go.activeSelf && !seen[go] && ++reused > 0) Assert.True(go.transform.parent == gen.transform && alpha == 1);
				if (!go.activeSelf && seen[go]) Assert.True(go.transform.parent == pool.transform && alpha < 0.05f);
				seen[go] = go.activeSelf;
				blown |= go.activeSelf && go.GetComponent<Integrator>().vel.x > 20;
			}
			// A bullet fades once stopped on the wall or floor top, 290 below its shooter.
			foreach (LeafWeapon b in Object.FindObjectsOfType<LeafWeapon>().Where(b => b.GetComponent<SpriteRenderer>().color.a < 1)) {
				// The stop's top lies 300 - 10 = 290 below the shooter.
				Assert.InRange(b.transform.localPosition.y, -290, -278);
				stopped.Add(b.transform.parent);
			}
		}
		// Four a second over 8 s is about 32 leaves. Fewer than 20 distinct objects means the pool
		// handed some out again.
		Assert.True(blown && reused > 5 && seen.Count < 20);
		Assert.Equal(2, stopped.Count);
	}

	[Fact]
	public void GeneratorsHandOutPooledEffectsTracksAndBullets() {
		BezierCurveManager curve = null;
		Engine.Load(() => {
			GameScene.Build();
			SpriteRenderer fx = GameScene.Box("Spark", GameScene.prefabs, 10, 10, Color.white, 0, 0);
			fx.gameObject.AddComponent<Integrator>();
			fx.gameObject.AddComponent<BezierEffectElement>().speed = 500;
			fx.GetComponent<BezierEffectElement>().downTime = 0.5f;
			GameScene.Box("glow", fx.transform, 5, 5, Color.white, 0, 0).gameObject.AddComponent<Arounder>().width = 40;
			SpawnableObject track = GameScene.Add<SpawnableObject>("Track", GameScene.prefabs);
			track.gameObject.AddComponent<TrailRenderer>();
			GameScene.Add<ObjectPool>("pool").objectPrefabs = new[] { fx.gameObject, track.gameObject, BulletPrefab() };
			curve = Curve(0);
			GameScene.Add<GeneralGenerator>("sparks", curve.transform).prefab = fx.gameObject;
			curve.GetComponentInChildren<GeneralGenerator>().numPerSecond = 2;
			DirectionalWindTrackGenerator trackGen = GameScene.Add<DirectionalWindTrackGenerator>("tracks", curve.transform, 0, -500);
			// Tracks move at 100 a second for a 1 s life, so their local x stays within about 100.
			trackGen.prefab = track.gameObject; trackGen.numPerSecond = 2; trackGen.lifeTime = 1; trackGen.vel = new Vector2(100, 0);
			GameScene.Add<LeafShooter>("shooter").gameObject.AddComponent<Shooter>().numPerSecond = 4;
		});
		var sparks = new HashSet<BezierEffectElement>();
		var tracks = new HashSet<SpawnableObject>();
		var last = new Dictionary<BezierEffectElement, Vector3>();
		bool swung = false, coasted = false;
		for (int i = 0; i < 360; i++) {
			Engine.Step();
			foreach (BezierEffectElement e in Object.FindObjectsOfType<BezierEffectElement>()) {
				sparks.Add(e);
				float t = e.GetBezierTimer();
				if (t > 0 && t <= 1) Assert.InRange(Off(curve, e.transform.position), 0, 4);
				// Along the curve at its speed: 500 / 60 a frame.
				if (t > 0.01f && t <= 1) Assert.InRange(Vector2.Distance(last[e], e.transform.position), 8, 8.7f);
				last[e] = e.transform.position;
				// Past the curve's end it coasts on along the last tangent, fading.
				if (t > 1) Assert.True(coasted = e.transform.position.x > 1000 && Mathf.Abs(e.transform.position.y - 500) < 2 && e.GetComponent<SpriteRenderer>().color.a < 1);
				swung |= Mathf.Abs(e.transform.GetChild(0).localPosition.y) > 10;
			}
			foreach (SpawnableObject o in Object.FindObjectsOfType<SpawnableObject>()) {
				tracks.Add(o);
				Assert.InRange(o.transform.localPosition.x, 0, 121);
			}
		}
		Assert.True(coasted && swung);
		// Twelve of each were spawned in 6 s; the recycled ones were handed out again.
		Assert.InRange(sparks.Count, 5, 8);
		Assert.InRange(tracks.Count, 2, 4);
		// The shooter took a bullet from the pool four times a second.
		Assert.InRange(Object.FindObjectsOfType<LeafWeapon>().Length, 22, 24);
	}

	[Fact]
	public void AGeneratorWithoutAutoParentSpawnsUnderTheParentItWasGiven() {
		Transform holder = null;
		Engine.Load(() => {
			GameScene.Build();
			SpriteRenderer fx = GameScene.Box("Spark", GameScene.prefabs, 10, 10, Color.white, 0, 0);
			GameScene.Add<ObjectPool>("pool").objectPrefabs = new[] { fx.gameObject };
			holder = GameScene.Go("holder").transform;
			GeneralGenerator gen = GameScene.Add<GeneralGenerator>("sparks", null, 500, 0);
			gen.prefab = fx.gameObject; gen.numPerSecond = 2;
			gen.autoSetParent = false; gen.parent = holder;
		});
		// At two a second, 1.1 s allows two spawns.
		Engine.Run(1.1f);
		Assert.Equal(2, holder.childCount);
	}

	[Fact]
	public void ATrackWithoutATrailGoesBackToThePoolAtTheEndOfItsLife() {
		Engine.Load(() => {
			GameScene.Build();
			SpawnableObject track = GameScene.Add<SpawnableObject>("Track", GameScene.prefabs);
			GameScene.Add<ObjectPool>("pool").objectPrefabs = new[] { track.gameObject };
			DirectionalWindTrackGenerator gen = GameScene.Add<DirectionalWindTrackGenerator>("tracks");
			gen.prefab = track.gameObject; gen.numPerSecond = 2; gen.lifeTime = 1; gen.vel = new Vector2(100, 0);
		});
		// Six spawned in 3 s, each living 1 s.
		Engine.Run(3);
		Assert.InRange(Object.FindObjectsOfType<SpawnableObject>().Length, 1, 3);
	}

	[Fact]
	public void LocalWindBlowsALanternOffItsSinePathAndALeafAlong() {
		Lantern lantern = null;
		Leaf leaf = null;
		Engine.Load(GameScene.Build);
		Engine.Step();
		Vector3 cam = GameScene.cam.transform.position;
		Engine.Load(() => {
			// The wind spans 200 either side of the camera, so the lantern at +150 and the leaf at
			// -150 both start inside it.
			Wind<LocalDirectionalWind>(cam.x, cam.y, 400, 400, 0, 0).direction = Vector2.right;
			lantern = GameScene.Add<Lantern>("lantern", null, cam.x + 150, cam.y);
			lantern.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(40, 60);
			lantern.gameObject.AddComponent<Rigidbody2D>();
			lantern.gameObject.AddComponent<Integrator>();
			lantern.gameObject.AddComponent<SinMove>().bias = 10;
			lantern.maxSpeedInWind = 300; lantern.dampingFactor = 0.9f;
			leaf = Object.Instantiate(LeafPrefab(), new Vector3(cam.x - 150, cam.y + 100, 0), Quaternion.identity).GetComponent<Leaf>();
		});
		// Keeps the leaf alive through the whole 4 s.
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
