using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// The host's scene (GameScene.Build) driven by frames and keys, from the title on.
public class FlowTests : GameTest {
	class Entered : GameSection {
		public GameSection from;
		public override void OnSectionEnter(GameSection section) { from = section; base.OnSectionEnter(section); }
	}

	[Fact]
	public void IntegratorMovesWithTheFrameTime() {
		Integrator integrator = null;
		Engine.Load(() => integrator = new GameObject("leaf").AddComponent<Integrator>());
		integrator.accel = new Vector2(0f, -60f);
		Vector2 pos = Vector2.zero;
		for (int i = 0; i < 60; i++) {
			Engine.Step();
			pos = integrator.Integrate(pos);
		}
		// Semi-implicit Euler over 60 steps of 1/60 s: v = -60, y = -60 * (1 + ... + 60) / 3600.
		Assert.Equal(-60f, integrator.vel.y, 3);
		Assert.Equal(-30.5f, pos.y, 3);
	}

	[Fact]
	public void IntegratorMovesByTheFixedStepInFixMode() {
		Integrator integrator = null;
		Engine.Load(() => {
			TimeMgr time = new GameObject("time").AddComponent<TimeMgr>();
			time.mode = TimeMgr.TimeCountMode.Fix;
			time.fixDeltaTime = 0.01f;
			integrator = new GameObject("leaf").AddComponent<Integrator>();
		});
		integrator.accel = new Vector2(0f, -60f);
		Engine.Step();
		Vector2 pos = integrator.Integrate(Vector2.zero);
		Assert.Equal(-0.6f, integrator.vel.y, 4);
		Assert.Equal(-0.006f, pos.y, 5);
	}

	// A key once the logo is in, then the three wake-up presses, each once the previous step is done.
	internal static void ToPlay() {
		Until(() => GameScene.title.logo.color.a >= 1, 12);
		// The eased alpha reads 1 a frame before the fade, and the wait for a key, ends.
		Engine.Run(0.1f);
		Tap(KeyCode.J);
		Until(() => GameScene.logic.currGameSection == GameScene.firstSection && GameScene.sleeper.IsShowed, 13);
		Tap(KeyCode.J);
		Engine.Run(0.5f);
		Until(() => GameScene.sleeper.IsShowed, 3);
		Tap(KeyCode.J);
		Until(() => GameScene.cam.overlayText.gameObject.activeSelf && GameScene.cam.overlayText.color.a >= 1, 3);
		Tap(KeyCode.J);
		Until(() => GameScene.logic.IsStartPlay, 4);
	}

	// A trigger area in the first block whose event (as a scene wires it) runs action.
	static void Area(Transform parent, float x, UnityAction action) {
		// At the feet, where only the hero's body box (not his round collider) enters it: once.
		GameObject area = Trigger(GameScene.Go("area", parent, x, 0), 100, 20);
		ColliderTriggerEventHandler handler = area.AddComponent<ColliderTriggerEventHandler>();
		handler.evt = new UnityEvent();
		handler.evt.AddListener(action);
		area.AddComponent<ColliderTrigger>().handler = handler;
	}

	static GameObject Trigger(GameObject go, float width, float height) {
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.isTrigger = true;
		box.size = new Vector2(width, height);
		box.offset = new Vector2(0, height / 2);
		return go;
	}

	static LevelBlock Block(GameSection section, int index, float x) {
		LevelBlock block = GameScene.Add<LevelBlock>("block" + index, section.resourceNode.transform, x, 0);
		block.index = index;
		block.resources = new List<GameObject>();
		Trigger(GameScene.Add<LevelCheckPoint>("checkPoint", block.transform).gameObject, 100, 200);
		return block;
	}

	static void Ground(Transform parent) {
		BoxCollider2D floor = GameScene.Add<BoxCollider2D>("ground", parent, 2000, -50);
		floor.tag = "Land";
		floor.size = GameScene.floor.size;
	}

	static bool Stands() {
		return GameScene.hero.GetState().Equals(ActionState.stand);
	}

