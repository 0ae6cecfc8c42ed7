using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static GameScene;

// The older section flow, parallax, moving things and decor, editor tools (JOBS.md 8, 20, 21, 32).
public class WorldTests : GameTest {
	/// <summary>
	/// Logs "+" on each enter and "-" on each leave, so the order of transitions can be read back.
	/// </summary>
	class Step : LogicEvent {
		public string log = "";
		public override void OnEnter(LogicScene s, int p) { log += "+"; }
		public override void OnLeave(LogicScene s, int p) { log += "-"; }
	}

	/// <summary>
	/// Records the section it was entered from before the base handling runs.
	/// </summary>
	class Title : LogicSectionTitle {
		public LogicSection from;
		public override void OnSectionEnter(LogicSection section) { from = section; base.OnSectionEnter(section); }
	}

	static float X(Component c) => c.transform.position.x;

	/// <summary>
	/// Holds a key while time runs until the condition holds, up to `seconds`, then releases it.
	/// </summary>
	static void Hold(KeyCode key, System.Func<bool> until, float seconds) {
		Input.Press(key);
		Until(until, seconds);
		Input.Release(key);
	}

	static bool In(Animator a, string state) => a.GetCurrentAnimatorStateInfo(0).IsName(state);

	/// <summary>
	/// A trigger box 300 tall, centred at (x, 100) under the block, carrying a new T.
	/// </summary>
	static T Area<T>(string name, float x, float width) where T : Component {
		BoxCollider2D box = Add<BoxCollider2D>(name, block.transform, x, 100);
		box.isTrigger = true;
		box.size = new Vector2(width, 300);
		return box.gameObject.AddComponent<T>();
	}

	[Fact]
	public void FirstLogicSectionLoadsAndPushesTheNext() {
		LogicSectionFirst first = null;
		Title next = null;
		Step a = null, b = null;
		var logo = new Material(null);
		Engine.Load(() => {
			Build();
			first = Add<LogicSectionFirst>("first", logic.transform);
			first.sectionName = "first";
			first.nextSectionName = "Next";
			a = Add<Step>("a", first.transform);
			b = Add<Step>("b", first.transform);
			// Though inactive, b is still listed among the section's events below.
			b.gameObject.SetActive(false);
			next = Add<Title>("next", logic.transform);
			next.sectionName = "Next";
			next.titleLogo = Add<UITexture>("logo", next.transform);
			next.titleLogo.material = logo;
			Add<CheckPoint>("cp1", next.transform, 500, 300).index = 1;
			// Registered under the section's name, with borders at ±2000 across and ±1000 up and
			// down. Loading makes an instance named "Next(Clone)", found by that name below.
			Transform res = Go("Next", prefabs).transform;
			Go("upBorder", res, 0, 1000);
			Go("downBorder", res, 0, -1000);
			Go("leftBorder", res, -2000, 0);
			Go("rightBorder", res, 2000, 0);
			Resources.Register("Next", res.gameObject);
		});
		Until(() => logic.currSection == next && !first.gameObject.activeSelf, 0.1f);
		Assert.Same(first, next.from);
		Engine.Run(0.5f);
		Assert.InRange(logo.GetColor("_TintColor").a, 0.4f, 0.6f);
		Engine.Run(1f);
		Assert.Equal(0f, logo.GetFloat("_Strength"));
		Tap(KeyCode.J);
		Engine.Run(2.5f);
		Assert.InRange(logo.GetFloat("_Strength"), 0.2f, 0.3f);

		Assert.Equal(new LogicEvent[] { a, b }, first.events);
		// a enters, b's entry leaves a, and null leaves b: "+-" for each.
		first.TransitEvent(a);
		first.TransitEvent(b);
		first.TransitEvent(null);
		Assert.Equal("+-+-", a.log + b.log);
		next.SetCheckpoint();
		// The checkpoint puts the hero on cp1 and the camera over him at z -10.
		Assert.Equal(new Vector3(500, 300, 0), hero.transform.position);
		Assert.Equal(new Vector3(500, 300, -10), cam.transform.position);
		next.FindCameraBoderByDefinedName(GameObject.Find("Next(Clone)"));
		next.SetCameraBoundary();
		cam.SetTargetTrans(Go("far", null, 9000, -9000).transform);
		Engine.Step();
		// The far target is clamped to the borders less a half-view of 960 by 540: 2000 - 960 =
		// 1040 and -1000 + 540 = -460.
		Assert.Equal(new Vector3(1040, -460, -10), cam.transform.position);
		// The load hands its callback the instance it made, not the prefab.
		GameObject loaded = null;
		logic.StartCoroutine(logic.LoadSectionAsync("Next", go => loaded = go));
		Until(() => loaded != null, 1);
		Assert.True(loaded.activeInHierarchy);
	}

