using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine;
using Xunit;

public class DialogueTests : GameTest {
	// The host's scene, started at its first section without the wake-up intro, plus the job's objects.
	static void Scene(System.Action more = null, float settle = 2.5f) {
		InFirstSection(() => {
			GameScene.sleeper.gameObject.SetActive(false);
			if (more != null) more();
		}, settle);
	}

	// The NPC under its track proxy in the first block, walking its SWS track at 100 a second.
	static NPCPlayer Npc(string talkId, TalkableType type, params float[] track) {
		Transform block = GameScene.block.transform;
		NPCPlayerProxy proxy = GameScene.Add<NPCPlayerProxy>("FatBoyProxy", block);
		// These three states are the ones the tests read back from the proxy: FatboyMoveWithTrack
		// once the walk starts, and FatboyMoveWithTrack2 after StartPhase2.
		proxy.gameObject.AddComponent<Animator>().runtimeAnimatorController = GameScene.Controller("Track", "Idle 1 loop|FatboyMoveWithTrack 2 loop|FatboyMoveWithTrack2 2 loop", "", "");
		GameObject go = GameScene.Go("FatBoy", proxy.transform);
		go.tag = "NPC";
		go.AddComponent<Animator>().runtimeAnimatorController = GameScene.Controller("FatBoy",
			"stand 1 loop|run 0.5 loop|jump 0.3 - - AnimeEnd_jump|fly 0.5 loop|land 0.3 - - AnimeEnd_land|think 1 - - AnimeEnd_think",
			"stand>stand run>run jump>jump fly>fly land>land think>think", "");
		go.AddComponent<SkeletonAnimator>();
		BoxCollider2D area = go.AddComponent<BoxCollider2D>();
		area.isTrigger = true;
		// Size 200 with offset 100 puts the box from 0 to 200 above the pivot and from -100 to 100
		// across.
		area.size = new Vector2(200, 200);
		area.offset = new Vector2(0, 100);
		// One event per waypoint, so tests can hang listeners on events[i] for arrival at the i-th
		// waypoint.
		Track(go, 100, track).events = track.Select(x => new UnityEvent()).ToList();
		TalkrContrlTipsHandler handler = go.AddComponent<TalkrContrlTipsHandler>();
		handler.id = talkId;
		handler.type = type;
		ControlTips tips = go.AddComponent<ControlTips>();
		tips.handler = handler;
		// The tip starts see-through and disabled; the tests check that showing it brings alpha to
		// 1 and enables it.
		tips.tipsContent = GameScene.Box("tips", go.transform, 60, 60, new Color(1, 1, 1, 0), 0, 220);
		tips.tipsContent.enabled = false;
		NPCPlayer npc = go.AddComponent<NPCPlayer>();
		// The tests expect the NPC to leave toward x 800 and end inactive there.
		npc.nextSectionTargetTrans = GameScene.Go("exit", block, 800, 0).transform;
		return npc;
	}

	static SWS.splineMove Track(GameObject go, float speed, float[] xs) {
		SWS.splineMove move = go.AddComponent<SWS.splineMove>();
		move.speed = speed;
		move.pathContainer = GameScene.Add<SWS.PathManager>("track", go.transform.parent);
		move.pathContainer.waypoints = xs.Select(x => GameScene.Go("waypoint", move.pathContainer.transform, x, 0).transform).ToArray();
		return move;
	}

	/// <summary>
	/// Throws if otherBox is not an OtherTalkbox.
	/// </summary>
	static string Said { get { return ((OtherTalkbox)GameScene.talkr.otherBox).text.text; } }

