using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static GameScene;

// JOBS.md 14-15: the host's hero strikes lanterns in the air (J), and what they open.
public class LanternTests : GameTest {
	int fired;
	Door door;
	Rotator rotator;
	LinePathMove path;
	SpiralLeafGenerator leaves;
	AdvancedRotator swing;
	FireContainer container;

	// The host's scene started in its first section (no title, no wake-up), the job's objects in
	// its block; the hero stands at x 0.
	static void Play(Action build) {
		InFirstSection(() => {
			sleeper.gameObject.SetActive(false);
			Add<ObjectPool>("ObjectPool").objectPrefabs = new GameObject[0];
			build();
		}, 1f);
	}

	static T Lamp<T>(string name, float x, float y) where T : Attackable {
		GameObject go = Go(name, block.transform, x, y);
		go.tag = "Lantern";
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(100, 100);
		go.AddComponent<Animator>().runtimeAnimatorController = Controller(name, "idle 1 loop|hit3 0.3|retract 0.3|extend 0.3", "", "hit3>idle");
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<SinMove>();
		return go.AddComponent<T>();
	}

	// A LanternKey above the hero: two hits within a second (its own combo) open the targets.
	static LanternKey Key(bool oneTime, params GameObject[] targets) {
		LanternKey key = Lamp<LanternKey>("key", 0, 400);
		key.comboTarget = key;
		key.attackTimes = 2;
		key.attackWindowTime = 1f;
		key.activeIndex = 1;
		key.triggerOnce = !oneTime;
		key.OneTime = oneTime;
		key.triggerObjects = targets;
		key.lights = new[] { Box("lamp1", key.transform, 10, 10, Color.white, -20, 0), Box("lamp2", key.transform, 10, 10, Color.white, 20, 0) };
		foreach (SpriteRenderer lamp in key.lights) lamp.enabled = false;
		return key;
	}

	GameObject Event() {
		TriggerableEvent e = Add<TriggerableEvent>("event", block.transform);
		e.events = new UnityEvent();
		e.events.AddListener(() => fired++);
		return e.gameObject;
	}

	static Transform Mark(float x, float y) { return Go("mark", block.transform, x, y).transform; }

	// The key (x 0) opening a door, a rotator, a platform path, a leaf spiral and an event; on the
	// way right an area (x 150) starting a swing, a rotator and two handlers (one disabled); at
	// x 290 a FireContainer fed by a launcher.
	void World(bool once) {
		sound.sfxs = sound.sfxs.Concat(new[] { "DoorOpen", "PlatformMove" }.Select(n => new AudioSet { name = n, clip = AudioClip.Create(n, 44100, 2, 44100, false) })).ToArray();
		door = Add<Door>("door", block.transform, -300, 100);
		door.moveTarget = Mark(-300, 300);
		door.needTime = 0.5f;
		door.triggerSfxName = "DoorOpen";
		rotator = Add<Rotator>("rotator", block.transform, -300, 600);
		rotator.speed = 90;
		rotator.needDoorTrigger = rotator.needReset = true;
		path = Add<LinePathMove>("path", block.transform, -600, 100);
		path.point1Trans = Mark(-600, 100);
		path.point2Trans = Mark(-400, 100);
		path.speed = 250;
		path.isRevert = true;
		path.triggerSfxName = "PlatformMove";
		Transform up = Mark(-600, 200);
		path.linePathParams = new[] { new LinePathParam(), new LinePathParam { speed = 400, point1Trans = up, point2Trans = Mark(-600, 600), initTrans = up } };
		leaves = Add<SpiralLeafGenerator>("leaves", block.transform, -900, 300);
		leaves.autoSetParent = false;
		leaves.numPerSecond = 10;
		leaves.offsetRange = new Vector2(50, 50);
		leaves.blowTarget = Mark(-900, 600);
		leaves.blowDir = Vector2.right;
		leaves.prefab = Add<Animator>("leaf", prefabs).gameObject;
		leaves.prefab.AddComponent<SpriteRenderer>();
		Key(true, door.gameObject, rotator.gameObject, path.gameObject, leaves.gameObject, Event());

		swing = Add<AdvancedRotator>("swing", block.transform, 150, 600);
		swing.maxDegree = 30;
		swing.timeOneCircle = 4;
		swing.areaTrigger = true;
		Rotator turn = Add<Rotator>("turn", block.transform, 150, 800);
		turn.speed = 90;
		turn.needAreaTrigger = true;
		AreaTriggerEventHandler on = Add<AreaTriggerEventHandler>("handler", block.transform), off = Add<AreaTriggerEventHandler>("off", block.transform);
		on.evt = new UnityEvent();
		on.evt.AddListener(() => fired += 10);
		off.evt = new UnityEvent();
		off.evt.AddListener(() => fired += 100);
		off.enable = false;
		AreaTrigger area = Add<AreaTrigger>("area", block.transform, 150, 100);
		area.targets = new[] { swing.gameObject, turn.gameObject, on.gameObject, off.gameObject };
		BoxCollider2D box = area.gameObject.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(60, 200);

		container = Lamp<FireContainer>("container", 290, 400);
		container.tag = "Attackable";
		container.next = Lamp<Lantern>("lantern", 600, 700);
		container.fireSpeed = 1000;
		container.needCooldown = container.once = once;
		Box("cup", container.transform, 80, 40, Color.white, 0, -30);
		FireLauncher launcher = Add<FireLauncher>("launcher", block.transform, 900, 400);
		launcher.transform.rotation = Quaternion.Euler(0, 0, 180);
		launcher.behaviour = FireLauncher.Behaviour.autoRotate;
		launcher.fireInterval = 100;
		launcher.shootAtStart = true;
		launcher.fireSpeed = 1200;
		launcher.defaultFireDisappearTime = 10;
		FireLuancherFire fire = Add<FireLuancherFire>("fireLauncherFire", prefabs);
		fire.tag = "launcherFire";
		fire.noHurtTime = 2;
		fire.gameObject.AddComponent<SpriteRenderer>();
		fire.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
		fire.gameObject.AddComponent<Rigidbody2D>();
		ObjectPool.instance.objectPrefabs = new[] { leaves.prefab, fire.gameObject };
	}