	// Four 800-wide pages, and their places in the anchor.
	static ScrollGroup Group(MultiScroller scroller, ScrollerAnchor anchor, ScrollGroup g) {
		g.trans = Go("group", scroller.transform).transform;
		g.width = 800;
		g.pageSnake = new List<ScrollPage>();
		ScrollGroup saved = new ScrollGroup();
		for (int i = 0; i < 4; i++) {
			ScrollPage page = new ScrollPage { trans = Go("page", g.trans).transform, id = i + 1, index = i };
			g.pages.Add(page);
			g.pageSnake.Add(page);
			// Pages at -1360, -560, 240 and 1040, one width apart.
			Vector2 at = new Vector2(-1360 + 800 * i, 0);
			saved.pages.Add(new ScrollPage { initPos = at, originalPos = at });
		}
		scroller.groups.Add(g);
		anchor.groups.Add(saved);
		return g;
	}

	[Fact]
	public void ScrollerGroupsFollowTheCameraOrScrollWrapAndClamp() {
		ScrollerAnchor anchor = null;
		MultiScroller layers = null;
		ScrollGroup near = null, far = null, clouds = null;
		InFirstSection(() => {
			layers = Add<MultiScroller>("layers", scroller.transform);
			var refer = layers.gameObject.AddComponent<SectionResourceRefer>();
			refer.target = firstSection;
			refer.fieldName = "scroller";
			anchor = firstSection.resourceNode.GetComponentInChildren<ScrollerAnchor>(true);
			near = Group(layers, anchor, new ScrollGroup { newXCalMethod = true, speedX = 0.5f });
			far = Group(layers, anchor, new ScrollGroup { speedX = 0.5f });
			// The clouds scroll on their own at -100 across and 50 up, held between y 20 and -20.
			clouds = Group(layers, anchor, new ScrollGroup { autoScroll = true, speedX = -100, speedY = 50 });
			clouds.UpLimitTrans = Go("up", layers.transform, 0, 20).transform;
			clouds.DownLimitTrnas = Go("down", layers.transform, 0, -20).transform;
		});
		Transform cloud = clouds.pages[0].trans;
		float x = cloud.localPosition.x;
		Engine.Run(1f);
		Assert.Equal(x - 100, cloud.localPosition.x, 2);
		// 50 up in 1 s is clamped to the upper limit of 20.
		Assert.Equal(20, cloud.localPosition.y);

		layers.ResetPage();
		Hold(KeyCode.D, () => X(hero) > 1800, 4);
		Engine.Run(2f);
		// The parallax factor of 0.5 times the camera's offset from the anchor.
		float moved = 0.5f * (X(cam) - X(anchor));
		// Half the camera's move behind, by either formula; the leftmost page wrapped right.
		foreach (ScrollGroup g in new[] { near, far })
			foreach (ScrollPage p in g.pages) Assert.Equal(240, ((p.trans.localPosition.x + moved) % 800 + 800) % 800, 1);
		// Page 0 started leftmost; after wrapping it sits right of page 3.
		Assert.True(near.pages[0].trans.localPosition.x > near.pages[3].trans.localPosition.x);
		Assert.True(far.pages[0].trans.localPosition.x > far.pages[3].trans.localPosition.x);
	}

