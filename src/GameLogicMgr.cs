/*
 * Drives the game's flow between two kinds of child sections: LogicSection components, indexed by
 * their own sectionName, and GameSection components, indexed by their GameObject name, both
 * gathered in Awake including inactive children. Start resolves the player and camera controllers
 * and then enters the "first" LogicSection, or else the GameSection flagged isFirst. The
 * PushSection overloads make one section current by calling leave on the old one and enter on the
 * new one. When a mask is requested, the swap happens while a full-screen overlay is opaque, with
 * input disabled for the transition. The class also keeps a play timer, pause and tutorial dimming
 * with Time.timeScale, game end, and a lazily found static Instance.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

// 管理游戏流程
public class GameLogicMgr : MonoBehaviour {
	static GameLogicMgr _instance;

	public float transitionFadeinTime = 2f;
	public float transitionFadeoutTime = 2f;
	/// <summary>
	/// Private, so it is changed only through SetTransitionWaitTime; it is the hold at full mask
	/// opacity between fade-in and fade-out in the GameSection transition.
	/// </summary>
	private float transitionWaitTime = 1f;

	public LogicSection currSection {
		get {
			return _currSection;
		}
	}

	public GameSection currGameSection {
		get {
			return _currGameSection;
		}
	}

	public bool IsGameEnd {
		get {
			return isGameEnd;
		}
	}

	public bool IsStartPlay {
		get {
			return realStartPlay;
		}
	}

	public Dictionary<string, GameSection> GameSectionDic {
		get {
			return gameSectionDic;
		}
	}

	/// <summary>
	/// Keyed by LogicSection.sectionName; the Hashtable indexer returns null for a missing key,
	/// which Start relies on.
	/// </summary>
	Hashtable sectionMap = new Hashtable();
	Dictionary<string, GameSection> gameSectionDic = new Dictionary<string, GameSection>();
	public void EndPlay() {
		// Measured with realtimeSinceStartup, so pausing via Time.timeScale does not stop the
		// clock; if StartPlay was never called, startTime is still -1 and the total is one second
		// too large.
		float totalTime = Time.realtimeSinceStartup - startTime;
		Debug.Log("totalTime: " + totalTime);
		// Only an empty text is written, so the first EndPlay after ClearLevelTimeText wins:
		// starting at 10.0 s and ending at 73.456 s shows "Total: 63.46s", and later calls only
		// log.
		if (timeText != null && timeText.text == string.Empty) {
			timeText.text = "Total: " + totalTime.ToString("F2") + "s";
		}
	}

	public void StartPlay() {
		// -1 is the "not started" sentinel, so repeated StartPlay calls keep the first start time
		// until ClearLevelTimeText resets it.
		if (startTime < 0) {
			startTime = Time.realtimeSinceStartup;
		}

		realStartPlay = true;
	}
	public GameObject playerControllerGo;
	public IPlayerController playerController;
	public GameObject cameraControllerGo;
	public ICameraController cameraController;
	public string languageCode;
	[HideInInspector]
	public int selFirstGameSection;
	public TextMesh timeText;
	float startTime = -1f;

	bool isPause = false;
	bool isGameEnd;
	bool realStartPlay;

	public bool debug = false;
    [HideInInspector]
    public int currTutorialIndex;

	public LogicSection GetSection(string name) {
		return (LogicSection)sectionMap[name];
	}

	private void Awake() {
		// find all game sections
		Component[] sections = GetComponentsInChildren(typeof(LogicSection), true);
		foreach (Component component in sections) {
			LogicSection section = (LogicSection)component;
			section.logicMgr = this;
			// Hashtable.Add throws on a repeated sectionName, so two LogicSections with the same
			// name stop registration here.
			sectionMap.Add(section.sectionName, section);
		}

		sections = GetComponentsInChildren(typeof(GameSection), true);
		foreach (Component component in sections) {
			GameSection section = (GameSection)component;
			section.sectionName = section.gameObject.name;
			// The error names the colliding key because the following Add throws on a repeated
			// name and stops the loop.
			if (GameSectionDic.ContainsKey(section.sectionName)) {
				Debug.LogError("key already exist! key: " + section.sectionName);
			}
			gameSectionDic.Add(section.sectionName, section);
		}
	}

	/// <summary>
	/// A coroutine: the caller must run it with StartCoroutine; it polls once per frame until
	/// loading finishes, then hands the callback a fresh instance.
	/// </summary>
	public IEnumerator LoadSectionAsync(string fileName, Action<GameObject> callback) {
		ResourceRequest resourceRequest = Resources.LoadAsync<GameObject>(fileName);
		while (!resourceRequest.isDone) {
			yield return 0;
		}

		GameObject go = (GameObject)resourceRequest.asset;
		GameObject goInstance = GameObject.Instantiate<GameObject>(go);
		if (callback != null) {
			callback(goInstance);
		}
	}

	public void LoadSection(string fileName, Action<GameObject> callback) {
		// Unlike the async version, the callback receives the loaded prefab asset itself and not
		// an instance of it.
		GameObject resource = Resources.Load<GameObject>(fileName);
		if (callback != null) {
			callback(resource);
		}
	}

	/// <summary>
	/// Builds a new dictionary on each call and leaves gameSectionDic untouched, though it still
	/// overwrites each section's sectionName with its GameObject name.
	/// </summary>
	public Dictionary<string, GameSection> CollectGameSections() {

		// find all game sections
		Component[] sections = GetComponentsInChildren(typeof(GameSection), true);
		Dictionary<string, GameSection> dic = new Dictionary<string, GameSection>();
		foreach (Component component in sections) {
			GameSection section = (GameSection)component;
			section.sectionName = section.gameObject.name;
			if (dic.ContainsKey(section.sectionName)) {
				Debug.LogError("key already exist! key: " + section.sectionName);
			}
			dic.Add(section.sectionName, section);
		}

		return dic;
	}

	void Start() {
        DOTween.Init(false, true, LogBehaviour.Verbose);
		// In debug mode, no section is entered, the cursor stays visible and the controllers and
		// language are not set up.
		if (debug)
			return;
		Cursor.visible = false;
        playerController = (IPlayerController)playerControllerGo.GetComponent(typeof(IPlayerController));
        cameraController = (ICameraController)cameraControllerGo.GetComponent(typeof(ICameraController));

		// A missing "first" key yields null here, which selects the GameSection fallback.
		LogicSection  section = (LogicSection)sectionMap["first"];
		if (section != null) {
			PushSection(section, false, 0f, 2f);
		} else {
			// "first" not found. let's search gameSection

			GameSection gameSection = null;
			// Takes the first isFirst match in dictionary enumeration order, so with several
			// flagged sections the choice is not fixed by the hierarchy.
			foreach (KeyValuePair<string, GameSection> pair in gameSectionDic) {
				if (pair.Value.isFirst) {
					gameSection = pair.Value;
					break;
				}
			}
			if (gameSection == null) {
				Debug.LogError("First section not found! please check!");
				return;
			}

			TestAnalyticsMgr.Instance.SessionStart();
			PushSection(gameSection, false, 0f, 2f);
		}
        SmartLocalization.LanguageManager.Instance.ChangeLanguage(languageCode);
	}

	public void ReLoadCurrentSection() {
		// Re-pushing the current section calls its own leave and then enter, with itself as both
		// next and previous section.
		PushSection(currSection, false, 0f, 2f);
	}

	public void ClearLevelTimeText() {
		if (timeText != null) {
			timeText.text = string.Empty;
		}

		startTime = -1f;
	}

	public void RegisterLevelItem(LogicSection secion, ILevelItem item) {
		if (secion != null) {
			secion.AddLevelItem(item);
		}
	}

	public void RegisterLevelItem(GameSection secion, ILevelItem item) {
		if (secion != null) {
			
		}
	}

	public void UnRegisterLevelItem(LogicSection secion, ILevelItem item) {
		secion.RemoveLevelItem(item);
	}

	// 获取GameSection
	public GameSection GetGameSection(string sectionName) {
		if (gameSectionDic.ContainsKey(sectionName)) {
			return gameSectionDic[sectionName];
		}
		return null;
	}
	
	/// <summary>
	/// Uses fadeinTime for the fade to black, but the fade back uses the transitionFadeoutTime
	/// field; input comes back only after both tweens finish.
	/// </summary>
	public void PushSection(LogicSection section, bool needMask = false, float fadeinTime = 0, float fadeoutTime = 2) {
		if (currSection != null) {
			LogicSection prevSection = _currSection;
			_currSection.OnSectionLeave(section);
			if (needMask) {
				InputMgr.Instance.EnableInput(playerController, false);
				SpriteRenderer mask = CameraControllerNew.Instance.overlayMask;
				mask.enabled = true;
				Color c = Color.black;
				c.a = 0;
				mask.color = c;
				mask.DOFade(1f, fadeinTime).OnComplete(() => {
					mask.DOFade(0f, transitionFadeoutTime).OnComplete(() => {
						InputMgr.Instance.EnableInput(playerController, true);
					});
				});
			}

			// Assigned before OnSectionEnter so the entering section already sees itself as
			// currSection.
			_currSection = section;
            section.OnSectionEnter(prevSection);
		} else {
			_currSection = section;
			section.OnSectionEnter(null);
		}
	}

	public void GameEnd() {
		isGameEnd = true;
		// Null is passed as the next section because nothing follows the end.
		if (_currGameSection != null) {
			_currGameSection.OnSectionLeave(null);
		}

		TestAnalyticsMgr.Instance.SessionEnd();
	}

	public void ReloadGame() {
		realStartPlay = false;
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
	}

	public void PushSection(string name) {
		GameSection section = GetGameSection(name);
		if (section != null) {
			// Lookups by name always use the masked transition and silently do nothing for an
			// unknown name.
			PushSection(section, true, 0f, 2f);
		}
	}

	private void _PushSection(GameSection section) {
		if (_currGameSection != null) {
			GameSection prevSection = _currGameSection;
			_currGameSection.OnSectionLeave(section);
			_currGameSection = section;
			if (!section.isEnd) {
				section.OnSectionEnter(prevSection);
				section.SetupFirtBlock();
			}
		} else {
			_currGameSection = section;
			section.OnSectionEnter(null);
			section.SetupFirtBlock();
		}
	}

	public void SetTransitionMaskColor(float color) {
		SpriteRenderer mask = CameraControllerNew.Instance.overlayMask;
		// Sets only the grey level at full alpha: 0.5 gives mid grey; the masked GameSection
		// transition then keeps this RGB and fades only alpha.
		mask.color = new Color(color, color, color);
	}

	public void SetTransitionFadeinTime(float time) {
		transitionFadeinTime = time;
	}

	public void SetTransitionFadeoutTime(float time) {
		transitionFadeoutTime = time;
	}

	public void SetTransitionWaitTime(float time) {
		transitionWaitTime = time;
	}

	public void PushSection(GameSection section, bool needMask = false, float fadeinTime = 0, float fadeoutTime = 2) {
		// Once the game has ended, every later push is ignored; a section marked isEnd ends the
		// game instead of being entered.
		if (isGameEnd) {
			return;
		}

		if (section != null && section.isEnd) {
			GameEnd();
			return;
		}

		InputMgr.Instance.EnableInput(false);

		if (needMask) {
			SpriteRenderer mask = CameraControllerNew.Instance.overlayMask;
			mask.enabled = true;
			// Alpha is reset to 0 but RGB is kept, so the colour chosen with
			// SetTransitionMaskColor is used for the fade.
			mask.color = new Color(mask.color.r, mask.color.g, mask.color.b, 0);
			// Order: fade in, hold for transitionWaitTime, swap sections while opaque, fade out,
			// then re-enable input; input is turned off again right after the swap so it stays off
			// during the fade-out.
			Sequence seq = DOTween.Sequence();
			seq.Append(mask.DOFade(1f, transitionFadeinTime));
			Debug.Log("transitionWaitTime: " + transitionWaitTime);
			seq.AppendInterval(transitionWaitTime);
			seq.AppendCallback(() => {
				_PushSection(section);
                InputMgr.Instance.EnableInput(false);
			});
			seq.Append(mask.DOFade(0f, transitionFadeoutTime));
			seq.AppendCallback(() => {
				InputMgr.Instance.EnableInput(true);
			});

		} else {
			_PushSection(section);
			InputMgr.Instance.EnableInput(true);
		}
	}

	public void SkipSection() {
		if (currSection != null) {
			currSection.OnSectionSkip();
		}

		if (_currGameSection != null) {
			_currGameSection.OnSectionSkip();
		}
	}

    // show tutorial info
    public void ShowTutorial(int index)
    {
        // Freezes time and dims the screen; to undo it, call Pause(false, true, true) so the mask
        // fades out and timeScale is restored.
        Pause(true, true, true, index);
    }

    public void Pause(bool _isPuase, bool timeScale = false, bool showTutorial = false, int tutorialIndex = 0)
    {
		isPause = _isPuase;
        Debug.Log("isPause: " + isPause);
      
        // Stored on every call, including unpause, where it resets to the default 0 unless passed.
        currTutorialIndex = tutorialIndex;
        if (_isPuase)
        {
            if (timeScale)
            {
                Time.timeScale = 0;
            }

            if(showTutorial)
            {
                SpriteRenderer mask = CameraControllerNew.Instance.overlayMask;

                Color c = Color.black;
                c.a = 0f;
                mask.color = c;
                mask.enabled = true;
                // SetUpdate(true) runs the tween on unscaled time, so the fade still plays while
                // Time.timeScale is 0; it dims black to 65% opacity.
                mask.DOFade(0.65f, 0.2f).SetUpdate(true);
            }
        } else
        {
            if (showTutorial)
            {
                SpriteRenderer mask = CameraControllerNew.Instance.overlayMask;

                // timeScale is restored only after the fade-out completes, so the game stays
                // frozen for the 0.2 s fade.
                mask.DOFade(0f, 0.2f).SetUpdate(true).OnComplete(() => {
                    mask.enabled = false;

                    if (timeScale)
                    {
                        Time.timeScale = 1;
                    }
                });
            } else
            {
                if (timeScale)
                {
                    Time.timeScale = 1;
                }
            }

	    }

	    if (_currGameSection != null) {
		    // The pause state is forwarded only to the current GameSection, not to the
		    // LogicSection.
		    _currGameSection.OnSectionPause(isPause);
	    }
	}

    public bool IsPause()
    {
        return isPause;
    }

	public void Reset() {
		if (_currSection != null) {
			_currSection.OnSectionReset();
		}

		if (_currGameSection != null) {
			_currGameSection.OnSectionReset();
		}
	}

	public void ChangePlayerController(GameObject playerGo) {
		playerControllerGo = playerGo;
        playerController = (IPlayerController)playerControllerGo.GetComponent(typeof(IPlayerController));
        if (playerControllerGo == null || playerController == null) {
			Debug.LogError("failed to change player controller");
		}
	}

	LogicSection _currSection;
	GameSection _currGameSection;
	public static GameLogicMgr Instance
	{
		get
		{
			// Lazily found with FindObjectOfType on first access, and again while none is cached;
			// it stays null if the scene has no GameLogicMgr.
			if (_instance == null)
			{
				_instance = FindObjectOfType<GameLogicMgr>();
			}
			return _instance;
		}
	}
}