	static void Hold(KeyCode key, Func<bool> until, float max) {
		Input.Press(key);
		Until(until, max);
		Input.Release(key);
	}

	[Fact]
	public void TitleFadesInTheLogoThenThePromptAfterTheMusicDelay() {
		Engine.Load(GameScene.Build);
		Engine.Step();
		Assert.Same(GameScene.title, GameScene.logic.currGameSection);
		AudioSource music = SoundMgr.Instance.GetAudioSource("title");
		Until(() => music.isPlaying, 7.1f);
		Assert.InRange(Time.time, 3f, 7.05f);
		Assert.InRange(GameScene.title.logo.color.a, 0f, 0.02f);
		Engine.Run(4.05f);
		Assert.Equal(1f, GameScene.title.logo.color.a);
		Assert.Equal(0f, GameScene.title.pressAnyKey.color.a);
		Engine.Run(5f);
		Assert.InRange(GameScene.title.pressAnyKey.color.a, 0.01f, 0.1f);
		Engine.Run(4f);
		Assert.Equal(1f, GameScene.title.pressAnyKey.color.a);
	}

	[Fact]
	public void AKeyAfterTheLogoEntersTheFirstSectionAtItsLowestCheckpoint() {
		Engine.Load(() => {
			GameScene.Build();
			GameScene.checkPoint.index = 1;
			GameScene.Add<LevelCheckPoint>("lowest", GameScene.block.transform, 400, 0);
		});
		Until(() => GameScene.title.logo.color.a > 0, 7.1f);
		Tap(KeyCode.J);
		Engine.Run(4.1f);
		Assert.False(GameScene.cam.mask.enabled);
		Tap(KeyCode.J);
		Assert.True(GameScene.cam.mask.enabled);
		Until(() => GameScene.logic.currGameSection == GameScene.firstSection, 10.1f);
		Assert.True(GameScene.firstSection.resourceNode.activeSelf);
		Assert.True(GameScene.block.IsEntered());
		Assert.Equal(new Vector3(400, 0, 0), GameScene.hero.transform.position);
		Assert.True(SoundMgr.Instance.GetAudioSource("forest").isPlaying);
		Assert.True(SoundMgr.Instance.GetAudioSource("EnvironmentWind").isPlaying);
		Engine.Run(1f);
		// Looking at the sleeper, held inside the borders: 540 above the down border at -300.
		Assert.Equal(150f, GameScene.cam.transform.position.x, 0);
		Assert.Equal(240f, GameScene.cam.transform.position.y, 1);
	}

	// The host's scene from its start: a key once the logo is in, then on into the first section.
	static void PastTheTitle() {
		Engine.Load(GameScene.Build);
		Until(() => GameScene.title.logo.color.a >= 1, 12);
		Engine.Run(0.1f);
		Tap(KeyCode.J);
		Until(() => GameScene.logic.currGameSection == GameScene.firstSection, 10.1f);
	}

	[Fact]
	public void ThreePressesWakeTheHeroAndGiveBackTheInput() {
		PastTheTitle();
		// The title's white mask fades out over 10 s and is hidden: the sleeper is seen.
		Until(() => !GameScene.cam.mask.enabled, 10.1f);
		Assert.True(GameScene.sleeper.IsShowed);
		Assert.False(GameScene.hero.gameObject.activeSelf);
		Tap(KeyCode.J);
		Engine.Run(0.5f);
		Assert.True(GameScene.sleeper.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("HalfAwake"));
		Until(() => GameScene.sleeper.IsShowed, 3);
		Tap(KeyCode.J);
		Until(() => GameScene.cam.overlayText.gameObject.activeSelf && GameScene.cam.overlayText.color.a >= 1, 3);
		Assert.Equal(1f, GameScene.cam.mask.color.a);
		Tap(KeyCode.J);
		Assert.True(GameScene.hero.gameObject.activeSelf);
		Until(() => GameScene.logic.IsStartPlay, 4);
		Assert.True(InputMgr.Instance.IsChannelOpen(GameScene.hero));
		Assert.False(GameScene.cam.mask.enabled);
		Hold(KeyCode.D, () => GameScene.hero.transform.position.x > 300, 2);
		Engine.Run(1f);
		Assert.Equal(GameScene.hero.transform.position.x, GameScene.cam.transform.position.x, 0);
	}

