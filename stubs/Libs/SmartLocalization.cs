// Replacement for SmartLocalization, written from the game's calls: loads the key=value language files shipped under Resources/Languages.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SmartLocalization {
	public class SmartCultureInfo {
		public string languageCode;
	}

	public class LanguageManager : MonoBehaviour {
		static LanguageManager instance;
		Dictionary<string, string> texts = new Dictionary<string, string>();

		public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }
		public event System.Action<LanguageManager> OnChangeLanguage;

		public static LanguageManager Instance {
			get {
				if (instance == null) {
					var go = new GameObject("LanguageManager");
					DontDestroyOnLoad(go);
					instance = go.AddComponent<LanguageManager>();
					instance.ChangeLanguage("en");
				}
				return instance;
			}
		}

		public void ChangeLanguage(string languageCode) {
			var file = Resources.Load<TextAsset>("Languages/" + languageCode);
			if (file == null) {
				Debug.LogError("LanguageManager: language not found: " + languageCode);
				return;
			}
			texts.Clear();
			foreach (var line in file.text.Split('\n')) {
				int i = line.IndexOf('=');
				if (i > 0)
					texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).TrimEnd('\r');
			}
			CurrentlyLoadedCulture = new SmartCultureInfo { languageCode = languageCode };
			if (OnChangeLanguage != null) OnChangeLanguage(this);
		}

		public string GetTextValue(string key) {
			string value;
			if (texts.TryGetValue(key, out value))
				return value;
			Debug.LogError("LanguageManager: no key " + key + " in " + CurrentlyLoadedCulture.languageCode);
			return null;
		}
	}

	// The library's component that keeps its UI Text on a key of the loaded language.
	public class LocalizedText : MonoBehaviour {
		public string localizedKey;
		LanguageManager manager;

		void Start() {
			manager = LanguageManager.Instance;
			manager.OnChangeLanguage += OnChangeLanguage;
			OnChangeLanguage(manager);
		}

		void OnDestroy() {
			if (manager != null) manager.OnChangeLanguage -= OnChangeLanguage;
		}

		void OnChangeLanguage(LanguageManager languageManager) {
			GetComponent<Text>().text = languageManager.GetTextValue(localizedKey);
		}
	}
}
