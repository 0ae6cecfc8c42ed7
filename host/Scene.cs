// The host's scene, built in code as the Unity scene would be: the game's own components wired
// together, with placeholder art (blank sprites, silent clips, placeholder animator controllers).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Build sets every field below except analytics. On a rebuild, mixer may be the instance kept from
/// an earlier build.
/// </summary>
public static class GameScene {
	/// <summary>
	/// The title section names its successor by this. The first section's GameObject gets the same
	/// name, so the two always match.
	/// </summary>
	public const string FirstSectionName = "LevelDesignSection";
	// Set before Build: TestAnalyticsMgr records only when asked.
	public static bool analytics;

	public static GameLogicMgr logic;
	public static TitleSection title;
	public static DemoFirstSection firstSection;
	public static LevelBlock block;
	public static BoxCollider2D floor;
	public static LevelCheckPoint checkPoint;
	public static SleepingControlTips sleeper;
	public static PlayerControllerDemo hero;
	public static HeroDeath ghost;
	public static CameraControllerNew cam;
	public static MultiScrollerMgr scroller;
	public static InputMgr input;
	public static PauseMenuController pauseController;
	public static PauseMenu pauseMenu;
	public static SoundMgr sound;
	public static AudioMixerMgr mixer;
	public static TestAnalyticsMgr analyticsMgr;
	public static Talkr talkr;
	public static MessageStreamMgr messages;
	// Inactive root holding prefab templates: what is instantiated from them is active.
	public static Transform prefabs;

	/// <summary>
	/// Order matters: BuildCamera sets logic.timeText, so it follows BuildLogic. BuildHero puts the
	/// death counter under the camera, so it follows BuildCamera. The two controller links need
	/// both objects.
	/// </summary>
	public static void Build() {
		// Deactivated before BuildLogic puts the checkpoint's explosion template beneath it.
		prefabs = Go("Prefabs").transform;
		prefabs.gameObject.SetActive(false);
		BuildLogic();
		BuildCamera();
		BuildHero();
		logic.playerControllerGo = hero.gameObject;
		logic.cameraControllerGo = cam.gameObject;
		BuildInput();
		BuildSound();
		analyticsMgr = Add<TestAnalyticsMgr>("TestAnalyticsMgr");
		// The flag is copied, so setting analytics after Build does not change this manager.
		analyticsMgr.enable = analytics;
		analyticsMgr.version = "host";
		analyticsMgr.trackingInterval = 0.5f;
		BuildTalk();
	}

