// Stand-in for the Unity engine: Application, Resources, scene loading, PlayerPrefs and SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine {
	public static class Application {
		public static bool isPlaying = true;
		public static string productName = "Game";
		public static string persistentDataPath {
			get {
				string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), productName);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		/// <summary>
		/// Only raises the engine's flag; Unity closes the player.
		/// </summary>
		public static void Quit() { Engine.quitRequested = true; }
	}

	public class TextAsset : Object {
		public string text { get; internal set; }
	}

	public class ResourceRequest : AsyncOperation {
		public Object asset { get; internal set; }
	}

	// Text assets are files under the output's Resources folder; anything else is what the host or a
	// test registered under that path, or null, as for a missing asset.
	public static class Resources {
		static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

		public static void Register(string path, Object asset) { registered[path] = asset; }

		public static Object Load(string path, Type type) {
			if (registered.TryGetValue(path, out Object asset) && type.IsInstanceOfType(asset)) return asset;
			if (type != typeof(TextAsset) && type != typeof(Object)) return null;
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
			return file == null ? null : new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(file) };
		}
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		// Finishes on the next frame.
		public static ResourceRequest LoadAsync<T>(string path) where T : Object {
			ResourceRequest request = new ResourceRequest();
			int frame = Time.frameCount;
			Action done = null;
			done = () => {
				if (Time.frameCount == frame) return;
				request.asset = Load<T>(path);
				request.isDone = true;
				Engine.Tick -= done;
			};
			Engine.Tick += done;
			return request;
		}
	}

	public static class PlayerPrefs {
		static Dictionary<string, string> values;
		static string File_ { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, string> Values {
			get {
				if (values == null) values = File.Exists(File_) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(File_)) : new Dictionary<string, string>();
				return values;
			}
		}
		public static string GetString(string key) { return Values.TryGetValue(key, out string v) ? v : ""; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void DeleteKey(string key) { Values.Remove(key); }
		/// <summary>
		/// Values reach the file only here; Unity also writes them when the application quits.
		/// </summary>
		public static void Save() { File.WriteAllText(File_, JsonConvert.SerializeObject(Values)); }
	}

	public static class SystemInfo {
		public static string deviceUniqueIdentifier { get { return Environment.MachineName.GetHashCode().ToString("x8"); } }
	}
}

namespace UnityEngine.SceneManagement {
	public struct Scene {
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager {
		static readonly Dictionary<int, Action> builders = new Dictionary<int, Action>();
		static int active = -1, pending = -1;

		// The host registers the builder of each scene it knows.
		public static void Register(int buildIndex, Action build) { builders[buildIndex] = build; }

		public static Scene GetActiveScene() { return new Scene { buildIndex = active }; }

		// Runs the builder now; LoadScene from the game waits for the end of the frame, as Unity does.
		public static void Open(int buildIndex) {
			active = buildIndex;
			foreach (GameObject go in Engine.objects.ToArray())
				if (!go.destroyed && go.transform.parent == null && !go.keepOnLoad) Engine.DestroyNow(go);
			Engine.Load(builders[buildIndex]);
		}

		public static void LoadScene(int sceneBuildIndex) { pending = sceneBuildIndex; }

		internal static void LoadPending() {
			if (pending < 0) return;
			int index = pending;
			pending = -1;
			Open(index);
		}
	}
}
