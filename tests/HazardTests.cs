using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameScene;

// Hazards and the boss (JOBS.md 18-19): the host's hero and section, the job's objects in its block.
public class HazardTests : GameTest {
	static string Deaths => hero.deathCountText.text;

	/// <summary>
	/// A trigger box of w by h at (x, y), tagged as the hazard code expects.
	/// </summary>
	static T Trigger<T>(string name, Transform parent, float x, float y, float w, float h, string tag = "Untagged") where T : Component {
		T c = Add<T>(name, parent, x, y);
		BoxCollider2D box = c.gameObject.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(w, h);
		c.gameObject.tag = tag;
		return c;
	}

	// The pool with the launchers' two projectile prefabs (placeholder sprite and disappear clip).
	static void Pool() {
		// The tests tell which launcher fired a shot by these two names.
		Add<ObjectPool>("ObjectPool").objectPrefabs = new[] { Fire("fireLauncherFire"), Fire("fireLauncherFirePhase2") };
	}

	static GameObject Fire(string name) {
		FireLuancherFire f = Trigger<FireLuancherFire>(name, prefabs, 0, 0, 20, 20, "launcherFire");
		f.gameObject.AddComponent<SpriteRenderer>();
		f.gameObject.AddComponent<Rigidbody2D>();
		f.disappearAnimator = Add<Animator>("disappear", f.transform);
		f.disappearAnimator.runtimeAnimatorController = Controller("Fire", "None 1 loop|disappear 0.3", "", "disappear>None");
		// Index 1 is disappear, the second state listed.
		f.disappearClip = f.disappearAnimator.runtimeAnimatorController.animationClips[1];
		return f.gameObject;
	}

	// A launcher over the hero's head, tracking him.
	static FireLauncher Tracker() {
		// 600 above the hero's start, so its shots drop straight onto him.
		FireLauncher l = Add<FireLauncher>("tracker", block.transform, 0, 600);
		l.speed = 10;
		l.fireInterval = 1;
		l.firingTime = 0.1f;
		l.fireSpeed = 600;
		return l;
	}

	[Fact]
	public void FireLauncherTracksFiresRingsIntoAContainerAndPrewarmsOnReset() {
		FireLuancherFire[] Fires(string name) => Object.FindObjectsOfType<FireLuancherFire>().Where(f => f.name == name).ToArray();
		float Alpha(Component c) => c.GetComponent<SpriteRenderer>().color.a;
		FireLauncher track = null, ring = null;
		FireContainer container = null;
		InFirstSection(() => {
			Pool();
			track = Tracker();
			track.startDelay = 0.5f;
			track.shootFadein = true;
			track.shootFadeinTime = 0.2f;
			ring = Add<FireLauncher>("ring", block.transform, 3000, 600);
			ring.behaviour = FireLauncher.Behaviour.cirleFire;
			ring.circleFireNum = 4;
			ring.fireInterval = 2;
			ring.fireSpeed = 300;
			ring.startDelay = 1;
			ring.prewarmTime = 5;
			ring.shootAtStart = true;
			container = Trigger<FireContainer>("container", block.transform, 2700, 600, 60, 60);
			container.gameObject.AddComponent<Animator>().runtimeAnimatorController = Controller("Container", "extend 1 loop|retract 0.5", "", "");
		});
		Engine.Run(0.8f);
		// right.y of -1 means it points straight down at the hero.
		Assert.Equal(-1f, track.transform.right.y, 2);
		FireLuancherFire[] first = Fires("fireLauncherFirePhase2");
		Vector2[] dirs = first.Select(f => ((Vector2)(f.transform.position - ring.transform.position)).normalized).ToArray();
		// Four shots, 90 degrees apart.
		foreach (Vector2 d in new[] { Vector2.right, Vector2.up, -Vector2.right, -Vector2.up }) Assert.Contains(dirs, v => Vector2.Distance(v, d) < 0.01f);

		Engine.Run(0.4f);
		FireLuancherFire shot = Fires("fireLauncherFire").Single();
		// Part way through its 0.2 s fade-in.
		Assert.InRange(Alpha(shot), 0.1f, 0.9f);
		float y = shot.transform.position.y;
		Engine.Run(0.4f);
		Assert.Equal(1f, Alpha(shot));
		// At 600 a second, 0.4 s moves it 240, more than the 200 checked.
		Assert.True(shot.transform.position.y < y - 200);
		FireLuancherFire held = container.GetComponentInChildren<FireLuancherFire>();
		// A ring shot caught by the container stays at the container's position.
		Assert.Equal(container.transform.position, held.transform.position);

		// The shot reaches the hero: he dies, the launcher turns back, the ring prewarms two bursts
		// aged startDelay and startDelay + fireInterval.
		Engine.Run(0.3f);
		Assert.Equal("1", Deaths);
		Assert.Equal(Quaternion.identity, track.transform.rotation);
		float[] ages = Fires("fireLauncherFirePhase2").Except(first).Select(f => Vector2.Distance(f.transform.position, ring.transform.position) / 300).ToArray();
		Assert.Equal(4, ages.Count(a => Mathf.Abs(a - 1) < 0.1f));
		Assert.Equal(4, ages.Count(a => Mathf.Abs(a - 3) < 0.1f));
		Assert.Equal(container.transform.position, held.transform.position);

		// It goes on to the floor (Land): hidden, then back in the pool, then fired again.
		Engine.Run(0.3f);
		Assert.Equal(0f, Alpha(shot));
		Engine.Run(0.3f);
		Assert.False(shot.gameObject.activeSelf);
		// Pooled shots go back under the pool object.
		Assert.Equal("ObjectPool", shot.transform.parent.name);
		Engine.Run(1.1f);
		Assert.Same(shot, Fires("fireLauncherFire").Single());
		Assert.True(shot.GetComponent<BoxCollider2D>().enabled);
	}