	static void BuildLogic() {
		logic = Add<GameLogicMgr>("GameLogicMgr");
		logic.languageCode = "en";
		logic.gameObject.AddComponent<ControlTipsMgr>();
		logic.gameObject.AddComponent<PlayerDataMgr>();

		title = Add<TitleSection>("LevelTitle", logic.transform);
		title.isFirst = true;
		title.firstSectionName = FirstSectionName;
		// The borders frame one 1920×1080 view round (0, 5000): x -960..960, y 4460..5540,
		// matching the camera's orthographic size of 540.
		Transform res = Section(title, 0, 5000, -960, 960, 4460, 5540);
		title.logo = Box("logo", res, 800, 300, Color.white, 0, 5100);
		title.pressAnyKey = Label("pressAnyKey", res, "Press any key");

		firstSection = Add<DemoFirstSection>(FirstSectionName, logic.transform);
		firstSection.bgmName = "forest";
		firstSection.bgmFadeinTime = 2f;
		res = Section(firstSection, 0, 240, -1000, 5000, -300, 1500);
		block = Add<LevelBlock>("block0", res);
		block.resources = new List<GameObject>();
		// Centred at x 2000 and 6000 wide, the floor spans x -1000..5000, the section's left and
		// right borders. Centred at y -50 and 100 high, its top is y 0.
		floor = Add<BoxCollider2D>("floor", block.transform, 2000, -50);
		// Must match the tag that the hero's land checker receives.
		floor.tag = "Land";
		floor.size = new Vector2(6000, 100);
		// The end of the play-test: near the floor's right end.
		BoxCollider2D end = Add<GameEnd>("GameEnd", block.transform, 4800, 0).gameObject.AddComponent<BoxCollider2D>();
		// With offset 200 and height 400, the trigger spans y 0..400 above the floor's top.
		end.isTrigger = true;
		end.size = new Vector2(100, 400);
		end.offset = new Vector2(0, 200);

		checkPoint = Add<LevelCheckPoint>("checkPoint0", block.transform);
		BoxCollider2D area = checkPoint.gameObject.AddComponent<BoxCollider2D>();
		// A 100×200 trigger standing on the floor: x -50..50, y 0..200 round the checkpoint.
		area.isTrigger = true;
		area.size = new Vector2(100, 200);
		area.offset = new Vector2(0, 100);
		checkPoint.candlePs = Add<ParticleSystem>("candle", checkPoint.transform, 0, 120);
		checkPoint.candleBackgroundSprite = Box("candleBackground", checkPoint.transform, 60, 60, new Color(0.5f, 0.5f, 0.5f), 0, 120);
		checkPoint.explosionTargetTrans = Go("explosionTarget", checkPoint.transform, 0, 120).transform;
		checkPoint.explosionPsPrefab = Add<ParticleSystem>("CheckPointExplosion", prefabs).gameObject;

		sleeper = Add<SleepingControlTips>("sleeper", block.transform, 150, 0);
		// Sleep is the default state. Each wakeup trigger moves one step, so reaching Awake takes
		// two.
		sleeper.gameObject.AddComponent<Animator>().runtimeAnimatorController = Controller("Sleeper", "Sleep 1 loop|HalfAwake 1 loop|Awake 1 loop", "Sleep/wakeup>HalfAwake HalfAwake/wakeup>Awake", "");
		sleeper.selfTirgger = false;
		sleeper.tipsDelay = 2f;
		sleeper.overyLayTextID = "Tips.WakeUp";
		// Transparent and disabled at the start, 220 above the sleeper.
		sleeper.tipsContent = Box("tips", sleeper.transform, 120, 60, new Color(1, 1, 1, 0), 0, 220);
		sleeper.tipsContent.enabled = false;
		firstSection.firstBlock = block;
		firstSection.cameraTarget = sleeper.transform;
	}

	// A section's resource root, inactive until the section is entered: the four camera borders and
	// the scroller anchor.
	public static Transform Section(GameSection section, float anchorX, float anchorY, float left, float right, float down, float up) {
		GameObject node = Go("resources", section.transform);
		node.SetActive(false);
		section.resourceNode = node;
		// The up and down borders hold their limit in y, and the left and right in x. The other
		// coordinate is the anchor's.
		Go(GameSection.upBorderName, node.transform, anchorX, up);
		Go(GameSection.downBorderName, node.transform, anchorX, down);
		Go(GameSection.leftBorderName, node.transform, left, anchorY);
		Go(GameSection.rightBorderName, node.transform, right, anchorY);
		Add<ScrollerAnchor>("anchor", node.transform, anchorX, anchorY).groups = new List<ScrollGroup>();
		return node.transform;
	}