	// J to jump, then J every 0.2 s: each near the top of a flight, in reach of the lantern.
	static void Strikes(int n) {
		Tap(KeyCode.J);
		for (int i = 0; i < n; i++) {
			Engine.Run(0.2f);
			Tap(KeyCode.J);
		}
	}

	static bool Lit(LanternKey key) { return key.lights.All(l => l.enabled); }

	[Fact]
	public void AStrikeInTheAirMakesTheLanternReactAndLaunchesTheHeroAfterItsFutureTime() {
		Lantern lantern = null;
		Animator light = null;
		Play(() => {
			lantern = Lamp<Lantern>("lantern", 0, 400);
			lantern.next = Lamp<Lantern>("next", 300, 600);
			lantern.lightAnimator1 = light = Add<Animator>("light", lantern.transform);
			light.runtimeAnimatorController = Controller("light", "off 1 loop|lanternLight 0.5", "", "");
		});
		Tap(KeyCode.J);
		Engine.Run(0.2f);
		Input.Press(KeyCode.J);
		for (int i = 0; lantern.Available(); i++) {
			Assert.True(i < 3, "no strike");
			Engine.Step();
		}
		float vy = hero.GetVelocityY();
		// The impulse waits for the lantern's futureTime (8 frames, the strike's frame counted).
		Engine.Run(lantern.futureTime - 2 / 60f);
		Assert.True(hero.GetVelocityY() < vy);
		Engine.Run(2 / 60f);
		Assert.True(hero.GetVelocityY() > 1000);
		Engine.Run(0.2f);
		Assert.True(lantern.transform.position.y > 420 && !lantern.Available());
		Assert.Contains(Enumerable.Range(1, 6), i => sound.IsSfxPlaying("LanternFire0" + i));
		Assert.True(light.GetCurrentAnimatorStateInfo(0).IsName("lanternLight"));
		Engine.Run(0.35f);
		Assert.Equal(400, lantern.transform.position.y, 1);
		Assert.True(lantern.Available());
	}

	[Fact]
	public void AResetPutsALanternGlidingBackOrDriftingFromTheWindOnItsSinePath() {
		Lantern near = null, far = null;
		LocalDirectionalWind wind = null;
		Play(() => {
			wind = Add<LocalDirectionalWind>("wind", block.transform, -600, 800);
			BoxCollider2D box = wind.gameObject.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = new Vector2(400, 400);
			wind.power = 400;
			wind.direction = Vector2.right;
			near = Lamp<Lantern>("near", -450, 800);
			far = Lamp<Lantern>("far", -750, 700);
			foreach (Lantern lantern in new[] { near, far }) {
				lantern.gameObject.AddComponent<Rigidbody2D>();
				lantern.gameObject.AddComponent<Integrator>();
				lantern.maxSpeedInWind = 300;
				lantern.dampingFactor = 0.9f;
			}
		});
		// Out of the gust at 1.7 s: the near one glides back onto its path, the far one drifts on.
		Engine.Run(0.7f);
		Assert.False(near.GetComponent<SinMove>().enabled || far.GetComponent<SinMove>().enabled);
		// Struck while gliding back, the near one is on its path again after the reaction.
		near.React(Vector2.up);
		Engine.Run(0.6f);
		Assert.True(near.GetComponent<SinMove>().enabled);
		// The gust dies away and the hero dies: both are back on their sine paths.
		wind.gameObject.SetActive(false);
		Tap(KeyCode.R);
		Engine.Run(1f);
		Assert.True(near.GetComponent<SinMove>().enabled && far.GetComponent<SinMove>().enabled);
	}