	[Fact]
	public void ShotThatExpiresWhileFadingOnTheFloorIsNotPooledAgainOnceReused() {
		FireLauncher down = null;
		InFirstSection(() => {
			Pool();
			down = Add<FireLauncher>("down", block.transform, 3000, 300);
			down.transform.rotation = Quaternion.Euler(0, 0, -90);
			down.behaviour = FireLauncher.Behaviour.autoRotate;
			down.fireInterval = 0.7f;
			down.fireSpeed = 600;
			down.defaultFireDisappearTime = 0.6f;
		}, 0);
		Until(() => Object.FindObjectOfType<FireLuancherFire>() != null);
		FireLuancherFire shot = Object.FindObjectOfType<FireLuancherFire>();
		// Floor at 0.5 s, pooled at 0.6 s while its 0.3 s fade runs, fired again at 0.7 s.
		Engine.Run(1f);
		Assert.True(shot.gameObject.activeSelf);
		// Back in flight between the launcher and the floor, so the first fade's end did not pool
		// it again.
		Assert.InRange(shot.transform.position.y, 0, 300);
	}

	[Fact]
	public void FireAttackableIsBrokenByLauncherFireAndBackOnReset() {
		FireAttackable door = null;
		GameObject piece = null;
		InFirstSection(() => {
			Pool();
			Tracker();
			door = Trigger<FireAttackable>("thornDoor", block.transform, 0, 400, 200, 40);
			piece = Add<Animator>("piece", door.transform).gameObject;
			piece.GetComponent<Animator>().runtimeAnimatorController = Controller("Door", "idle 1 loop|thronDoorDestroy 0.33", "", "");
			piece.SetActive(false);
			door.animateObjs = new[] { piece };
		});
		Engine.Run(0.9f);
		Assert.True(door.gameObject.activeSelf);
		Engine.Run(0.2f);
		Assert.False(door.gameObject.activeSelf);
		Assert.True(piece.activeSelf);
		// The piece is moved out to the block, so it shows while the door is inactive.
		Assert.Same(block.transform, piece.transform.parent);
		Assert.True(piece.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("thronDoorDestroy"));
		// The pieces go after the clip; the shot flies on and kills the hero, and the door is back.
		Engine.Run(0.4f);
		Assert.False(piece.activeSelf);
		Assert.Equal("1", Deaths);
		Assert.True(door.gameObject.activeSelf);
	}