	static void BuildCamera() {
		GameObject go = Go("Main Camera");
		go.tag = "MainCamera";
		// At z -10 the camera is in front of everything Go places, which is always at z 0.
		go.transform.position = new Vector3(0, 0, -10);
		go.AddComponent<Camera>().orthographicSize = 540;
		cam = go.AddComponent<CameraControllerNew>();
		cam.offset = new Vector2(0, 200);
		go.AddComponent<BloomOptimized>().intensity = 0.5f;
		go.AddComponent<VignetteAndChromaticAberration>().enabled = false;
		// Box uses one pixel per unit, so 1920×1080 covers the whole view that orthographic size
		// 540 gives at 16:9.
		cam.mask = Box("mask", go.transform, 1920, 1080, Color.black, 0, 0);
		cam.overlayMask = Box("overlayMask", go.transform, 1920, 1080, new Color(0, 0, 0, 0), 0, 0);
		cam.overlayMask.enabled = false;
		cam.overlayText = Add<TextMesh>("overlayText", go.transform);
		cam.overlayText.gameObject.SetActive(false);
		// A child of the camera at (700, 480), near the view's top-right corner at (960, 540).
		logic.timeText = Add<TextMesh>("timeText", go.transform, 700, 480);
		scroller = Add<MultiScrollerMgr>("MultiScrollerMgr", go.transform);
		scroller.camTrans = go.transform;
		scroller.groups = new List<ScrollGroup>();
	}

	static void BuildHero() {
		GameObject go = Go("Hero");
		go.tag = "Player";
		go.AddComponent<Animator>().runtimeAnimatorController = HeroController();
		go.AddComponent<SkeletonAnimator>();
		BoxCollider2D body = go.AddComponent<BoxCollider2D>();
		// The body spans y 0..180 from the feet. The circle, radius 60 round the same centre,
		// spans y 30..150.
		body.size = new Vector2(60, 180);
		body.offset = new Vector2(0, 90);
		CircleCollider2D round = go.AddComponent<CircleCollider2D>();
		round.radius = 60;
		round.offset = new Vector2(0, 90);
		go.AddComponent<Rigidbody2D>();
		hero = go.AddComponent<PlayerControllerDemo>();
		hero.inputMethod = PlayerControllerDemo.InputMethod.newMethod;
		hero.maxRunSpeed = 600;
		hero.stand2RunAccel = new Vector2(1500, 0);
		hero.Run2StandAccel = new Vector2(-3000, 0);
		hero.maxWalkSpeed = 250;
		hero.stand2WalkAccel = new Vector2(1000, 0);
		hero.walk2StandAccel = new Vector2(-1000, 0);
		hero.gravity = new Vector2(0, -3500);
		hero.initJumpSpeed = new Vector2(0, 1400);
		hero.maxJumpTime = 0.3f;
		hero.maxYVel = 2000;
		hero.minYVel = -2000;
		hero.jumpDampingFactor = 0.5f;
		hero.attackFireDelay = 0.05f;
		hero.speedInWind = 600;
		// The land checker is a 60×10 box at the feet, as wide as the body. The wall checker spans
		// y 10..170 and is 5 units wider on each side than the body.
		Checker("land", go.transform, new Vector2(0, 0), new Vector2(60, 10), "Land");
		Checker("wall", go.transform, new Vector2(0, 90), new Vector2(70, 160), "Wall", "Lantern", "Attackable", "Gear", "launcherFire", "NPC", "ControlTips");
		// One controller serves both smoke animators, and each keeps its own state. Both smoke
		// clips return to the looping None state when they end.
		RuntimeAnimatorController smoke = Controller("Smoke", "None 1 loop|smoke 0.5|smoke1 0.5", "", "smoke>None smoke1>None");
		hero.smokeAnimator = Add<Animator>("smoke", go.transform);
		hero.smokeAnimator.runtimeAnimatorController = smoke;
		hero.smokeTargetTrans = Go("smokeTarget", go.transform).transform;
		hero.smokeTurnAnimator = Add<Animator>("smokeTurn", go.transform);
		hero.smokeTurnAnimator.runtimeAnimatorController = smoke;
		hero.smokeTurnTargetTrans = Go("smokeTurnTarget", go.transform, -40, 0).transform;
		hero.controlPointTrans = Go("controlPoint1", go.transform).transform;
		hero.controlPointTrans2 = Go("controlPoint2", go.transform).transform;
		hero.controlPointTrans3 = Go("controlPoint3", go.transform).transform;
		// At y 90, the centre of the body box and circle.
		hero.rotateRootTrans = Go("rotateRoot", go.transform, 0, 90).transform;
		hero.effectPool = Add<Xft.XffectCache>("effectPool", go.transform);
		GameObject trail = Go("AtkTrail", hero.effectPool.transform);
		trail.AddComponent<Xft.XffectComponent>();
		trail.AddComponent<XffectHelper>();
		trail.SetActive(false);
		// Under the camera, so it stays in view as the hero moves.
		hero.deathCountText = Label("deathCount", cam.transform, "0");
		hero.remainTimeTextMesh = Add<TextMesh>("remainTime", go.transform, 0, 250);

		// At the root rather than under the hero, so it does not follow the hero's transform.
		ghost = Add<HeroDeath>("HeroGhost", null, 0, 75);
		Animator death = ghost.gameObject.AddComponent<Animator>();
		death.runtimeAnimatorController = Controller("Ghost", "None 1 loop|death2GhostPure 1|death2Ghost 1 loop|ghost2Man 0.3 - - OnGhost2Man", "", "ghost2Man>None");
		hero.deathAnimator = death;
		// First throws unless some clip is named death2GhostPure. Clips take their state's name,
		// so this must match the state string above.
		hero.death2GhostClip = death.runtimeAnimatorController.animationClips.First(c => c.name == "death2GhostPure");
	}