	[Fact]
	public void PromptWakeUpPressesGoBlackUnderTheTextWhileTheTitlesFadeRuns() {
		PastTheTitle();
		Until(() => GameScene.sleeper.IsShowed, 3);
		Tap(KeyCode.J);
		// The next tip comes 2 s later.
		Engine.Run(2.3f);
		Tap(KeyCode.J);
		Until(() => GameScene.cam.overlayText.gameObject.activeSelf && GameScene.cam.overlayText.color.a >= 1, 3);
		// The title's fade-out ended at the press: its hiding and its black went before the fade-in.
		Assert.True(GameScene.cam.mask.enabled);
		Assert.Equal(Color.black, GameScene.cam.mask.color);
	}

	[Fact]
	public void PushSectionSwapsUnderTheMaskAndAnEndSectionEndsTheGame() {
		Entered next = null;
		GameSection end = null;
		Engine.Load(() => {
			GameScene.Build();
			next = GameScene.Add<Entered>("NextSection", GameScene.logic.transform);
			GameScene.Section(next, 10000, 240, 9000, 14000, -300, 1500);
			LevelBlock block = Block(next, 0, 10000);
			Ground(block.transform);
			Area(block.transform, 300, () => GameScene.logic.PushSection("EndSection"));
			end = GameScene.Add<GameSection>("EndSection", GameScene.logic.transform);
			end.isEnd = true;
			GameScene.Section(end, 0, 0, 0, 0, 0, 0);
			Area(GameScene.block.transform, 300, () => GameScene.logic.PushSection("NextSection"));
		});
		ToPlay();
		SpriteRenderer mask = GameScene.cam.overlayMask;
		// Let go before the area: once the mask starts, a key-up would not reach the hero.
		Hold(KeyCode.D, () => GameScene.hero.transform.position.x > 170, 1);
		Until(() => mask.enabled, 1);
		float start = Time.time;
		Engine.Run(2.95f);
		Assert.Equal(1f, mask.color.a, 2);
		Assert.Same(GameScene.firstSection, GameScene.logic.currGameSection);
		Engine.Run(0.1f);
		Assert.Same(next, GameScene.logic.currGameSection);
		Assert.Same(GameScene.firstSection, next.from);
		Assert.False(GameScene.firstSection.resourceNode.activeSelf);
		Assert.Equal(10000f, GameScene.hero.transform.position.x);
		// A key held down before the input comes back at 5 s is not seen; one pressed after is.
		Input.Press(KeyCode.D);
		Until(() => mask.color.a == 0, 2);
		Assert.InRange(Time.time - start, 4.95f, 5.05f);
		Assert.Equal(10000f, GameScene.hero.transform.position.x);
		Input.Release(KeyCode.D);
		Engine.Step();
		Hold(KeyCode.D, () => GameScene.logic.IsGameEnd, 2);
		Assert.False(next.resourceNode.activeSelf);
		Assert.False(end.resourceNode.activeSelf);
	}

	[Fact]
	public void BlocksSlideWithTheHeroAndCheckpointsSetWhereResetBringsHimBack() {
		LevelBlock b1 = null, b2 = null, b3 = null;
		Engine.Load(() => {
			GameScene.Build();
			b1 = Block(GameScene.firstSection, 1, 800);
			b2 = Block(GameScene.firstSection, 2, 1600);
			b3 = Block(GameScene.firstSection, 3, 2400);
			// Outside the blocks: it stays when the first block (with the host's floor) is switched off.
			Ground(GameScene.firstSection.resourceNode.transform);
			Trigger(GameScene.Add<CheckPoint>("plain", b2.transform, 400, 0).gameObject, 100, 200);
		});
		ToPlay();
		Assert.True(b1.IsActive() && b2.IsActive());
		Assert.False(b3.IsActive());
		Hold(KeyCode.D, () => b1.IsEntered(), 2);
		Assert.False(GameScene.block.IsEntered());
		Assert.True(b3.IsActive());
		Until(Stands, 2);
		// R resets the section: the block's items, the hero among them, back at the last checkpoint.
		Tap(KeyCode.R);
		Until(() => (GameScene.hero.transform.position - new Vector3(800, 0, 0)).magnitude < 1 && Stands(), 4);
		Hold(KeyCode.D, () => GameScene.hero.transform.position.x > 2100, 3);
		Assert.True(b2.IsEntered());
		Assert.False(GameScene.block.IsActive() || GameScene.block.gameObject.activeSelf);
		Until(Stands, 2);
		Tap(KeyCode.R);
		Until(() => (GameScene.hero.transform.position - new Vector3(2000, 0, 0)).magnitude < 1 && Stands(), 4);
	}