	[Fact]
	public void MoversFollowTheirPathsAndReset() {
		SinMove orbit = null;
		SinMovement sway = null;
		BezierPathMove line = null;
		MoveCircle wheel = null;
		SpriteRenderer drop = null, vine = null;
		InFirstSection(() => {
			Transform b = block.transform;
			orbit = Add<SinMove>("orbit", b, 1100, 500);
			orbit.autoRotate = true;
			orbit.rotateCenterTrans = Go("centre", b, 1000, 500).transform;
			// π radians a second is half a turn a second, around a centre 100 to the left.
			orbit.rotateSpeed = Mathf.PI;
			sway = Add<SinMovement>("sway", b, 0, 800);
			sway.range = new Vector2(100, 0);
			sway.speed = 2;
			line = Add<BezierPathMove>("line", b, 0, 1000);
			line.bMgr = Add<BezierCurveManager>("curve", line.transform);
			// A straight path 300 long at 300 a second takes one second end to end, then comes
			// back since isRevert is set.
			line.bMgr.points = new[] { Vector2.zero, new Vector2(100, 0), new Vector2(200, 0), new Vector2(300, 0) };
			line.speed = 300;
			line.isRevert = true;
			wheel = Add<MoveCircle>("wheel", b);
			wheel.centerTrans = Go("hub", b).transform;
			drop = Add<SpriteRenderer>("drop", b, 0, 100);
			// Falls to y -300 and, below the line at -100, takes color2.
			drop.gameObject.AddComponent<LightDroper>().endPointY = -300;
			var two = drop.gameObject.AddComponent<TwoColors>();
			two.color2 = Color.red;
			two.line = -100;
			vine = Add<SpriteRenderer>("vine", b);
			vine.gameObject.AddComponent<MyAttachment>().resetTime = 1;
		});
		Assert.Equal(0, Vector2.Distance(new Vector2(1000, 600), orbit.transform.position), 1);
		Assert.Equal(150, X(line), 1);
		// Turns the hub from 0 to 90 degrees over 1 s, so it reads 45 at half time.
		wheel.Emmit(0, 90, 1);
		Engine.Run(0.5f);
		Assert.Equal(45, wheel.centerTrans.eulerAngles.z, 0);
		// sin(1) * 100 * sin(2 sin(1)) at 1 s.
		Assert.InRange(X(sway), 83, 84.5f);
		Engine.Run(0.5f);
		Assert.Equal(90, wheel.centerTrans.eulerAngles.z, 3);
		// Bounced at its end.
		Assert.InRange(X(line), 150, 160);
		Engine.Run(1f);
		Assert.False(drop.GetComponent<LightDroper>().enabled);
		Assert.InRange(drop.transform.position.y, -300, -270);
		Assert.Equal(Color.red, drop.color);

		Tap(KeyCode.R);
		// The reset disables the vine for its resetTime of 1 s.
		Assert.False(vine.enabled);
		Engine.Run(0.5f);
		// Half a second after the reset the line mover is still at its start.
		Assert.Equal(new Vector3(0, 1000, 0), line.transform.position);
		// The orbit starts again from its scene position (0.45 s after the reset).
		Assert.InRange(Vector2.Distance(new Vector2(1100, 500), orbit.transform.position), 0, 20);
		Engine.Run(0.6f);
		Assert.True(vine.enabled);
		// Off again 0.51 s after reset.
		Assert.InRange(X(line), 170, 185);
	}

	[Fact]
	public void TriggersSceneCameraBorderAndEnd() {
		Animator runner = null;
		int passed = 0;
		SpriteRenderer theEnd = null;
		InFirstSection(() => {
			// Entering at x 300 sets the runner going. The border at 2500 fires once, and the end
			// area at 3500 hides the hero and shows the end sprite.
			var scene = Area<ColliderTrigger>("sceneArea", 300, 100).gameObject.AddComponent<SceneTriggerHandler>();
			scene.GetComponent<ColliderTrigger>().handler = scene;
			runner = Add<Animator>("blackMan", block.transform, 600, 0);
			runner.runtimeAnimatorController = Controller("Man", "Stand 1|Run 1", "run>Run", "");
			scene.blackManTrans = runner.transform;
			var border = Add<ColliderTriggerEventHandler>("border", block.transform);
			border.evt = new UnityEvent();
			border.evt.AddListener(() => passed++);
			Add<CameraBorderTrigger>("edge", block.transform, 2500, 0).handler = border;
			theEnd = Add<SpriteRenderer>("theEnd", cam.transform);
			theEnd.color = new Color(1, 1, 1, 0);
			theEnd.gameObject.SetActive(false);
			Area<ShowEnd>("end", 3500, 100).sprite = theEnd;
		});
		Input.Press(KeyCode.D);
		Until(() => X(hero) > 250, 2);
		Engine.Run(1f);
		Assert.True(In(runner, "Run"));
		Assert.Equal(0, passed);
		Until(() => passed == 1, 3);
		Until(() => !hero.gameObject.activeSelf, 4);
		Assert.True(theEnd.gameObject.activeSelf);
		Engine.Run(1f);
		Assert.Equal(1, theEnd.color.a, 3);
		Input.Release(KeyCode.D);
		// The runner keeps going after the key is released, until it is deactivated.
		Until(() => !runner.gameObject.activeSelf, 6);
		Assert.Equal(6360, X(runner), 2);
		Assert.Equal(1, passed);
	}