	[Fact]
	public void HeatPlatformShowsTheTimeLeftAndOverheatKills() {
		InFirstSection(() => Trigger<HeatPlatform>("heat", block.transform, 0, 0, 200, 40).heatTime = 1);
		Assert.Equal(0.5f, float.Parse(hero.remainTimeTextMesh.text), 1);
		Assert.Equal("0", Deaths);
		Engine.Run(0.6f);
		Assert.Equal("1", Deaths);
		// The countdown text is cleared after the death.
		Assert.Equal("", hero.remainTimeTextMesh.text);
	}

	[Fact]
	public void DustStormCyclesAndKillsTheHeroInsideWhileActive() {
		LocalDustStorm storm = null;
		InFirstSection(() => {
			// Centred at 1500 and 2400 wide, the storm covers x 300 to 2700, so the hero is inside
			// once past 350.
			storm = Trigger<LocalDustStorm>("storm", block.transform, 1500, 100, 2400, 400);
			storm.gameObject.AddComponent<SpriteRenderer>();
			storm.ps = Add<ParticleSystem>("dust", storm.transform);
			storm.interval = 1;
			storm.transitionTime = 0.5f;
			storm.hurtTime = 1;
		});
		BoxCollider2D area = storm.GetComponent<BoxCollider2D>();
		Assert.False(area.enabled);
		Until(() => area.enabled);
		Assert.True(storm.ps.enableEmission);
		Assert.False(storm.Hurtable());
		Until(() => storm.Hurtable());
		Until(() => !storm.Hurtable());
		Assert.False(area.enabled || storm.ps.enableEmission);
		Assert.Equal("0", Deaths);

		Input.Press(KeyCode.D);
		Until(() => hero.transform.position.x > 350);
		Input.Release(KeyCode.D);
		Until(() => area.enabled);
		Engine.Run(0.3f);
		// Being inside just after it turns on does not kill; that comes later in the cycle.
		Assert.Equal("0", Deaths);
		Until(() => Deaths == "1");
		Assert.False(area.enabled || storm.Hurtable());
	}

	[Fact]
	public void GearKillsTheHeroAndItsDotsFlyToHim() {
		HurtableDotsGetter gear = null;
		InFirstSection(() => {
			gear = Trigger<HurtableDotsGetter>("gear", block.transform, 300, 90, 60, 60, "Gear");
			gear.dotsParticleSystem = Add<ParticleSystem>("dots", gear.transform);
			hero.gameObject.AddComponent<ParticleSystemAttractor>();
		});
		gear.dotsParticleSystem.SetParticles(new[] { new ParticleSystem.Particle { position = new Vector3(-100, 0, 0) }, new ParticleSystem.Particle { position = new Vector3(0, 200, 0) } }, 2);
		Input.Press(KeyCode.D);
		Until(() => Deaths == "1");
		// The dots aim 100 above the hero, in the gear's local space where the particles live.
		Vector3 target = gear.transform.InverseTransformPoint(hero.transform.position + new Vector3(0, 100, 0));
		ParticleSystem.Particle[] dots = new ParticleSystem.Particle[2];
		gear.dotsParticleSystem.GetParticles(dots);
		foreach (ParticleSystem.Particle p in dots) {
			Vector3 to = target - p.position;
			Assert.True(Vector2.Distance(to.normalized, p.velocity.normalized) < 0.001f);
			// Lifetime times speed equals the distance, so each dot ends at the target.
			Assert.Equal(to.magnitude, p.lifetime * p.velocity.magnitude, 1);
			Assert.Equal(70f, p.size);
		}
	}

