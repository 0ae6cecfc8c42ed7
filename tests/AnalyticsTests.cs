using System;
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

	static string Dir() {
		Directory.CreateDirectory("Assets/Resources/TestData");
		foreach (string f in Directory.GetFiles("Assets/Resources/TestData", "*.dat")) File.Delete(f);
		return "Assets/Resources/TestData/";
	}

	static string Json(object o) {
		new fsSerializer().TrySerialize(o.GetType(), o, out fsData data).AssertSuccessWithoutWarnings();
		return fsJsonPrinter.CompressedJson(data);
	}

	// A stored session as the game uploads it: one section with a death, three inputs and two track points (one at 8 s).
	static TestingData Session() {
		SectionData s = new SectionData { sectionName = "S_0" };
		s.deathDatas.Add(new DeathData(new Vector3(1, 2, 0), 1.5f));
		foreach (string key in new[] { "A", "D", "J" }) s.inputDatas.Add(new InputData(new Vector3(key[0], 0, 0), key[0] / 100f, key));
		s.trackDatas.Add(new TrackData(new Vector3(10, 20, 0), 2f, true));
		s.trackDatas.Add(new TrackData(new Vector3(30, 40, 0), 8f, true));
		LevelData level = new LevelData { playerId = "p1", date = "12_01_2026-10_00_00" };
		level.sectionDatas.Add(s);
		return new TestingData { playerId = "p1", version = "v1", playAtDateTime = level.date, tag = "12s", data = Json(level) };
	}

	// The host's scene from the title through the wake-up, then running right into a Gear and
	// dying, then left into the GameEnd trigger.
	static void PlayToGearAndEnd() {
		Engine.Load(() => {
			GameScene.Build();
			BoxCollider2D gear = GameScene.Add<BoxCollider2D>("gear", GameScene.block.transform, 600, 100);
			gear.tag = "Gear";
			gear.isTrigger = true;
			GameScene.Add<GameEnd>("end", GameScene.block.transform, -400, 100).gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
		});
		Engine.Run(12);
		foreach (float wait in new[] { 22f, 3, 3, 5 }) {
			Input.Press(KeyCode.J);
			Engine.Step();
			Input.Release(KeyCode.J);
			Engine.Run(wait);
		}
		foreach (KeyCode key in new[] { KeyCode.D, KeyCode.A }) {
			Input.Press(key);
			Engine.Run(1.5f);
			Input.Release(key);
			Engine.Run(3);
		}
	}

	[Fact]
	public void APlayedSessionIsCachedSentToTheServerAndUncached() {
		PurgeServer();
		string tag = Guid.NewGuid().ToString();
		// Left in the cache by an earlier run: Start sends it again.
		PlayerPrefs.SetString("TestCacheKeys", "[\"old\"]");
		PlayerPrefs.SetString("old", Json(new TestingData { playerId = "earlier", tag = tag + "-old", data = "{}" }));
		GameScene.analytics = true;
		try {
			PlayToGearAndEnd();
		} finally {
			GameScene.analytics = false;
		}
		Until(() => PlayerPrefs.GetString("TestCacheKeys") == "[]");
		Assert.Equal("", PlayerPrefs.GetString("old"));

		ParseInstanceCollection list = new ParseClass("/classes/Testing").List();
		Until(() => list.isDone);
		Assert.Contains(list.items, i => i.Get<string>("Tag") == tag + "-old");
		Assert.Equal(2, list.items.Length);
		JObject sent = JObject.Parse(list.items.Single(i => i.Get<string>("Tag") == null).Get<string>("Data"));
		JToken section = JObject.Parse((string)sent["data"])["sectionDatas"].Single();
		Assert.Equal("LevelDesignSection_0", (string)section["sectionName"]);
		Assert.Single(section["deathDatas"]);
		Assert.Equal(new[] { "D", "A" }, section["inputDatas"].Select(d => (string)d["type"]));
		Assert.True(section["trackDatas"].Count() > 5);
	}

	[Fact]
	public void SessionsAreListedDownloadedToFilesAndDeleted() {
		PurgeServer();
		string dir = Dir();
		ParseInstance pi = new ParseClass("/classes/Testing").New();
		pi.Set("Data", Json(Session()));
		pi.Set("Tag", "12s");
		pi.Create(null);
		Until(() => pi.isDone);
		Assert.Null(pi.error);

		TestingDataDownloader downloader = null;
		Engine.Load(() => {
			Transform prefabs = GameScene.Go("Prefabs").transform;
			prefabs.gameObject.SetActive(false);
			ScrollCell cell = GameScene.Go("cell", prefabs).AddComponent<RectTransform>().gameObject.AddComponent<ScrollCell>();
			cell.playerIdField = GameScene.Label("id", cell.transform, "");
			cell.verionField = GameScene.Label("version", cell.transform, "");
			cell.dateTimeField = GameScene.Label("date", cell.transform, "");
			cell.lengthField = GameScene.Label("length", cell.transform, "");
			cell.buttonText = GameScene.Label("button", cell.transform, "");
			downloader = GameScene.Add<TestingDataDownloader>("Downloader");
			downloader.scrollCellPrefab = cell.gameObject;
			downloader.scrollViewRightContentTrans = GameScene.Go("right").AddComponent<RectTransform>();
			downloader.scrollViewLeftContentTrans = GameScene.Go("left").AddComponent<RectTransform>();
		});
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
		File.WriteAllText(Dir() + "p1.dat", Json(Session()));
		TestAnalyticsMgr mgr = null;
		Application.isPlaying = false;
		Engine.Load(() => {
			Transform prefabs = GameScene.Go("Prefabs").transform;
			prefabs.gameObject.SetActive(false);
			foreach (string name in new[] { "textDot", "dirLeftDot", "dirRightDot", "buttonDot" }) {
				AnalyticsDot dot = GameScene.Add<AnalyticsDot>(name, prefabs);
				dot.gameObject.AddComponent<SpriteRenderer>();
				dot.text = GameScene.Add<TextMesh>("text", dot.transform);
				dot.text.gameObject.AddComponent<MeshRenderer>();
				Resources.Register("TestingAnalytics/" + name, dot.gameObject);
			}
			mgr = GameScene.Add<TestAnalyticsMgr>("TestAnalyticsMgr");
			mgr.enable = true;
		});
		mgr.LoadFiles();
		Transform level = mgr.transform.GetChild(0);
		Assert.Equal(6, level.childCount);
		Transform death = level.Find("S_0_death_1.5");
		Assert.Equal(Color.red, death.GetComponent<SpriteRenderer>().color);
		Assert.Equal(new Vector3(1, 2, 0), death.position);
		Assert.Equal(Color.blue, level.Find("S_0_input_0.68").GetComponent<SpriteRenderer>().color);
		Assert.All(level.Cast<Transform>(), t => Assert.False(t.gameObject.activeSelf));

		mgr.showDeathData = mgr.showInputData = mgr.showTrackData = true;
		mgr.showTimeLength = 5;
		mgr.CheckSectionData();
		Assert.Equal(5, level.Cast<Transform>().Count(t => t.gameObject.activeSelf));
		Assert.False(level.Find("S_0_track_8").gameObject.activeSelf);

		mgr.clip = new AnimationClip();
		mgr.animationEndTime = 10;
		mgr.GenerateAnimation();
		AnimationCurve x = mgr.clip.curves[("", typeof(Transform), "localPosition.x")];
		Assert.Equal(new[] { 65f, 68f, 10f, 30f }, new[] { 0.65f, 0.68f, 2f, 8f }.Select(x.Evaluate));
	}

	[Fact]
	public void ADeathKeepsTheCurrentSectionName() {
		PlayerPrefs.SetString("currSectionName", "");
		PlayToGearAndEnd();
		Assert.Equal("LevelDesignSection", PlayerPrefs.GetString("currSectionName"));
		Assert.Equal("LevelDesignSection", PlayerDataMgr.Instance.UnPersistSectionData());
	}
}