	[Fact]
	public void TalkShowsPagesWaitsForJAndCloses() {
		Scene();
		Talkr talkr = GameScene.talkr;
		OtherTalkbox box = (OtherTalkbox)talkr.otherBox;
		bool done = false;
		talkr.StartTalk(TalkBox.TalkboxType.Other, "Hello", () => done = true);
		Engine.Run(1f);
		Assert.Equal("Hello, traveller.", Said);
		// The text has faded fully in within the first second.
		Assert.Equal(1f, box.text.color.a, 2);
		Tap(KeyCode.J);
		Engine.Run(1f);
		Assert.Equal("The wind is strong today.", Said);
		// The callback waits for the box to close after the last page, not for the last page to
		// show.
		Assert.False(done);
		Engine.Run(2f);
		Assert.True(done);
		Assert.False(box.gameObject.activeSelf);
		Assert.True(talkr.CanTalk(TalkBox.TalkboxType.Other));

		talkr.localized = true;
		// With localized set, the same key gives the text of the chosen language.
		SmartLocalization.LanguageManager.Instance.ChangeLanguage("zh-CHS");
		talkr.StartTalk(TalkBox.TalkboxType.Other, "Hello");
		Engine.Run(1f);
		Assert.Equal("你好，旅行者。", Said);
	}

	[Fact]
	public void ChoiceMovesWithADAndJStartsTheChosenTalk() {
		Scene();
		Talkr talkr = GameScene.talkr;
		SelfTalkbox self = (SelfTalkbox)talkr.selfBox;
		talkr.StartTalk(TalkBox.TalkboxType.Other, "Ask");
		Engine.Run(1f);
		Tap(KeyCode.J);
		Engine.Run(1.5f);
		Assert.True(self.gameObject.activeSelf);
		Assert.Equal("The forest.|The lake.", self.texts[0].text + "|" + self.texts[1].text);
		Assert.Equal(0, self.OptionIndex);
		Tap(KeyCode.D);
		Engine.Run(0.5f);
		Assert.Equal(1, self.OptionIndex);
		// The focused option grows to 1.2 and the other shrinks to 0.8.
		Assert.Equal(1.2f, self.texts[1].transform.localScale.x, 2);
		Assert.Equal(0.8f, self.texts[0].transform.localScale.x, 2);
		// D on the last option wraps to the first, and A on the first wraps to the last.
		Tap(KeyCode.D);
		Engine.Run(0.5f);
		Assert.Equal(0, self.OptionIndex);
		Tap(KeyCode.A);
		Engine.Run(0.5f);
		Assert.Equal(1, self.OptionIndex);
		Tap(KeyCode.J);
		Engine.Run(1f);
		Assert.False(self.gameObject.activeSelf);
		Assert.Equal("The lake is calm at night.", Said);
		// Another Other talk is refused for a while after one ends, and allowed again within 3 s.
		Assert.False(talkr.CanTalk(TalkBox.TalkboxType.Other));
		Engine.Run(3f);
		Assert.True(talkr.CanTalk(TalkBox.TalkboxType.Other));
		Assert.True(talkr.CanTalk(TalkBox.TalkboxType.Self));
	}