	[Fact]
	public void HitsWithinTheWindowLightTheKeyAndItsComboOpensTheTargetsOnce() {
		LanternKey key = null;
		Play(() => key = Key(false, Event(), Event()));
		Strikes(1);
		Assert.True(key.lights[0].enabled);
		Assert.False(key.lights[1].enabled);
		Engine.Run(0.2f);
		Tap(KeyCode.J);
		Assert.True(Lit(key));
		Assert.Equal(2, fired);
		// The window runs out: the lamps go off; a second combo opens nothing (triggerOnce).
		Engine.Run(1.5f);
		Assert.DoesNotContain(key.lights, l => l.enabled);
		Strikes(2);
		Assert.True(Lit(key));
		Assert.Equal(2, fired);
		Assert.True(key.gameObject.activeSelf);
	}

	[Fact]
	public void AOneHitKeyOpensItsTargetsOnItsHit() {
		LanternKey key = null;
		Play(() => {
			key = Key(false, Event());
			key.attackTimes = 1;
		});
		Strikes(1);
		Assert.True(key.lights[0].enabled);
		Assert.Equal(1, fired);
		// Its window runs out as a combo's does: the lamp goes off, the key takes hits again.
		Engine.Run(1.5f);
		Assert.True(!key.lights[0].enabled && key.Available());
	}

	[Fact]
	public void TheKeysComboOpensTheDoorTurnsTheRotatorSwapsThePathBlowsTheLeavesAndFiresTheEvent() {
		LanternKey key = null;
		Play(() => World(false));
		key = UnityEngine.Object.FindObjectOfType<LanternKey>();
		// Before: the platform has run its path (0.8 s) and come back; leaves are spinning.
		Assert.InRange(path.transform.position.x, -480, -420);
		Assert.True(sound.IsSfxPlaying("PlatformMove"));
		Assert.InRange(leaves.transform.childCount, 5, 10);
		Assert.Equal(0, rotator.transform.eulerAngles.z);
		Strikes(2);
		Assert.Equal(1, fired);
		Assert.True(sound.IsSfxPlaying("DoorOpen"));
		Engine.Run(0.6f);
		Assert.Equal(new Vector3(-300, 300, 0), door.transform.position);
		Assert.InRange(rotator.transform.eulerAngles.z, 50, 58);
		// Path 1 (activeIndex): to its start in 0.1 s, then up at 400.
		Assert.Equal(-600, path.transform.position.x);
		Assert.InRange(path.transform.position.y, 380, 420);
		Assert.False(key.gameObject.activeSelf);
		Engine.Run(3f);
		Assert.Equal(0, leaves.transform.childCount);
	}

	[Fact]
	public void AResetWhileTheLeavesAreBlownSpinsThemAgainAtTheSpiral() {
		Play(() => World(false));
		Strikes(2);
		Engine.Run(0.5f);
		Tap(KeyCode.R);
		// The blown leaves are pooled and handed out again: none is carried off or pooled again.
		for (int i = 0; i < 180; i++) {
			Engine.Step();
			Assert.All(leaves.GetComponentsInChildren<SpriteRenderer>(), r => Assert.True(r.transform.localPosition.magnitude < 75));
		}
		Assert.InRange(leaves.transform.childCount, 25, 35);
	}