	static void Checker(string name, Transform parent, Vector2 offset, Vector2 size, params string[] tags) {
		PlayerCollisionChecker c = Add<PlayerCollisionChecker>(name, parent);
		c.shape = PlayerCollisionChecker.Shape.box;
		c.offset = offset;
		c.size = size;
		c.receiveTags = tags;
	}

	// The hero's placeholder controller: the states, tags and clips that PlayerControllerDemo checks
	// and plays, its triggers, and the AnimeEnd_* events at the clip ends.
	public static RuntimeAnimatorController HeroController() {
		// No transition leads into accRun or preJump, so only Animator.Play enters them. atk1,
		// NoHit and AfterHit fall back to Fall when their clip ends.
		return Controller("Hero",
			"StandRun 1 loop - - HeroAnim_StandRun|Stand 1 loop|Walk 1 loop|accRun 0.5 - - AnimeEnd_accRun|Slide 0.4 loop - - HeroAnim_Slide" +
			"|SlideTurn 0.3 - - AnimeEnd_slideTurn|preJump 0.1 - - AnimeEnd_preJump|Jump 0.5 loop Fly - HeroAnim_Jump" +
			"|Fly2fall 0.3 - - AnimeEnd_roll HeroAnim_roll|Fall 0.5 loop - - HeroAnim_Fall|Land 0.2 - - AnimeEnd_land HeroAnim_Land" +
			"|InWind 0.5 loop InWind|atk1 0.4 - - AnimeEnd_atk HeroAnim_Attack|NoHit 0.2 - - AnimeEnd_noHit|AfterHit 0.5 - afterHit AnimeEnd_afterHit",
			"standRun>StandRun stand>Stand walk>Walk slide>Slide slideTurn>SlideTurn jump>Jump fall>Fall roll>Fly2fall land>Land inWind>InWind attack>atk1 noHit>NoHit afterHit>AfterHit",
			"accRun>StandRun SlideTurn>StandRun preJump>Jump Fly2fall>Fall Land>StandRun atk1>Fall NoHit>Fall AfterHit>Fall");
	}