	[Fact]
	public void SentenceEventsReachTheirTargets() {
		NPCPlayer npc = null;
		Scene(() => npc = Npc("FatBoy.Meet", TalkableType.Talk, 400));
		TalkrContrlTipsHandler handler = npc.GetComponent<TalkrContrlTipsHandler>();
		SelfTalkbox self = (SelfTalkbox)GameScene.talkr.selfBox;
		GameScene.talkr.StartTalk(TalkBox.TalkboxType.Other, "FatBoy.Meet", null, npc.gameObject);
		// The first sentence's events fire in order: input is closed and the music starts by 0.4
		// s, and the jump sound and think state follow by 0.6 s.
		Engine.Run(0.4f);
		Assert.False(GameScene.input.IsChannelOpen(GameScene.hero));
		Assert.True(GameScene.sound.GetBgmIsPlaying("title"));
		Engine.Run(0.2f);
		Assert.True(GameScene.sound.IsSfxPlaying("FatBoyJumpFloor"));
		Assert.Equal(NPCPlayer.FatBoyState.think, npc.GetState());
		Assert.False(handler.canDoTipsAction);
		Tap(KeyCode.J);
		Engine.Run(1f);
		// The talk's events rewrite the handler's id, so the next talk with this NPC differs.
		Assert.Equal("FatBoy.Help", handler.id);
		Assert.Equal("I have no time.", self.texts[1].text);
		Tap(KeyCode.D);
		Engine.Run(0.3f);
		Assert.Equal("I will help you.", self.texts[1].text);
		Assert.True(GameScene.sound.IsSfxPlaying("TextChange"));
		Tap(KeyCode.J);
		Engine.Run(1.6f);
		Assert.True(GameScene.talkr.otherBox.gameObject.activeSelf);
		Assert.Equal("Great! Follow me!", Said);
		Assert.True(GameScene.input.IsChannelOpen(GameScene.hero));
		Assert.True(handler.canDoTipsAction);
		Assert.Equal("FatBoy.Again", handler.id);
		Assert.True(npc.transform.parent.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FatboyMoveWithTrack"));
	}

	[Fact]
	public void LocalizedChangedOptionKeepsTheOtherOption() {
		Scene();
		SelfTalkbox self = (SelfTalkbox)GameScene.talkr.selfBox;
		// The second reply turns into a hidden third one when focused.
		MessageStream ms = GameScene.messages.GetMessageStream();
		ms.SetSection("Lake");
		Sentence lake = ms.CurrSeq.contents[0];
		ms.SetSection("FatBoy.Choice");
		// Add puts the lake sentence at index 2 when the section holds the two replies the other
		// tests show.
		ms.CurrSeq.contents.Add(lake);
		ms.CurrSeq.contents[1].sentenceFocusEvent[0].parameters["targetIndex"] = 2;
		GameScene.talkr.localized = true;
		GameScene.talkr.StartTalk(TalkBox.TalkboxType.Self, "FatBoy.Choice");
		Engine.Run(1f);
		Tap(KeyCode.D);
		Engine.Run(0.3f);
		// Localizing the changed option leaves the first option's text in place.
		Assert.Equal("I will help you.|The lake is calm at night.", self.texts[0].text + "|" + self.texts[1].text);
	}

	[Fact]
	public void TalkWithoutATargetSkipsTheTargetsEvents() {
		Scene();
		SelfTalkbox self = (SelfTalkbox)GameScene.talkr.selfBox;
		GameScene.talkr.StartTalk(TalkBox.TalkboxType.Other, "FatBoy.Meet");
		Engine.Run(1f);
		Tap(KeyCode.J);
		Engine.Run(1f);
		Assert.Equal("I will help you.", self.texts[0].text);
		Tap(KeyCode.J);
		Engine.Run(1.6f);
		Assert.Equal("Great! Follow me!", Said);
		Assert.True(GameScene.input.IsChannelOpen(GameScene.hero));
	}

	[Fact]
	public void NpcWalksItsTrackTalksAtItsTipAndLeaves() {
		NPCPlayer npc = null;
		GameObject nextTips = null;
		Scene(() => {
			// At 100 a second the legs of 100, 100 and 450 take 1 s, 1 s and 4.5 s, which the runs
			// of 1, 1 and 4.6 s below follow.
			npc = Npc("FatBoy.Again", TalkableType.StoryTalk, -600, -500, -400, 50);
			nextTips = GameScene.Go("nextTips", GameScene.block.transform, 900, 0);
			nextTips.SetActive(false);
			npc.toTriggerControlTips = nextTips.AddComponent<ControlTips>();
			List<UnityEvent> events = npc.GetComponent<SWS.splineMove>().events;
			// events[1] fires on reaching -500, events[2] on -400, and events[3] on 50.
			events[1].AddListener(npc.StartBattleWitoutParams);
			events[1].AddListener(() => npc.ChangeFatBoyState("run"));
			events[2].AddListener(npc.StartPhase2);
			events[3].AddListener(npc.EndBattle);
			events[3].AddListener(() => npc.ChangeFatBoyState("stand"));
		}, 0.5f);
		NPCPlayerProxy proxy = npc.transform.parent.GetComponent<NPCPlayerProxy>();
		Animator track = proxy.GetComponent<Animator>();
		Assert.Equal(NPCPlayer.FatBoyState.stand, npc.GetState());
		Engine.Run(1f);
		Assert.Equal(NPCPlayer.FatBoyState.run, npc.GetState());
		Assert.True(track.GetCurrentAnimatorStateInfo(0).IsName("FatboyMoveWithTrack"));
		Engine.Run(1f);
		Assert.True(track.GetCurrentAnimatorStateInfo(0).IsName("FatboyMoveWithTrack2"));
		Engine.Run(4.6f);
		Assert.Equal(50f, npc.transform.position.x, 1);
		Assert.Equal(NPCPlayer.FatBoyState.stand, npc.GetState());
		Assert.Equal(-1f, npc.transform.localScale.x);
		Assert.True(npc.GetComponent<ControlTips>().IsShowed);

		proxy.ChangeFatBoyState("jump");
		Engine.Run(0.5f);
		Assert.Equal(NPCPlayer.FatBoyState.fly, npc.GetState());
		proxy.ChangeFatBoyState("land");
		Engine.Run(0.5f);
		Assert.Equal(NPCPlayer.FatBoyState.stand, npc.GetState());
		proxy.Talk("FatBoy.Again");
		Engine.Run(0.5f);
		// Either line may be picked, so the test accepts both.
		Assert.Contains(Said, new[] { "Keep going!", "Watch out for the fire!" });
		// This talk leaves the hero's input open, unlike the story talk below.
		Assert.True(GameScene.input.IsChannelOpen(GameScene.hero));
		Engine.Run(3f);

		proxy.SetTalkrId("FatBoy.Story");
		Tap(KeyCode.J);
		Engine.Run(1f);
		Assert.Equal("I have to go on ahead.", Said);
		Assert.False(GameScene.input.IsChannelOpen(GameScene.hero));
		Tap(KeyCode.J);
		Engine.Run(1.5f);
		Assert.Equal(NPCPlayer.FatBoyState.run, npc.GetState());
		Assert.True(nextTips.activeSelf);
		Assert.False(GameScene.input.IsChannelOpen(GameScene.hero));
		Engine.Run(1f);
		Assert.True(GameScene.input.IsChannelOpen(GameScene.hero));
		Engine.Run(4f);
		Assert.Equal(800f, npc.transform.position.x, 1);
		Assert.False(npc.gameObject.activeSelf);
	}

	[Fact]
	public void NpcWithoutAProxyRunsAgainAfterAReset() {
		NPCPlayer npc = null;
		Scene(() => {
			npc = Npc("FatBoy.Again", TalkableType.Talk, 400);
			// Removed at once, so the NPC runs with no proxy from its first frame.
			Object.DestroyImmediate(npc.transform.parent.GetComponent<NPCPlayerProxy>());
		}, 0.5f);
		npc.StartBattle();
		GameScene.logic.Reset();
		Engine.Run(1.5f);
		Assert.True(npc.GetComponent<Animator>().enabled);
		Assert.Equal(NPCPlayer.FatBoyState.run, npc.GetState());
	}

	static ControlTips Tip<T>(float x, bool selfTrigger) where T : ControlTipsActionHandler {
		GameObject go = GameScene.Go(typeof(T).Name, GameScene.block.transform, x, 0);
		go.tag = "ControlTips";
		BoxCollider2D area = go.AddComponent<BoxCollider2D>();
		area.isTrigger = true;
		area.size = new Vector2(300, 200);
		area.offset = new Vector2(0, 100);
		ControlTips tips = go.AddComponent<ControlTips>();
		tips.selfTirgger = selfTrigger;
		tips.handler = go.AddComponent<T>();
		tips.handler.canDoTipsAction = true;
		tips.tipsContent = GameScene.Box("tips", go.transform, 60, 60, new Color(1, 1, 1, 0), 0, 220);
		tips.tipsContent.enabled = false;
		return tips;
	}

	[Fact]
	public void TipsShowOnTheHerosTriggerAndJRunsTheirHandlers() {
		ControlTips eventTips = null, callbackTips = null;
		int events = 0, callbacks = 0;
		Scene(() => {
			eventTips = Tip<EventContrlTipsHandler>(500, true);
			eventTips.sfxName = "GetUp";
			eventTips.volume = 1;
			eventTips.handler.hideWhenAction = true;
			((EventContrlTipsHandler)eventTips.handler).actionEvent.AddListener(() => events++);
			callbackTips = Tip<CallbackControlTipsHandler>(1150, false);
			((CallbackControlTipsHandler)callbackTips.handler).callback = () => callbacks++;
		});
		Input.Press(KeyCode.D);
		Engine.Run(0.9f);
		Input.Release(KeyCode.D);
		Engine.Run(0.5f);
		Assert.True(eventTips.IsShowed);
		Assert.Equal(1f, eventTips.tipsContent.color.a, 2);
		Assert.False(callbackTips.IsShowed);
		Tap(KeyCode.J);
		Engine.Run(0.3f);
		Assert.Equal(1, events);
		Assert.True(GameScene.sound.IsSfxPlaying("GetUp"));
		Assert.False(eventTips.IsShowed);
		Assert.False(eventTips.tipsContent.enabled);

		Input.Press(KeyCode.D);
		Engine.Run(1.2f);
		Input.Release(KeyCode.D);
		Engine.Run(0.5f);
		Assert.True(callbackTips.IsShowed);
		Tap(KeyCode.J);
		Engine.Run(0.3f);
		Assert.Equal(1, callbacks);
		// Only the event tip sets hideWhenAction, so this one stays shown after J.
		Assert.True(callbackTips.IsShowed);
		Input.Press(KeyCode.D);
		Engine.Run(1f);
		Input.Release(KeyCode.D);
		Engine.Run(0.5f);
		Assert.False(callbackTips.IsShowed);
		// J at the callback tip did not reach the event tip's handler.
		Assert.Equal(1, events);
		// Out of a tip and back in within its fade: the earlier hide does not undo the new show.
		Vector3 outside = GameScene.hero.transform.position;
		GameScene.hero.transform.position = eventTips.transform.position;
		Engine.Run(0.5f);
		GameScene.hero.transform.position = outside;
		Engine.Run(0.1f);
		GameScene.hero.transform.position = eventTips.transform.position;
		Engine.Run(0.5f);
		Assert.True(eventTips.IsShowed);
		Assert.True(eventTips.tipsContent.enabled);

		// MessageTrigger: a body tagged SHI walks in, out and in again; the talk starts once.
		Engine.Load(() => {
			MessageTrigger trigger = GameScene.Add<MessageTrigger>("message", null, 2300, 0);
			trigger.sectionName = "Forest";
			BoxCollider2D area = trigger.gameObject.AddComponent<BoxCollider2D>();
			area.isTrigger = true;
			area.size = new Vector2(200, 200);
			GameObject walker = GameScene.Go("walker", null, 2000, 0);
			walker.tag = "SHI";
			walker.AddComponent<BoxCollider2D>().size = new Vector2(50, 50);
			walker.AddComponent<Rigidbody2D>();
			// At 400 a second the walker reaches 2300 at 0.75 s, goes out to 1500 and is back at
			// 4.75 s, inside the 5.5 s the test runs.
			Track(walker, 400, new[] { 2000f, 2300f, 1500f, 2300f });
		});
		Engine.Run(1f);
		Assert.Equal("Mind the lanterns in the forest.", Said);
		Engine.Run(4.5f);
		Assert.True(GameScene.talkr.CanTalk(TalkBox.TalkboxType.Other));
	}
}
