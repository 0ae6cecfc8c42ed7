using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using FullSerializer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Play-test analytics (JOBS.md 29-31) against the local parse-server that .ci/run starts.
public class AnalyticsTests : GameTest {
	static string Env(string name, string fallback) { return Environment.GetEnvironmentVariable(name) ?? fallback; }

	// Empties the server's "Testing" class, so that a listing holds only what the test sent.
	static void PurgeServer() {
		HttpRequestMessage m = new HttpRequestMessage(HttpMethod.Delete, Env("PARSE_SERVER_URL", "http://127.0.0.1:1337/parse") + "/purge/Testing");
		m.Headers.Add("X-Parse-Application-Id", Env("PARSE_APP_ID", "game-analytics"));
		m.Headers.Add("X-Parse-Master-Key", Env("PARSE_MASTER_KEY", "game-master-key"));
		new HttpClient().Send(m).EnsureSuccessStatusCode();
	}

	// Runs frames (the requests answer in real time) until done, for ten seconds at most.
	static void Until(Func<bool> done) {
		for (int i = 0; i < 1000 && !done(); i++) {
			Engine.Step();
			Thread.Sleep(10);
		}
		Assert.True(done());
	}

	// The tool scene's folder, emptied.
	static string Dir() {
		foreach (string f in Directory.GetFiles(ToolScene.DataDir, "*.dat")) File.Delete(f);
		return ToolScene.DataDir;
	}

	static string Json(object o) {
		new fsSerializer().TrySerialize(o.GetType(), o, out fsData data).AssertSuccessWithoutWarnings();
		return fsJsonPrinter.CompressedJson(data);
	}

	// A stored session as the game uploads it: a section with a death, three inputs (R the one
	// without a prefab of its own) and two track points (one at 8 s), then a section with a J at 9 s.
	static TestingData Session() {
		SectionData s = new SectionData { sectionName = "S_0" };
		s.deathDatas.Add(new DeathData(new Vector3(1, 2, 0), 1.5f));
		foreach (string key in new[] { "A", "D", "R" }) s.inputDatas.Add(new InputData(new Vector3(key[0], 0, 0), key[0] / 100f, key));
		s.trackDatas.Add(new TrackData(new Vector3(10, 20, 0), 2f, true));
		s.trackDatas.Add(new TrackData(new Vector3(30, 40, 0), 8f, true));
		SectionData s1 = new SectionData { sectionName = "S_1" };
		s1.inputDatas.Add(new InputData(new Vector3(50, 0, 0), 9f, "J"));
		LevelData level = new LevelData { playerId = "p1", date = "12_01_2026-10_00_00" };
		level.sectionDatas.Add(s);
		level.sectionDatas.Add(s1);
		return new TestingData { playerId = "p1", version = "v1", playAtDateTime = level.date, tag = "12s", data = Json(level) };
	}

	// The host's scene with a Gear on the left and a second block from x 1500 (its checkpoint
	// switches the block): from the title through the wake-up, left into the Gear and dying, then
	// right into the second block, a jump there, and on to the host's GameEnd.
	static void PlayToGearAndEnd(string tag = null) {
		Engine.Load(() => {
			GameScene.Build();
			GameScene.analyticsMgr.tag = tag;
			BoxCollider2D gear = GameScene.Add<BoxCollider2D>("gear", GameScene.block.transform, -300, 100);
			gear.tag = "Gear";
			gear.isTrigger = true;
			LevelBlock second = GameScene.Add<LevelBlock>("block1", GameScene.block.transform.parent, 1500, 0);
			second.index = 1;
			second.resources = new List<GameObject>();
			BoxCollider2D area = GameScene.Add<LevelCheckPoint>("checkPoint1", second.transform).gameObject.AddComponent<BoxCollider2D>();
			area.isTrigger = true;
			area.size = new Vector2(100, 200);
		});
		Engine.Run(12);
		foreach (float wait in new[] { 22f, 3, 3, 5 }) {
			Tap(KeyCode.J);
			Engine.Run(wait);
		}
		Input.Press(KeyCode.A);
		Engine.Run(1.5f);
		Input.Release(KeyCode.A);
		Engine.Run(3);
		Input.Press(KeyCode.D);
		Engine.Run(4);
		Tap(KeyCode.J);
		Engine.Run(6);
		Input.Release(KeyCode.D);
		Engine.Run(1);
	}

	[Fact]
	public void APlayedSessionIsCachedSentToTheServerWithItsTagAndUncached() {
		PurgeServer();
		string tag = Guid.NewGuid().ToString();
		// Left in the cache by an earlier run: Start sends it again.
		PlayerPrefs.SetString("TestCacheKeys", "[\"old\"]");
		PlayerPrefs.SetString("old", Json(new TestingData { playerId = "earlier", tag = tag + "-old", data = "{}" }));
		GameScene.analytics = true;
		try {
			PlayToGearAndEnd(tag);
		} finally {
			GameScene.analytics = false;
		}
		Until(() => PlayerPrefs.GetString("TestCacheKeys") == "[]");
		Assert.Equal("", PlayerPrefs.GetString("old"));

		ParseInstanceCollection list = new ParseClass("/classes/Testing").List();
		Until(() => list.isDone);
		Assert.Equal(new[] { tag, tag + "-old" }, list.items.Select(i => i.Get<string>("Tag")).OrderBy(t => t));
		JObject sent = JObject.Parse(list.items.Single(i => i.Get<string>("Tag") == tag).Get<string>("Data"));
		// Each block is its own section, with its own events.
		JToken[] sections = JObject.Parse((string)sent["data"])["sectionDatas"].ToArray();
		Assert.Equal(new[] { "LevelDesignSection_0", "LevelDesignSection_1" }, sections.Select(s => (string)s["sectionName"]));
		Assert.Equal(new[] { 1, 0 }, sections.Select(s => s["deathDatas"].Count()));
		Assert.Equal(new[] { "A D", "J" }, sections.Select(s => string.Join(" ", s["inputDatas"].Select(d => (string)d["type"]))));
		Assert.All(sections, s => Assert.True(s["trackDatas"].Count() > 5));

		// The downloader shows it with its tag.
		Engine.Reset();
		Engine.Load(ToolScene.Build);
		Until(() => ToolScene.downloader.scrollViewRightContentTrans.childCount == 2);
		Assert.Contains(ToolScene.downloader.scrollViewRightContentTrans.Cast<Transform>(), c => c.GetComponent<ScrollCell>().lengthField.text == tag);
	}