	// states: "name length [loop|-] [tag|-] [endEvent|-] [behaviour]" joined by '|', the first one the
	// default; triggers: "[from/]trigger>to" (from any state without from); exits at clip end:
	// "from>to"; both joined by spaces.
	public static RuntimeAnimatorController Controller(string name, string states, string triggers, string exits) {
		RuntimeAnimatorController c = new RuntimeAnimatorController { name = name };
		foreach (string s in states.Split('|')) {
			// Padding fills omitted trailing fields with '-': "None 1 loop" gives None, 1, loop,
			// -, -, -. Fields need single spaces and a real length, since "-" fails float.Parse.
			string[] p = (s + " - - - -").Split(' ');
			// The behaviour type is looked up by name in the Game assembly. An unknown name gives
			// null, and CreateInstance then throws. One instance per state serves every animator
			// given this controller.
			StateMachineBehaviour[] behaviours = p[5] == "-" ? new StateMachineBehaviour[0] : new[] { (StateMachineBehaviour)System.Activator.CreateInstance(System.Type.GetType(p[5] + ", Game")) };
			// Invariant culture, so "0.5" parses the same under any system locale.
			c.AddState(p[0], float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture), p[2] == "loop", p[3] == "-" ? null : p[3], p[4] == "-" ? null : p[4], behaviours);
		}
		foreach (string t in triggers.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)) {
			// "Sleep/wakeup>HalfAwake" gives from Sleep, trigger wakeup, to HalfAwake.
			// "stand>Stand" has no from, so it applies from any state.
			string[] from = t.Split('>')[0].Split('/');
			c.AddTransition(from.Length > 1 ? from[0] : null, t.Split('>')[1], from[from.Length - 1]);
		}
		foreach (string e in exits.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)) c.AddExit(e.Split('>')[0], e.Split('>')[1]);
		return c;
	}

	static void BuildInput() {
		input = Add<InputMgr>("InputMgr");
		input.optionButton = KeyCode.Escape;
		input.confirmButton = KeyCode.J;
		pauseController = input.gameObject.AddComponent<PauseMenuController>();
		// Index 1 is returnToGameText ("Resume") in the options order below.
		pauseController.defaultIndex = 1;
		pauseMenu = Add<PauseMenu>("PauseMenu", input.transform);
		pauseMenu.group = pauseMenu.gameObject.AddComponent<CanvasGroup>();
		pauseMenu.controller = pauseController;
		pauseMenu.languageText = Label("language", pauseMenu.transform, "Language: English");
		pauseMenu.returnToGameText = Label("returnToGame", pauseMenu.transform, "Resume");
		pauseMenu.returnToTitleText = Label("returnToTitle", pauseMenu.transform, "Return to Title");
		pauseMenu.quitGameText = Label("quitGame", pauseMenu.transform, "Quit Game");
		pauseMenu.options = new[] { pauseMenu.languageText, pauseMenu.returnToGameText, pauseMenu.returnToTitleText, pauseMenu.quitGameText };
		string[] keys = { "Language", "ReturnToGame", "ReturnToTitle", "QuitGame" };
		// keys pairs with options by index: PauseMenu.Language, PauseMenu.ReturnToGame and so on.
		for (int i = 0; i < keys.Length; i++) pauseMenu.options[i].gameObject.AddComponent<SmartLocalization.LocalizedText>().localizedKey = "PauseMenu." + keys[i];
		pauseMenu.gameObject.SetActive(false);
		pauseController.pauseMenu = pauseMenu;
		input.pauseMenu = pauseMenu;
		input.pauseMenuController = pauseController;
	}

	static void BuildSound() {
		// 22 names: StepOnWood01, GrassStep01 ... StepOnWood08, GrassStep08, then
		// LanternFire01..06. The single "0" pad holds only while both ranges stay below 10.
		string[] numbered = Enumerable.Range(1, 8).SelectMany(i => new[] { "StepOnWood0" + i, "GrassStep0" + i }).Concat(Enumerable.Range(1, 6).Select(i => "LanternFire0" + i)).ToArray();
		sound = Add<SoundMgr>("SoundMgr");
		// Two 120 s music clips, then 30 s ambience clips, all silent.
		sound.bgms = Clips(120, "title", "forest").Concat(Clips(30, "EnvironmentWind", "Leaves", "GentleWind", "FastWind", "instruments", "gearSound1", "gearSound2")).ToArray();
		sound.sfxs = Clips(0.5f, "GetUp", "PawnJump", "PawnDown", "checkPoint", "Die", "GoOutDream", "UIMove", "TextChange",
			"FatBoyFootStep", "FatBoyPawnDown", "FatBoyJumpLantern", "FatBoyJumpFloor", "BambooCurtain", "BambooCurtain_2", "rainDrop").Concat(Clips(0.3f, numbered)).ToArray();

		// Its singleton keeps it across scene loads (so it stands at the root): a reload uses the one kept.
		mixer = Object.FindObjectOfType<AudioMixerMgr>();
		// Returning here leaves the kept manager's mixer, groups and snapshots as they are.
		if (mixer != null) return;
		mixer = Add<AudioMixerMgr>("AudioMixerMgr");
		AudioMixer m = new AudioMixer { name = "MainMixer" };
		mixer.mixer = m;
		// [0] throws if the mixer has no group of that name.
		mixer.guitarGroup = m.FindMatchingGroups("Guitar")[0];
		mixer.windGroup = m.FindMatchingGroups("Wind")[0];
		mixer.fastWindGroup = m.FindMatchingGroups("FastWind")[0];
		mixer.lakeGroup = m.FindMatchingGroups("Lake")[0];
		mixer.leavesGroup = m.FindMatchingGroups("Leaves")[0];
		mixer.gentleWindGroup = m.FindMatchingGroups("GentleWind")[0];
		mixer.sfxGroup = m.FindMatchingGroups("sfx")[0];
		mixer.bgmGroup = m.FindMatchingGroups("bgm")[0];
		mixer.fatboySoundGroup = m.FindMatchingGroups("FatBoySound")[0];
		mixer.normal = m.FindSnapshot("Normal");
		mixer.dream = m.FindSnapshot("Dream");
	}

	static IEnumerable<AudioSet> Clips(float seconds, params string[] names) {
		// lengthSamples counts per channel, so 0.5 s at 44100 Hz gives 22050. Select is lazy, so
		// the clips are created only when ToArray runs.
		return names.Select(n => new AudioSet { name = n, clip = AudioClip.Create(n, (int)(seconds * 44100), 2, 44100, false) });
	}

	static void BuildTalk() {
		talkr = Add<Talkr>("Talkr");
		OtherTalkbox other = Add<OtherTalkbox>("otherBox", talkr.transform);
		other.background = Add<Image>("background", other.transform);
		other.background.color = new Color(0, 0, 0, 0);
		other.text = Label("text", other.transform, "");
		other.showDuration = other.closeDuration = 0.3f;
		SelfTalkbox self = Add<SelfTalkbox>("selfBox", talkr.transform);
		self.background = Add<Image>("background", self.transform);
		self.background.color = new Color(0, 0, 0, 0);
		self.texts = new[] { Label("option1", self.transform, ""), Label("option2", self.transform, "") };
		self.showDuration = self.closeDuration = 0.3f;
		talkr.otherBox = other;
		talkr.selfBox = self;
		messages = Add<MessageStreamMgr>("MessageStreamMgr");
		messages.gameObject.AddComponent<MessageStream>();
	}

	public static GameObject Go(string name, Transform parent = null, float x = 0, float y = 0) {
		GameObject go = new GameObject(name);
		// worldPositionStays false keeps the local values, so x and y are relative to the parent.
		// A null parent puts the object at the root.
		go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, 0);
		return go;
	}

	public static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component {
		return Go(name, parent, x, y).AddComponent<T>();
	}

	public static SpriteRenderer Box(string name, Transform parent, float width, float height, Color color, float x, float y) {
		SpriteRenderer r = Add<SpriteRenderer>(name, parent, x, y);
		// One pixel per unit and a centred pivot: the box is width×height world units, centred on
		// (x, y). The texture size is truncated to whole pixels.
		r.sprite = Sprite.Create(new Texture2D((int)width, (int)height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 1f);
		r.color = color;
		return r;
	}

	public static Text Label(string name, Transform parent, string text) {
		Text t = Add<Text>(name, parent);
		t.text = text;
		return t;
	}
}
