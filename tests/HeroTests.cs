using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameScene;

// The hero (JOBS.md 9-12) in the host's scene, driven by keys through InputMgr.
public class HeroTests : GameTest {
	// The host's scene, extra objects added to its block, brought into play as the game does it:
	// the title's call into the first section, then the three wake-up presses.
	static void Play(Action extra = null) {
		Engine.Load(() => { Build(); extra?.Invoke(); });
		Engine.Step();
		logic.PushSection(firstSection, false, 0, 2f);
		for (int i = 0; i < 3; i++) {
			Engine.Run(3f);
			Tap(KeyCode.J);
		}
		Engine.Run(4f);
		Assert.True(logic.IsStartPlay);
	}

	static BoxCollider2D Solid(string tag, float x, float y, float w, float h) {
		BoxCollider2D box = Add<BoxCollider2D>(tag, block.transform, x, y);
		box.tag = tag;
		box.size = new Vector2(w, h);
		return box;
	}

	// Runs frames for seconds and returns the hero's states, each once in a row.
	static List<string> States(float seconds, Action frame = null) {
		List<string> seen = new List<string>();
		for (float t = 0; t < seconds; t += Engine.frameTime) {
			Engine.Step();
			frame?.Invoke();
			string s = hero.GetState().ToString();
			if (seen.Count == 0 || seen[seen.Count - 1] != s) seen.Add(s);
		}
		return seen;
	}

	static bool Anim(string name) { return hero.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(name); }
	static bool Steps(string ground = "StepOnWood0") { return Enumerable.Range(1, 8).Any(i => sound.IsSfxPlaying(ground + i)); }

	[Fact]
	public void WalksInNarrativeModeRunsTurnsSlidesAndStandsWithAAndD() {
		Play(() => firstSection.isNarrativeMode = true);
		Input.Press(KeyCode.D);
		bool stepped = false;
		Assert.Equal(new[] { "stand", "walk" }, States(1f, () => stepped |= Steps()));
		Assert.True(stepped);
		Assert.True(Anim("Walk"));
		Assert.Equal(250f, hero.Vel.x);
		Input.Release(KeyCode.D);
		Assert.Equal(new[] { "walk", "stand" }, States(0.2f));
		Assert.True(Anim("Stand"));
		Tap(KeyCode.J);
		Assert.Equal(new[] { "stand" }, States(0.5f));

		Engine.Reset();
		Play();
		Input.Press(KeyCode.D);
		Assert.Equal(new[] { "stand", "run" }, States(1f));
		Assert.Equal(600f, hero.Vel.x);
		Assert.True(Steps());
		Assert.True(Anim("StandRun"));
		Input.Press(KeyCode.A);
		Assert.Equal(new[] { "slideTurn", "accRun", "run" }, States(1f));
		Assert.Equal(-600f, hero.Vel.x);
		Assert.Equal(-1f, hero.transform.localScale.x);
		Input.Release(KeyCode.A);
		Assert.Equal(new[] { "run", "slide", "stand" }, States(0.5f));
		Input.Release(KeyCode.D);
		Assert.Equal(0f, hero.GetVelocityX());

		// By the lake house the steps are on grass.
		Engine.Reset();
		Play(() => firstSection.name = "LevelLakeHouseSection");
		Input.Press(KeyCode.D);
		Until(() => Steps("GrassStep0"), 1);
	}

