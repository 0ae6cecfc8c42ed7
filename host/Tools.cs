// The analytics tools' scene (started with --tools), built in code as the Unity tool scene would be:
// the downloader with its cell template and two lists, and the viewer worked in edit mode, with
// blank placeholder prefabs for its dots. The commands do what the buttons and the inspector do.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class ToolScene {
	// Where the tools read and write, relative to where the host runs, as in the Unity project.
	public const string DataDir = "Assets/Resources/TestData/";

	public static TestingDataDownloader downloader;
	public static TestAnalyticsMgr viewer;

	public static void Build() {
		Directory.CreateDirectory(DataDir);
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

		foreach (string name in new[] { "textDot", "dirLeftDot", "dirRightDot", "buttonDot" }) {
			AnalyticsDot dot = GameScene.Add<AnalyticsDot>(name, prefabs);
			dot.gameObject.AddComponent<SpriteRenderer>();
			dot.text = GameScene.Add<TextMesh>("text", dot.transform);
			dot.text.gameObject.AddComponent<MeshRenderer>();
			Resources.Register("TestingAnalytics/" + name, dot.gameObject);
		}
		Resources.Register("TestingAnalytics/line_black", new Texture2D(4, 4));
		viewer = GameScene.Add<TestAnalyticsMgr>("TestAnalyticsMgr");
		viewer.enable = true;
		viewer.showDeathData = viewer.showInputData = viewer.showTrackData = true;
	}

	// One command; false for quit. The downloader runs in play mode; the viewer's calls are made in
	// edit mode, as from its inspector.
	public static bool Run(string[] word) {
		int n = word.Length > 1 ? int.Parse(word[1], CultureInfo.InvariantCulture) : 0;
		switch (word[0]) {
			case "sessions":
				SceneManager.Open(0);
				// The server answers in real time.
				for (int i = 0; i < 500 && downloader.scrollViewRightContentTrans.childCount == 0; i++) {
					Engine.Step();
					Thread.Sleep(10);
				}
				Console.Write(Cells(downloader.scrollViewRightContentTrans));
				break;
			case "download":
			case "delete":
				(word[0] == "download" ? downloader.scrollViewRightContentTrans : downloader.scrollViewLeftContentTrans).GetChild(n).GetComponent<ScrollCell>().OnDownloadButtonClick();
				Engine.Step();
				Console.Write(Cells(downloader.scrollViewLeftContentTrans));
				break;
			case "files": Console.Write(Cells(downloader.scrollViewLeftContentTrans)); break;
			case "load": InEditMode(viewer.LoadFiles); break;
			case "window":
				viewer.currSectionStartTime = float.Parse(word[1], CultureInfo.InvariantCulture);
				viewer.showTimeLength = float.Parse(word[2], CultureInfo.InvariantCulture);
				InEditMode(viewer.CheckSectionData);
				break;
			case "show": Console.Write(Show()); break;
			case "quit": return false;
			default: Console.WriteLine("commands: sessions, download N, files, delete N, load, window START LENGTH, show, quit"); break;
		}
		return true;
	}

	static void InEditMode(Action call) {
		Application.isPlaying = false;
		try {
			call();
		} finally {
			Application.isPlaying = true;
		}
	}

	static string Cells(Transform list) {
		return string.Concat(list.Cast<Transform>().Select((t, i) => {
			ScrollCell c = t.GetComponent<ScrollCell>();
			return string.Format("  {0}: {1} | {2} | {3} | {4}{5}\n", i, c.playerIdField.text, c.verionField.text, c.dateTimeField.text, c.lengthField.text, string.IsNullOrEmpty(c.fileName) ? "" : " | " + c.fileName);
		}));
	}

	// The two lists, then each visible dot: its section, kind (death, input, track), position and time.
	public static string Show() {
		string dots = string.Concat(viewer.transform.Cast<Transform>().SelectMany(level => level.Cast<Transform>())
			.Where(d => d.gameObject.activeSelf && d.GetComponent<SpriteRenderer>().enabled)
			.Select(d => {
				string[] p = d.name.Split('_');
				return string.Format(CultureInfo.InvariantCulture, "  {0} {1} at ({2:F1}, {3:F1}) t={4}\n", string.Join("_", p.Take(p.Length - 2)), p[p.Length - 2], d.position.x, d.position.y, p[p.Length - 1]);
			}));
		return "sessions:\n" + Cells(downloader.scrollViewRightContentTrans) + "files:\n" + Cells(downloader.scrollViewLeftContentTrans) + "dots:\n" + dots;
	}
}