	[Fact]
	public void SessionsAreListedDownloadedToFilesAndDeleted() {
		PurgeServer();
		ParseInstance pi = new ParseClass("/classes/Testing").New();
		pi.Set("Data", Json(Session()));
		pi.Set("Tag", "12s");
		pi.Create(null);
		Until(() => pi.isDone);
		Assert.Null(pi.error);

		Engine.Load(ToolScene.Build);
		string dir = Dir();
		TestingDataDownloader downloader = ToolScene.downloader;
		Until(() => downloader.scrollViewRightContentTrans.childCount == 1);
		ScrollCell remote = downloader.scrollViewRightContentTrans.GetChild(0).GetComponent<ScrollCell>();
		Assert.Equal(new[] { "p1", "v1", "12s", "Download" }, new[] { remote.playerIdField.text, remote.verionField.text, remote.lengthField.text, remote.buttonText.text });
		Assert.Equal(0, downloader.scrollViewLeftContentTrans.childCount);

		remote.OnDownloadButtonClick();
		Engine.Step();
		string file = Directory.GetFiles(dir, "p1_*.dat").Single();
		ScrollCell local = downloader.scrollViewLeftContentTrans.GetChild(0).GetComponent<ScrollCell>();
		Assert.Equal("Delete", local.buttonText.text);
		Assert.Equal(Path.GetFullPath(file), local.fileName);

		local.OnDownloadButtonClick();
		Engine.Step();
		Assert.False(File.Exists(file));
		Assert.Equal(0, downloader.scrollViewLeftContentTrans.childCount);
	}

	[Fact]
	public void StoredSessionsShowAsDotsAndAnimation() {
		Application.isPlaying = false;
		Engine.Load(ToolScene.Build);
		File.WriteAllText(Dir() + "p1.dat", Json(Session()));
		TestAnalyticsMgr mgr = ToolScene.viewer;
		mgr.LoadFiles();
		// One object for the level, holding the dots of both sections; R has the plain dot.
		Transform level = mgr.transform.Cast<Transform>().Single();
		Assert.Equal(7, level.childCount);
		Assert.NotNull(level.Find("S_0_input_0.82"));
		Transform death = level.Find("S_0_death_1.5");
		Assert.Equal(Color.red, death.GetComponent<SpriteRenderer>().color);
		Assert.Equal(new Vector3(1, 2, 0), death.position);
		Assert.Equal(Color.blue, level.Find("S_0_input_0.68").GetComponent<SpriteRenderer>().color);
		Assert.All(level.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));

		mgr.showTimeLength = 5;
		mgr.CheckSectionData();
		Assert.Equal(5, level.Cast<Transform>().Count(t => t.gameObject.activeSelf));
		Assert.False(level.Find("S_0_track_8").gameObject.activeSelf || level.Find("S_1_input_9").gameObject.activeSelf);

		mgr.clip = new AnimationClip();
		mgr.animationEndTime = 10;
		mgr.GenerateAnimation();
		AnimationCurve x = mgr.clip.curves[("", typeof(Transform), "localPosition.x")];
		Assert.Equal(new[] { 65f, 68f, 10f, 30f }, new[] { 0.65f, 0.68f, 2f, 8f }.Select(x.Evaluate));

		// Loading again clears every old level object first.
		File.WriteAllText(ToolScene.DataDir + "p2.dat", Json(Session()));
		mgr.LoadFiles();
		mgr.LoadFiles();
		Assert.Equal(2, mgr.transform.childCount);
	}

	[Fact]
	public void ASectionLeftOpenAtSessionEndIsNotFiledUnderTheNext() {
		TestAnalyticsMgr mgr = GameScene.Add<TestAnalyticsMgr>("TestAnalyticsMgr");
		mgr.enable = true;
		PlayerPrefs.SetString("TestCacheKeys", "[]");
		mgr.SessionStart();
		mgr.SectionStart("S_0");
		mgr.SessionEnd();
		mgr.SessionStart();
		mgr.SectionStart("S_1");
		mgr.SectionEnd();
		Assert.Equal("S_1", mgr.GetSections().Single().sectionName);
		// The ended session's upload finishes before the next test lists the server.
		Until(() => PlayerPrefs.GetString("TestCacheKeys") == "[]");
	}

	[Fact]
	public void ADeathKeepsTheCurrentSectionName() {
		PlayerPrefs.SetString("currSectionName", "");
		PlayToGearAndEnd();
		Assert.Equal("LevelDesignSection", PlayerPrefs.GetString("currSectionName"));
		Assert.Equal("LevelDesignSection", PlayerDataMgr.Instance.UnPersistSectionData());
	}
}