	[Fact]
	public void JumpsFallsLandsStopsAtAWallBumpsHisHeadAndShakesTheCameraOnAHardLanding() {
		Play(() => {
			Solid("Wall", 450, 200, 100, 400);
			Solid("Wall", 275, 275, 250, 50);
			Solid("Land", -600, 950, 200, 100);
		});
		// A soft landing on the floor: the camera never dips below its lowest place (no shake).
		float top = 0, camLow = 240;
		Tap(KeyCode.J);
		Assert.True(sound.IsSfxPlaying("PawnJump"));
		Assert.True(Anim("preJump"));
		Assert.Equal(new[] { "jump", "passiveAir", "land", "stand" }, States(1.5f, () => {
			top = Math.Max(top, hero.transform.position.y);
			camLow = Math.Min(camLow, cam.transform.position.y);
			if (hero.GetState().Equals(ActionState.land)) Assert.True(sound.IsSfxPlaying("PawnDown"));
		}));
		Assert.InRange(top, 370, 380);
		Assert.Equal(240f, camLow);
		Assert.Equal(4f, hero.transform.position.y);

		Input.Press(KeyCode.D);
		Engine.Run(1.5f);
		Input.Release(KeyCode.D);
		Assert.Equal(400 - 35 + 0.5f, hero.transform.position.x);
		Engine.Run(0.5f);
		top = 0;
		Tap(KeyCode.J);
		Assert.Equal(new[] { "jump", "passiveAir", "land", "stand" }, States(1f, () => top = Math.Max(top, hero.transform.position.y)));
		Assert.Equal(250 - 90 - 80f, top);

		// From high above a platform: the camera, held at 960 by the section's top border, rises
		// past it only by the shake.
		hero.transform.position = new Vector3(-600, 2400, 0);
		float camHigh = 0;
		Assert.Equal(new[] { "stand", "passiveAir", "land", "stand" }, States(1.5f, () => camHigh = Math.Max(camHigh, cam.transform.position.y)));
		Assert.Equal(1004f, hero.transform.position.y);
		Assert.True(camHigh > 960);
	}

	static bool Ghost(string name) { return ghost.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(name); }