	[Fact]
	public void BossStartsOnTheHeroDropsPillarsThenThreeAtOnceAndResets() {
		// Instantiate names clones with a "(Clone)" suffix, which tells them apart from the
		// prefabs.
		Transform[] Clones(string name) => Object.FindObjectsOfType<Transform>().Where(t => t.name == name + "(Clone)").ToArray();
		BoxCollider2D transit = null;
		InFirstSection(() => {
			BossEP1 boss = Add<BossEP1>("boss", block.transform);
			boss.bossRoomTrans = Go("bossRoom", boss.transform).transform;
			boss.prepareRootTrans = Go("sun", boss.transform, 0, 1000).transform;
			BossBehaviourEP1PillarAttack attack = Add<BossBehaviourEP1PillarAttack>("BossBehaviourEP1PillarAttack", boss.transform);
			attack.attackInterval = attack.beamFromSunTime = attack.warningTime = attack.dropPillarTime = 0.5f;
			attack.trackingTime = 1;
			attack.sunBeamPrefab = Box("sunBeam", prefabs, 20, 20, Color.white, 0, 0).gameObject;
			attack.notificationPrefab = Box("warning", prefabs, 40, 1, Color.red, 0, 0).gameObject;
			Pillar pillar = Trigger<Pillar>("pillar", prefabs, 0, 0, 40, 6, "Gear");
			pillar.gameObject.AddComponent<SpriteRenderer>();
			pillar.gameObject.AddComponent<Rigidbody2D>();
			attack.pillarPrefab = pillar.gameObject;
			Trigger<AreaTrigger>("bossArea", block.transform, 600, 100, 200, 400).targets = new[] { boss.gameObject };
			transit = Trigger<TransitTrigger>("transit", boss.transform, 2500, 100, 50, 400).GetComponent<BoxCollider2D>();
		});
		Engine.Run(1);
		Assert.Empty(Clones("sunBeam"));

		// Running in: the sun beam, then the marker following the hero, then held while he runs on.
		Input.Press(KeyCode.D);
		Until(() => Clones("sunBeam").Length == 1);
		Transform beam = Clones("sunBeam")[0];
		Vector2 from = beam.position;
		Engine.Step();
		// Down from the sun toward the hero, give or take its small jitter.
		Assert.InRange(Vector2.Angle((Vector2)beam.position - from, (Vector2)hero.transform.position - from), 0f, 2f);
		Until(() => Clones("warning").Length == 1);
		Transform marker = Clones("warning")[0];
		float x0 = marker.position.x;
		Engine.Run(0.5f);
		Assert.True(marker.position.x > x0 + 200);
		Assert.InRange(marker.position.x - hero.transform.position.x, -15f, 15f);
		Until(() => marker.parent == null);
		float x = marker.position.x;
		Engine.Run(0.3f);
		Assert.Equal(x, marker.position.x);
		Until(() => Clones("pillar").Length == 1);
		Assert.Equal(x, Clones("pillar")[0].position.x);
		float dropped = Time.time;
		Until(() => Clones("pillar").Length == 0);
		// The pillar is gone within 0.7 s of landing.
		Assert.True(Time.time - dropped < 0.7f);
		Assert.Equal("0", Deaths);

		// Past the transit trigger: three pillar attacks at once, 1 s apart, until one kills him.
		Until(() => !transit.enabled);
		var beams = new Dictionary<Transform, float>();
		Until(() => {
			// Letting go past 2600 keeps the hero standing under the attacks until one kills him.
			if (hero.transform.position.x > 2600) Input.Release(KeyCode.D);
			foreach (Transform b in Clones("sunBeam")) if (!beams.ContainsKey(b)) beams[b] = Time.time;
			return Deaths == "1";
		});
		float[] times = beams.Values.OrderBy(t => t).ToArray();
		Assert.Equal(3, times.Length);
		Assert.Equal(1f, times[1] - times[0], 1);
		Assert.Equal(1f, times[2] - times[1], 1);

		// The reset clears the attack, re-arms the trigger and starts the cycle over.
		Engine.Step();
		Assert.Empty(Clones("warning").Concat(Clones("pillar")).Concat(Clones("sunBeam")));
		Assert.True(transit.enabled);
		// The cycle restarts: a new beam within 0.6 s.
		Until(() => Clones("sunBeam").Length == 1, 0.6f);
	}
}