	[Fact]
	public void APlatformTheKeyHeldStillMovesAgainOnAPathWithSpeed() {
		LanternKey key = null;
		Play(() => {
			path = Add<LinePathMove>("path", block.transform, -600, 100);
			path.point1Trans = Mark(-600, 100);
			path.point2Trans = Mark(-400, 100);
			path.speed = 250;
			path.isRevert = true;
			Transform up = Mark(-600, 200);
			path.linePathParams = new[] { new LinePathParam { point1Trans = path.point1Trans, point2Trans = path.point2Trans }, new LinePathParam { speed = 400, point1Trans = up, point2Trans = Mark(-600, 600), initTrans = up } };
			key = Key(false, path.gameObject);
			key.triggerOnce = false;
			key.activeIndex = 0;
		});
		Strikes(2);
		Vector3 at = path.transform.position;
		Engine.Run(1.5f);
		Assert.Equal(at, path.transform.position);
		key.activeIndex = 1;
		Strikes(2);
		Engine.Run(0.5f);
		Assert.Equal(-600, path.transform.position.x);
		Assert.InRange(path.transform.position.y, 300, 600);
	}

	[Fact]
	public void TheAreaStartsTheSwingAndTheRotatorAndForwardsThePlayerToItsEnabledHandler() {
		Play(() => World(false));
		Rotator turn = UnityEngine.Object.FindObjectsOfType<Rotator>().First(r => r.name == "turn");
		Input.Press(KeyCode.D);
		for (int i = 0; fired == 0; i++) {
			Assert.True(i < 60, "no area");
			Assert.Equal(30, swing.transform.eulerAngles.z, 1);
			Assert.Equal(0, turn.transform.eulerAngles.z);
			Engine.Step();
		}
		Input.Release(KeyCode.D);
		// One leg a quarter of timeOneCircle (4 s): from rest to -30° takes 2 s.
		Engine.Run(2f);
		Assert.InRange(swing.transform.eulerAngles.z, 328, 332);
		Assert.InRange(turn.transform.eulerAngles.z, 175, 185);
		Assert.InRange(fired, 10, 90);
	}

	// From x 0 to under the container (x 290).
	static void WalkRight() {
		Input.Press(KeyCode.D);
		Engine.Run(0.6f);
		Input.Release(KeyCode.D);
		Engine.Run(1f);
	}

	[Fact]
	public void TheFireContainerCatchesLauncherFireAndAStrikeLaunchesItUpThenCoolsDown() {
		Play(() => World(false));
		container.needCooldown = true;
		container.cooldownTime = 1;
		FireLuancherFire caught = UnityEngine.Object.FindObjectOfType<FireLuancherFire>();
		Assert.Equal(container.transform, caught.transform.parent);
		Assert.Equal(container.transform.position, caught.transform.position);
		WalkRight();
		Strikes(1);
		Engine.Run(0.3f);
		Assert.True(caught.isFireByPlayer());
		Assert.NotEqual(container.transform, caught.transform.parent);
		// Along the container's up at its fireSpeed.
		Vector3 at = caught.transform.position;
		Engine.Step();
		Assert.Equal(at + new Vector3(0, 1000 / 60f, 0), caught.transform.position);
		// Retracted for the cooldown plus the 1 s extend, then open again.
		Assert.False(container.Available() || container.GetComponent<BoxCollider2D>().enabled);
		Engine.Run(2f);
		Assert.True(container.Available() && container.GetComponent<BoxCollider2D>().enabled);
	}

	[Fact]
	public void TheHerosDeathBringsTheKeyItsTargetsTheSwingAndTheContainerBack() {
		Play(() => World(true));
		LanternKey key = UnityEngine.Object.FindObjectOfType<LanternKey>();
		Strikes(2);
		WalkRight();
		Strikes(1);
		Engine.Run(1.5f);
		Assert.False(key.gameObject.activeSelf || container.gameObject.activeSelf);
		Assert.NotEqual(30, swing.transform.eulerAngles.z);
		Assert.Equal(0, leaves.transform.childCount);
		Tap(KeyCode.R);
		Engine.Run(1f);
		Assert.True(key.gameObject.activeSelf && container.gameObject.activeSelf && container.GetComponent<BoxCollider2D>().enabled);
		Assert.DoesNotContain(key.lights, l => l.enabled);
		Assert.All(container.GetComponentsInChildren<SpriteRenderer>(), r => Assert.Equal(1, r.color.a));
		Assert.Equal(new Vector3(-300, 100, 0), door.transform.position);
		Assert.Equal(0, rotator.transform.eulerAngles.z);
		// The platform is back at its start and on its first path again.
		Assert.Equal(100, path.transform.position.y);
		Assert.InRange(path.transform.position.x, -600, -590);
		Assert.Equal(30, swing.transform.eulerAngles.z, 1);
		Assert.InRange(leaves.transform.childCount, 5, 10);
		Engine.Run(1f);
		Assert.Equal(0, rotator.transform.eulerAngles.z);
	}
}