	[Fact]
	public void DiesOnAGearOrRAndComesBackAtTheCheckpoint() {
		PlayerPrefs.DeleteKey("TestCacheKeys");
		PlayerPrefs.SetString("currSectionName", "");
		FireAttackable item = null;
		Play(() => {
			Solid("Gear", 600, 100, 50, 200).isTrigger = true;
			item = Add<FireAttackable>("burnt", block.transform, 300, 0);
			analyticsMgr.enable = true;
		});
		item.gameObject.SetActive(false);
		Input.Press(KeyCode.D);
		Until(() => hero.GetState().Equals(ActionState.passiveAir), 1.5f);
		Input.Release(KeyCode.D);
		Vector3 at = hero.transform.position;
		Assert.InRange(at.x, 500, 600);
		Assert.Equal("1", hero.deathCountText.text);
		Assert.True(sound.IsSfxPlaying("Die"));
		Assert.False(hero.GetComponent<BoxCollider2D>().enabled);
		Assert.True(item.gameObject.activeSelf);
		Assert.Equal("LevelDesignSection", PlayerPrefs.GetString("currSectionName"));
		SectionData data = (SectionData)typeof(TestAnalyticsMgr).GetField("currSectionData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(analyticsMgr);
		Assert.Equal(at.x, Assert.Single(data.deathDatas).pos.x, 1);
		Assert.True(Ghost("death2GhostPure"));
		Assert.Equal(at.y + 75, ghost.transform.position.y);
		Engine.Run(1.35f);
		Assert.InRange(hero.transform.position.magnitude, 0, 0.1f);
		Assert.InRange((ghost.transform.position - new Vector3(0, 75, 0)).magnitude, 0, 0.01f);
		Assert.True(Ghost("ghost2Man"));
		Assert.Equal(0f, hero.GetComponent<SkeletonAnimator>().skeleton.a);
		Assert.Equal(new[] { "land", "stand" }, States(1f));
		Assert.Equal(1f, hero.GetComponent<SkeletonAnimator>().skeleton.a);
		Assert.Equal(Vector3.one, hero.transform.localScale);
		Assert.True(hero.GetComponent<BoxCollider2D>().enabled);

		Input.Press(KeyCode.D);
		Engine.Run(0.3f);
		Input.Release(KeyCode.D);
		Tap(KeyCode.R);
		Assert.Equal("2", hero.deathCountText.text);
		Engine.Run(2f);
		Assert.InRange(hero.transform.position.magnitude, 0, 0.1f);
		Assert.Single(data.deathDatas);
	}

	[Fact]
	public void PTogglesInvincibilityAndAGearThenDoesNotKill() {
		Play(() => Solid("Gear", 300, 100, 50, 200).isTrigger = true);
		Tap(KeyCode.P);
		Assert.True(hero.IsInvincible());
		Assert.True(sound.IsSfxPlaying("GoOutDream"));
		Input.Press(KeyCode.D);
		Assert.Equal(new[] { "stand", "run" }, States(1f));
		Input.Release(KeyCode.D);
		Assert.Equal("0", hero.deathCountText.text);
		Tap(KeyCode.P);
		Assert.False(hero.IsInvincible());
		Input.Press(KeyCode.A);
		Until(() => hero.deathCountText.text == "1", 1.5f);
	}

	[Fact]
	public void TClearsTheDeathCountAndTheRunTimer() {
		Play();
		Tap(KeyCode.R);
		Engine.Run(2f);
		logic.EndPlay();
		Assert.StartsWith("Total: ", logic.timeText.text);
		Tap(KeyCode.T);
		Assert.Equal("", logic.timeText.text);
		Engine.Run(0.5f);
		logic.EndPlay();
		Assert.True(float.Parse(logic.timeText.text.Substring(7).TrimEnd('s'), System.Globalization.CultureInfo.InvariantCulture) > Time.realtimeSinceStartup);
		Tap(KeyCode.R);
		Assert.Equal("1", hero.deathCountText.text);
	}

	// Rules of the moves above: releasing a key stops only the direction it set; the opposite key
	// turns a slide only while it is faster than half the run speed; a landing with a key held
	// accelerates at once.
	[Fact]
	public void DirectionReleaseSlideTurnAndLandingRules() {
		Play();
		Input.Press(KeyCode.D);
		Engine.Run(1f);
		Input.Press(KeyCode.A);
		Engine.Run(1f);
		Input.Release(KeyCode.D);
		Assert.Equal(new[] { "run" }, States(0.3f));
		Input.Release(KeyCode.A);
		Engine.Run(0.05f);
		Assert.Equal("slide", hero.GetState().ToString());
		Input.Press(KeyCode.D);
		Assert.Equal(new[] { "slideTurn", "accRun", "run" }, States(1f));
		Input.Release(KeyCode.D);
		Until(() => hero.Vel.x < 300, 0.5f);
		Input.Press(KeyCode.A);
		Assert.Equal(new[] { "slide", "run" }, States(0.5f));
		Tap(KeyCode.J);
		Assert.Equal(new[] { "jump", "passiveAir", "accRun", "run" }, States(1.5f));
		Input.Release(KeyCode.A);
	}

	// While the hero is being reset his keys are dropped and hazards ignored: a second R, a key
	// pressed then, and the Gear he flies back through change nothing.
	[Fact]
	public void KeysAndHazardsAreIgnoredWhileTheHeroIsBeingReset() {
		Play(() => Solid("Gear", 300, 50, 50, 100).isTrigger = true);
		Input.Press(KeyCode.D);
		Until(() => hero.transform.position.x > 100, 1f);
		Tap(KeyCode.J);
		Until(() => hero.GetState().Equals(ActionState.run), 2f);
		Input.Release(KeyCode.D);
		Assert.True(hero.transform.position.x > 400);
		Tap(KeyCode.R);
		Tap(KeyCode.R);
		Input.Press(KeyCode.D);
		Engine.Run(2.5f);
		Assert.Equal("1", hero.deathCountText.text);
		Assert.Equal("stand", hero.GetState().ToString());
		Assert.InRange(hero.transform.position.magnitude, 0, 0.1f);
	}
}