	[Fact]
	public void CurtainHandComesOutFollowsHidesAndResets() {
		Stalkr hand = null;
		Animator curtain = null;
		InFirstSection(() => {
			// The area spans x 900 to 1500.
			ControlTips tips = Area<ControlTips>("hand", 1200, 600);
			tips.tag = "ControlTips";
			tips.tipsContent = Add<SpriteRenderer>("tips", tips.transform);
			tips.gameObject.AddComponent<SpriteRenderer>();
			hand = tips.gameObject.AddComponent<Stalkr>();
			var handler = tips.gameObject.AddComponent<EventContrlTipsHandler>();
			handler.actionEvent = new UnityEvent();
			// The tips' action event hides the hand.
			handler.actionEvent.AddListener(hand.Hide);
			tips.handler = handler;
			hand.targetTrans = hand.showPosTransform = Go("show", block.transform, 1000, 100).transform;
			hand.hideTransform = Go("hide", block.transform, 1200, -300).transform;
			hand.offsetTrans = Go("beside", hero.transform, 100, 0).transform;
			hand.tirggerThreshold = 400;
			hand.hand = Go("fingers", hand.transform);
			hand.hand.SetActive(false);
			hand.leftHead = Add<SpriteRenderer>("left", hand.transform).gameObject;
			hand.rightHead = Add<SpriteRenderer>("right", hand.transform).gameObject;
			hand.curtainAnimator = curtain = Add<Animator>("curtain");
			curtain.runtimeAnimatorController = Controller("Curtain", "static 1|out 1|hide 1", "out>out hide>hide", "");
		});
		Hold(KeyCode.D, () => X(hero) > 820, 2);
		Assert.True(sound.IsSfxPlaying("BambooCurtain"));
		Until(() => hand.hand.activeSelf, 1);
		Assert.Equal(1000, X(hand), 1);
		Assert.True(In(curtain, "out"));
		Assert.True(hand.leftHead.activeSelf && !hand.rightHead.activeSelf);
		// Past it and away: turns, sinks back.
		Hold(KeyCode.D, () => X(hero) > 1700, 3);
		Engine.Run(1.5f);
		Assert.True(hand.rightHead.activeSelf && !hand.leftHead.activeSelf);
		// Back within reach: it comes beside the hero.
		Hold(KeyCode.A, () => X(hero) < 1400, 2);
		float beside = X(hand.offsetTrans);
		Engine.Run(1.2f);
		// It trails the point beside the hero by up to 80.
		Assert.InRange(X(hand), beside - 80, beside);
		Tap(KeyCode.J);
		Engine.Run(1f);
		Assert.False(hand.hand.activeSelf || hand.leftHead.activeSelf || hand.rightHead.activeSelf);
		Assert.True(In(curtain, "hide"));
		// Hidden it no longer reacts; the reset puts it behind the curtain.
		Hold(KeyCode.A, () => X(hero) < 700, 2);
		Tap(KeyCode.R);
		Assert.Equal(new Vector3(1200, -300, 0), hand.transform.position);
		Assert.True(In(curtain, "static"));
		// Without a curtain, a reset during the rise ends it and the rise starts over.
		hand.curtainAnimator = null;
		Engine.Run(1.5f);
		Hold(KeyCode.D, () => X(hero) > 820, 3);
		Engine.Run(0.25f);
		Tap(KeyCode.R);
		Engine.Run(0.3f);
		Assert.False(hand.hand.activeSelf);
		Until(() => hand.hand.activeSelf, 1);
	}

	static SpriteRenderer Light(Transform parent, int order, float alpha) {
		SpriteRenderer r = Add<SpriteRenderer>("light", parent);
		r.color = new Color(1, 1, 1, alpha);
		r.sortingOrder = order;
		return r;
	}