	[Fact]
	public void TutorialPausesOnUnscaledTimeAndAPickupPausesThenResumes() {
		SpriteRenderer gem = null;
		Engine.Load(() => {
			GameScene.Build();
			// A tip whose action (J there) shows the tutorial.
			ControlTips tip = Trigger(GameScene.Go("tip", GameScene.block.transform, 300, 0), 100, 300).AddComponent<ControlTips>();
			tip.tag = "ControlTips";
			tip.tipsContent = GameScene.Box("content", tip.transform, 40, 40, Color.white, 0, 250);
			EventContrlTipsHandler handler = tip.gameObject.AddComponent<EventContrlTipsHandler>();
			handler.canDoTipsAction = true;
			handler.actionEvent = new UnityEvent();
			handler.actionEvent.AddListener(() => GameScene.logic.ShowTutorial(2));
			tip.handler = handler;
			gem = GameScene.Box("gem", GameScene.block.transform, 40, 40, Color.white, 800, 100);
			Trigger(gem.gameObject, 40, 40).AddComponent<CollectableItem>();
		});
		ToPlay();
		Hold(KeyCode.D, () => GameScene.hero.transform.position.x > 300, 1);
		Until(Stands, 2);
		Tap(KeyCode.J);
		Assert.True(GameScene.logic.IsPause());
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(2, GameScene.logic.currTutorialIndex);
		Vector3 at = GameScene.hero.transform.position;
		Engine.Run(0.25f);
		Assert.Equal(0.65f, GameScene.cam.overlayMask.color.a, 3);
		Assert.Equal(at, GameScene.hero.transform.position);
		// The pause reaches the block's items: the hero's animator stops.
		Assert.False(GameScene.hero.GetComponent<Animator>().enabled);
		// Closing the tutorial is the scene's UI; time comes back once the overlay has faded out.
		GameScene.logic.Pause(false, true, true);
		Engine.Run(0.1f);
		Assert.Equal(0f, Time.timeScale);
		Engine.Run(0.15f);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(GameScene.cam.overlayMask.enabled);
		Hold(KeyCode.D, () => GameScene.logic.IsPause(), 2);
		Assert.Same(Camera.main.transform, gem.transform.parent);
		Engine.Run(0.5f);
		Assert.Equal(0.5f, GameScene.cam.mask.color.a, 3);
		Assert.Equal(1f, gem.color.a);
		Until(() => !GameScene.logic.IsPause(), 1.1f);
		Engine.Run(0.15f);
		Assert.False(GameScene.cam.mask.enabled);
		Assert.False(gem.gameObject.activeSelf);
	}

	[Fact]
	public void RunTimerShowsTheTotalAtTheEndUntilTClearsIt() {
		Engine.Load(() => {
			GameScene.Build();
			Area(GameScene.block.transform, 300, () => GameScene.logic.EndPlay());
		});
		ToPlay();
		float start = Time.realtimeSinceStartup;
		TextMesh text = GameScene.logic.timeText;
		Hold(KeyCode.D, () => text.text != "", 2);
		Assert.Equal("Total: " + (Time.realtimeSinceStartup - start).ToString("F2") + "s", text.text);
		Tap(KeyCode.T);
		Assert.Equal("", text.text);
	}
}
