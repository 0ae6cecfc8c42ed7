using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest {
	/// <summary>
	/// A key-down needs a frame of its own, so the press is held for one step before release. The
	/// engine then runs for `wait` seconds so fades and tweens can finish before the next assert.
	/// </summary>
	internal static void Tap(KeyCode key, float wait = 0.4f) {
		Input.Press(key);
		Engine.Step();
		Input.Release(key);
		Engine.Run(wait);
	}

	// The host's scene as scene 0, played from the title through the wake-up.
	static void Play() {
		SceneManager.Register(0, GameScene.Build);
		SceneManager.Open(0);
		Engine.Run(12);
		Tap(KeyCode.J, 22);
		for (int i = 0; i < 3; i++) Tap(KeyCode.J, 3);
		Engine.Run(2);
		Assert.True(GameScene.logic.IsStartPlay);
	}

	/// <summary>
	/// The highlighted item is drawn at scale 1.2 and the others at 0.8, so the x scale shows which
	/// item is selected.
	/// </summary>
	static float Scale(Text t) { return t.transform.localScale.x; }

	[Fact]
	public void PauseMenuMovesSwitchesLanguageResumesDismissesAndQuits() {
		Play();
		PauseMenu menu = GameScene.pauseMenu;
		Tap(KeyCode.Escape);
		Assert.Same(menu, MenuMgr.Instance.currMenu);
		Assert.Equal(1f, menu.group.alpha);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Resume", menu.returnToGameText.text);
		Assert.Equal(1.2f, Scale(menu.returnToGameText), 3);

		// Items run Language, Resume, Return to title, Quit from top to bottom. The menu opened on
		// Resume, so W moves up to Language.
		Tap(KeyCode.W);
		Assert.True(SoundMgr.Instance.IsSfxPlaying("UIMove"));
		Assert.Equal(1.2f, Scale(menu.languageText), 3);
		Assert.Equal(0.8f, Scale(menu.returnToGameText), 3);
		// D on Language loads the next culture, zh-CHS here, and the resume label is relocalised
		// at once. A steps back to English.
		Tap(KeyCode.D);
		Assert.Equal("返回游戏", menu.returnToGameText.text);
		Assert.Equal("zh-CHS", SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		Tap(KeyCode.A);
		Assert.Equal("Language: English", menu.languageText.text);

		// W wraps from the first item to the last, S back round to the first.
		Tap(KeyCode.W);
		Assert.Equal(1.2f, Scale(menu.quitGameText), 3);
		// From Quit, S wraps to Language and a second S reaches Resume.
		Tap(KeyCode.S);
		Tap(KeyCode.S);
		// Resuming hides the menu, clears the current menu and restores the time scale to 1.
		Tap(KeyCode.J);
		Assert.False(menu.gameObject.activeSelf);
		Assert.Null(MenuMgr.Instance.currMenu);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(GameScene.logic.IsPause());

		Tap(KeyCode.Escape);
		Assert.True(menu.gameObject.activeSelf);
		// A second Escape while the menu is open dismisses it as Resume does.
		Tap(KeyCode.Escape);
		Assert.False(menu.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);

		Tap(KeyCode.Escape);
		// Two steps down from Resume reach Quit, which only sets the engine's quit flag checked
		// below.
		Tap(KeyCode.S);
		Tap(KeyCode.S);
		Tap(KeyCode.J);
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void PauseMenuReturnToTitleReloadsTheScene() {
		Play();
		GameLogicMgr before = GameScene.logic;
		Tap(KeyCode.Escape);
		// One step down from Resume is Return to title.
		Tap(KeyCode.S);
		Tap(KeyCode.J, 1);
		// Unity's overloaded == treats a destroyed component as null. Assert.Null would see the
		// live C# reference instead.
		Assert.True(before == null);
		Assert.Equal("LevelTitle", GameScene.logic.currGameSection.sectionName);
		Assert.False(GameScene.logic.IsStartPlay);
		// The time scale is back to 1 although the reload was started from the paused menu.
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0f, GameScene.title.logo.color.a);
		Engine.Run(12);
		Assert.Equal(1f, GameScene.title.logo.color.a);
		Assert.True(SoundMgr.Instance.GetAudioSource("title").isPlaying);
	}
}

public class OtherMenuTests : GameTest {
	/// <summary>
	/// Builds a bare menu with inactive, transparent content and tips at alpha 0, and a 0.5 s show,
	/// so a 0.6 s wait sees it fully in or out. The controller comes back through out, so a caller
	/// can pass a launcher's field directly.
	/// </summary>
	static T Menu<T>(string name, out MenuController controller) where T : ImageBaseMenu {
		T menu = GameScene.Add<T>(name);
		controller = menu.gameObject.AddComponent<MenuController>();
		menu.content = GameScene.Add<Image>("content", menu.transform);
		menu.content.color = new Color(1, 1, 1, 0);
		menu.content.gameObject.SetActive(false);
		menu.showDuration = 0.5f;
		menu.keyTipsGroups = new[] { GameScene.Add<CanvasGroup>("tips", menu.transform) };
		menu.keyTipsGroups[0].alpha = 0;
		return menu;
	}

	/// <summary>
	/// A box trigger at (x, 0) whose ColliderTrigger forwards to a handler. The fresh event is
	/// returned so a launcher can listen to it.
	/// </summary>
	static UnityEngine.Events.UnityEvent Trigger(float x) {
		GameObject go = GameScene.Go("trigger", null, x, 0);
		go.AddComponent<BoxCollider2D>().isTrigger = true;
		ColliderTriggerEventHandler handler = go.AddComponent<ColliderTriggerEventHandler>();
		go.AddComponent<ColliderTrigger>().handler = handler;
		return handler.evt = new UnityEngine.Events.UnityEvent();
	}

	[Fact]
	public void LaunchersOpenOneMenuAtATimeAndTheOptionKeyTogglesTheDescription() {
		ImageBaseMenu plain = null;
		ImageDescriptionBaseMenu desc = null;
		GameObject hero = null;
		BaseMenuLauncher second = null;
		Engine.Load(() => {
			GameScene.Add<GameLogicMgr>("GameLogicMgr").debug = true;
			// The option key is one that InputMgr passes on while a menu other than the pause menu is open.
			GameScene.Add<InputMgr>("InputMgr").optionButton = KeyCode.W;
			// The hero starts at -1000, clear of the triggers at 0 and 500, so nothing opens
			// during the load.
			hero = GameScene.Go("hero", null, -1000, 0);
			hero.tag = "Player";
			hero.AddComponent<BoxCollider2D>();
			hero.AddComponent<Rigidbody2D>();

			MenuLauncher first = GameScene.Add<MenuLauncher>("launcher1");
			plain = Menu<ImageBaseMenu>("plain", out first.controller);
			first.dialog = plain;
			first.dissmissKeys = new[] { KeyCode.J };
			second = GameScene.Add<BaseMenuLauncher>("launcher2");
			desc = Menu<ImageDescriptionBaseMenu>("desc", out second.controller);
			second.BaseMenu = desc;
			second.dissmissKeys = new[] { KeyCode.J };
			desc.baseBackground = GameScene.Add<Image>("back", desc.transform);
			desc.descriptionBackground = GameScene.Add<Image>("descBack", desc.transform);
			desc.description = GameScene.Label("description", desc.transform, "About");
			desc.description.gameObject.SetActive(false);
			Trigger(0).AddListener(first.Launch);
			Trigger(500).AddListener(second.Launch);
		});
		// Teleports the hero and runs 0.6 s, past the 0.5 s show duration.
		void MoveTo(float x) { hero.transform.position = new Vector3(x, 0, 0); Engine.Run(0.6f); }

		MoveTo(0);
		Assert.Same(plain, MenuMgr.Instance.currMenu);
		Assert.Equal(1f, plain.content.color.a, 3);
		Assert.Equal(1f, plain.keyTipsGroups[0].alpha, 3);
		// While the first menu is open the second trigger is ignored.
		MoveTo(500);
		Assert.Same(plain, MenuMgr.Instance.currMenu);
		Assert.False(desc.content.gameObject.activeSelf);
		MenuTests.Tap(KeyCode.J, 0.6f);
		Assert.Equal(0f, plain.content.color.a, 3);
		Assert.False(plain.content.gameObject.activeSelf);
		Assert.Equal(0, MenuMgr.Instance.menuCount);

		// The hero was already inside the second trigger, so he leaves and comes back to fire its
		// enter again.
		MoveTo(-1000);
		MoveTo(500);
		Assert.Same(desc, MenuMgr.Instance.currMenu);
		Engine.Run(0.5f);
		Assert.Equal(0.3f, desc.baseBackground.color.a, 3);
		// W is the option key set above. Each press toggles the description: text at alpha 1 over
		// a 0.7 background.
		MenuTests.Tap(KeyCode.W, 1.1f);
		Assert.True(desc.description.enabled);
		Assert.Equal(1f, desc.description.color.a, 3);
		Assert.Equal(0.7f, desc.descriptionBackground.color.a, 3);
		MenuTests.Tap(KeyCode.W, 1.1f);
		Assert.False(desc.description.enabled);
		MenuTests.Tap(KeyCode.J, 1.1f);
		Assert.False(desc.content.gameObject.activeSelf);
		Assert.Null(MenuMgr.Instance.currMenu);

		// A dismiss whose callback opens the next menu: that menu is the current one.
		MoveTo(0);
		MenuMgr.Instance.DissmissMenu(plain, second.Launch);
		Engine.Run(0.6f);
		Assert.Same(desc, MenuMgr.Instance.currMenu);
		// A menu opened by the callback through the same controller still takes its keys.
		MenuMgr.Instance.DissmissMenu(desc, () => MenuMgr.Instance.ShowMenu(second.controller, plain, new[] { KeyCode.J }, false));
		Engine.Run(1.1f);
		Assert.True(plain.content.gameObject.activeSelf);
		MenuTests.Tap(KeyCode.J, 1.1f);
		Assert.False(plain.content.gameObject.activeSelf);
	}
}

public class SoundTests : GameTest {
	[Fact]
	public void MusicEffectsMixerAndWindFollowTheTitleAPlatformAndAGust() {
		LinePathMove platform = null;
		Engine.Load(() => {
			GameScene.Build();
			// A one-second clip: 44100 samples at 44100 Hz, two channels, not streamed.
			GameScene.sound.sfxs = GameScene.sound.sfxs.Append(new AudioSet { name = "platform", clip = AudioClip.Create("platform", 44100, 2, 44100, false) }).ToArray();
			platform = GameScene.Add<LinePathMove>("platform");
			platform.point1Trans = GameScene.Go("p1", platform.transform).transform;
			platform.point2Trans = GameScene.Go("p2", null, 200, 0).transform;
			// From p1 at the platform's own position to p2 at x 200, at 100 a second: x is 100
			// after 1 s and the end is reached after 2 s.
			platform.speed = 100;
			platform.volume = 0.6f;
			platform.triggerSfxName = "platform";
			GlobalWindGenerator wind = GameScene.Add<GlobalWindGenerator>("wind");
			wind.power = 10;
			wind.windAccel = 10;
			wind.wavePerSecond = 60;
			wind.waveSpeed = 1;
			wind.enviromentWindMaxVolume = 1;
		});
		SoundMgr sound = GameScene.sound;
		AudioMixerMgr mixer = GameScene.mixer;
		AudioSource title = sound.GetAudioSource("title"), effect = sound.GetAudioSource("platform");
		Assert.Same(mixer.guitarGroup, title.outputAudioMixerGroup);
		Assert.Same(mixer.bgmGroup, sound.GetAudioSource("forest").outputAudioMixerGroup);
		Assert.Same(mixer.sfxGroup, effect.outputAudioMixerGroup);
		Assert.Same(mixer.windGroup, sound.GetAudioSource("EnvironmentWind").outputAudioMixerGroup);

		// The platform's loop plays while it moves at the frame time and stops at its end.
		Engine.Run(1);
		Assert.Equal(100f, platform.transform.position.x, 0);
		Assert.True(effect.isPlaying && effect.loop);
		Assert.Equal(0.6f, effect.volume, 3);
		// The title music already counts as the current BGM while its source is silent. The source
		// starts later.
		Assert.True(sound.GetBgmIsPlaying("title") && !title.isPlaying);
		float pitch, windVolume = sound.GetAudioSource("EnvironmentWind").volume;
		mixer.mixer.GetFloat("WindPitch", out pitch);
		Assert.True(windVolume > 0);
		// An ambience volume of 0.5 gives a pitch of 1.1, and a volume of 1 gives 1.2.
		Assert.Equal(1f + 0.2f * windVolume, pitch, 3);
		Engine.Run(2);
		Assert.False(effect.isPlaying);

		Engine.Run(9);
		Assert.True(title.isPlaying);
		Assert.Equal(0.5f, title.volume, 3);
		// Starting play switches the mixer to the dream snapshot. The title music fades and stops
		// by 8.5 s, when the normal snapshot is back.
		MenuTests.Tap(KeyCode.J, 0.1f);
		Assert.Same(mixer.dream, mixer.mixer.currentSnapshot);
		Engine.Run(6);
		Assert.False(sound.GetBgmIsPlaying("title"));
		Assert.InRange(title.volume, 0.05f, 0.45f);
		Engine.Run(2.5f);
		Assert.False(title.isPlaying);
		Assert.Same(mixer.normal, mixer.mixer.currentSnapshot);

		// The first section's music fades in over its 2 s once the section is pushed.
		Engine.Run(2.2f);
		AudioSource forest = sound.GetAudioSource("forest");
		Assert.True(forest.isPlaying);
		Assert.InRange(forest.volume, 0.2f, 0.95f);
		Engine.Run(1.5f);
		Assert.Equal(1f, forest.volume, 3);

		// A loop played again while its stop's fade-out runs plays on at its volume.
		AudioSource rain = sound.GetAudioSource("rainDrop");
		sound.PlaySfx("rainDrop", 0.8f, true);
		sound.StopSfx("rainDrop", 2);
		Engine.Run(1);
		sound.PlaySfx("rainDrop", 0.8f, true);
		// Checked 0.5 s past where the 2 s fade begun at the stop would have ended.
		Engine.Run(1.5f);
		Assert.True(rain.isPlaying);
		Assert.Equal(0.8f, rain.volume, 3);
	}
}
