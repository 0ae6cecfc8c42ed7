// The start: builds the scene, then runs frames in simulated time on the commands read from
// standard input (press, release, tap, wait, show, quit), printing the game's log as it goes.
// With --tools it builds the analytics tools' scene instead (host/Tools.cs).
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program {
	public static void Main(string[] args) {
		GameScene.analytics = Array.IndexOf(args, "--analytics") >= 0 || Environment.GetEnvironmentVariable("GAME_ANALYTICS") == "1";
		bool tools = Array.IndexOf(args, "--tools") >= 0;
		SceneManager.Register(0, tools ? ToolScene.Build : GameScene.Build);
		SceneManager.Open(0);
		string line;
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null) {
			string[] word = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (word.Length == 0 || word[0].StartsWith("#")) continue;
			Console.WriteLine("> " + line.Trim());
			try {
				if (!(tools ? ToolScene.Run(word) : Run(word))) break;
			} catch (Exception e) {
				Console.WriteLine("Error: " + e);
			}
		}
	}

	// One command; false for quit.
	static bool Run(string[] word) {
		KeyCode key = KeyCode.None;
		if (word.Length > 1 && word[0] != "wait" && !Enum.TryParse(word[1], true, out key)) {
			Console.WriteLine("unknown key: " + word[1]);
			return true;
		}
		switch (word[0]) {
			case "press": Input.Press(key); break;
			case "release": Input.Release(key); break;
			case "tap":
				Input.Press(key);
				Engine.Step();
				Input.Release(key);
				Engine.Step();
				break;
			case "wait": Engine.Run(float.Parse(word[1], CultureInfo.InvariantCulture)); break;
			case "show": Console.WriteLine(Show()); break;
			case "quit": return false;
			default: Console.WriteLine("commands: press KEY, release KEY, tap KEY, wait SECONDS, show, quit"); break;
		}
		return true;
	}

	// The section, the hero's state and position, the camera's position, the open menu, whether
	// play has started (GameLogicMgr.StartPlay), and the camera's mask and overlay text while shown.
	public static string Show() {
		GameLogicMgr logic = GameScene.logic;
		string section = logic.currGameSection != null ? logic.currGameSection.sectionName : logic.currSection != null ? logic.currSection.sectionName : "-";
		PlayerControllerDemo hero = GameScene.hero;
		Vector3 h = hero.transform.position, c = GameScene.cam.transform.position;
		MenuMgr menus = UnityEngine.Object.FindObjectOfType<MenuMgr>();
		string menu = menus != null && menus.IsShowed && menus.currMenu != null ? menus.currMenu.name : "-";
		SpriteRenderer mask = GameScene.cam.mask;
		TextMesh text = GameScene.cam.overlayText;
		string screen = (mask.enabled && mask.gameObject.activeInHierarchy ? string.Format(CultureInfo.InvariantCulture, " | mask: {0} {1:F2}", mask.color.r > 0.5f ? "white" : "black", mask.color.a) : "")
			+ (text.gameObject.activeInHierarchy && text.color.a > 0 ? string.Format(CultureInfo.InvariantCulture, " | text: \"{0}\" {1:F2}", text.text, text.color.a) : "");
		return string.Format(CultureInfo.InvariantCulture, "[t={0:F2}] section: {1} | hero: {2}{3} at ({4:F1}, {5:F1}) | camera: ({6:F1}, {7:F1}) | menu: {8}{9}{10}",
			Time.unscaledTime, section, hero.GetState() != null ? hero.GetState().ToString() : "-", hero.gameObject.activeInHierarchy ? "" : " (hidden)", h.x, h.y, c.x, c.y, menu, logic.IsStartPlay ? " | playing" : "", screen);
	}
}