	[Fact]
	public void LightSensorFromTheLeftAndRain() {
		LightSensor sensor = null;
		RainMgr rain = null;
		ObjectPool pool = null;
		const float dim = 0.078431375f;
		InFirstSection(() => {
			sensor = Area<LightSensor>("sensor", 600, 200);
			sensor.duration = 1;
			sensor.lights = new[] { Light(block.transform, 0, dim) };
			sensor.playerLight = Light(hero.transform, 5, 1);
			sensor.playerFires = new Renderer[] { Light(hero.transform, 10, 1), Light(hero.transform, 11, 1) };
			// While lit, the fires take orders 100 and 101 from playerFireMaxOrder and the light
			// takes 90. Leaving restores 10, 11 and 5.
			sensor.playerFireMaxOrder = 100;
			sensor.playerFireLightMaxOrder = 90;
			var clip = Controller("Splash", "raindrop 0.5", "", "").animationClips[0];
			Rain drop = Add<Rain>("rain", prefabs);
			drop.gameObject.AddComponent<SpriteRenderer>();
			drop.dropObj = Add<Animator>("splash", drop.transform).gameObject;
			drop.clip = clip;
			pool = Add<ObjectPool>("ObjectPool");
			pool.objectPrefabs = new[] { drop.gameObject, Go("raindrop", prefabs), Go("raindropEffect", prefabs) };
			pool.objectPrefabs[1].AddComponent<Animator>();
			pool.objectPrefabs[2].AddComponent<Animator>();
			rain = Add<RainMgr>("RainMgr", cam.transform);
			rain.initVelRandomRange = new Vector2(-1500, -1000);
			rain.dropClip = rain.lakeDropClip = clip;
		});
		int[] Orders() => new[] { sensor.playerFires[0].sortingOrder, sensor.playerFires[1].sortingOrder, sensor.playerLight.sortingOrder };
		Hold(KeyCode.D, () => X(hero) > 520, 2);
		Engine.Run(1.6f);
		Assert.True(cam.mask.enabled);
		Assert.Equal(0.5f, cam.mask.color.a, 3);
		Assert.Equal(1, sensor.lights[0].color.a, 3);
		Assert.Equal(new[] { 100, 101, 90 }, Orders());
		// Out on the left: back as it was.
		Hold(KeyCode.A, () => X(hero) < 300, 2);
		Engine.Run(1.6f);
		Assert.False(cam.mask.enabled);
		Assert.Equal(dim, sensor.lights[0].color.a, 3);
		Assert.Equal(new[] { 10, 11, 5 }, Orders());

		// Rain builds up over 3 s, its drops pooled again; splashes from 1 s.
		rain.StartRain(560, 3);
		Engine.Run(0.9f);
		Assert.Contains(rain.GetComponentsInChildren<Rain>(), r => r.transform.localPosition.y < 500);
		Engine.Run(2.2f);
		Assert.Equal(560, rain.countPerSec);
		Assert.True(sound.IsSfxPlaying("rainDrop"));
		Assert.Contains(pool.GetComponentsInChildren<Rain>(true), r => !r.gameObject.activeSelf);
		Assert.Contains(cam.GetComponentsInChildren<Animator>(), a => a.name == "raindrop");
		// Below one a frame, both kinds of splash still come.
		rain.SetDropDensity(20);
		Engine.Run(1f);
		Assert.Contains(cam.GetComponentsInChildren<Animator>(), a => a.name == "raindrop");
		Assert.Contains(Object.FindObjectsOfType<Animator>(), a => a.name == "raindropEffect");
	}

	[Fact]
	public void EditorToolsInEditModeAndTesterInPlay() {
		// Edit mode: the snappers and viewport act on the first step without play.
		Application.isPlaying = false;
		SpriteRenderer dragged = null, tile = null;
		Camera view = null;
		Animator animator = null;
		Engine.Load(() => {
			Box("ground", null, 100, 100, Color.white, 0, 0).gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
			dragged = Box("stone", null, 50, 50, Color.white, 77, 20);
			dragged.gameObject.AddComponent<MouseDragSnapper>();
			Box("tileA", null, 40, 40, Color.white, 0, 70).gameObject.AddComponent<MouseDragSnapper>();
			tile = Box("tileC", null, 40, 40, Color.white, -35, 108);
			tile.gameObject.AddComponent<MouseDragSnapper>();
			Add<Camera>("Main Camera").orthographicSize = 540;
			view = Add<Camera>("view");
			UIViewport port = view.gameObject.AddComponent<UIViewport>();
			port.fullSize = 540;
			port.topLeft = Go("topLeft", null, -480, 270).transform;
			port.bottomRight = Go("bottomRight", null, 480, -270).transform;
			animator = Add<Animator>("tester");
			animator.runtimeAnimatorController = Controller("Test", "Run 1|Jump 1", "jump>Jump", "");
			animator.gameObject.AddComponent<AnimatorTestter>().speed = 3;
		});
		Engine.Step();
		// The stone snaps beside the 100-wide ground: its right edge at 50 plus the stone's
		// half-width of 25.
		Assert.Equal(new Vector3(75, 0, 0), dragged.transform.position);
		// Over the top-left corner of a tile resting on the ground, it lands on the tile's top: the
		// collider the tile's snapper added has the sprite's size.
		Assert.Equal(new Vector3(0, 110, 0), tile.transform.position);
		// The corners span half of fullSize 540 each way, so the view gets a centred half-size
		// rect and half the size, 270.
		Assert.Equal(new Rect(0.25f, 0.25f, 0.5f, 0.5f), view.rect);
		Assert.Equal(270, view.orthographicSize);

		// In play the tester drives the animator: speedX takes its speed of 3, and J fires the
		// jump.
		Application.isPlaying = true;
		Engine.Step();
		Assert.Equal(3, animator.GetFloat("speedX"));
		Tap(KeyCode.J);
		Assert.True(In(animator, "Jump"));
	}
}
