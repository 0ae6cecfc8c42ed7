/*
 * Acts as a launch section: on entry it starts an asynchronous load of the next section, named by
 * nextSectionName or, when that is null, by defaultNextSectionName. The load callback raises a
 * flag, and Update reacts to it by looking that section up and pushing it.
 */
using UnityEngine;
using SmartLocalization;

public class LogicSectionFirst : LogicSection
{
	static LogicSectionFirst _instance;
	public static LogicSectionFirst Instance
	{
		get
		{
			if (_instance == null) _instance = FindObjectOfType<LogicSectionFirst>();
			return _instance;
		}
	}

	/// <summary>
	/// Set by the load callback and cleared in Update, so each finished load leads to a single
	/// push.
	/// </summary>
	bool isSectionResourceLoaded = false;

	public string nextSectionName = null;

	string defaultNextSectionName;

	public override void OnSectionEnter(LogicSection section)
	{
		Debug.Log("first [OnSectionEnter]");
		if (nextSectionName != null)
		{
			isSectionResourceLoaded = false;
			StartCoroutine(GameLogicMgr.Instance.LoadSectionAsync(nextSectionName, (go) =>
			{
				isSectionResourceLoaded = true;
			}
			));
		}
		else
		{
			isSectionResourceLoaded = false;
			StartCoroutine(GameLogicMgr.Instance.LoadSectionAsync(defaultNextSectionName, (go) =>
			{
				isSectionResourceLoaded = true;
			}
			));
		}
	}

	public override void OnSectionLeave(LogicSection section)
	{
		gameObject.SetActive(false);
	}

	public override void OnSectionReset()
	{
		// Each level item held by the section gets its own reset call.
		foreach (ILevelItem item in levelItems)
		{
			item.OnReset();
		}
	}

	// Use this for initialization
	void Start()
	{

	}

	// Update is called once per frame
	void Update()
	{
		if (isSectionResourceLoaded)
		{
			LogicSection ls = null;

			if (nextSectionName != null)
			{
				ls = GameLogicMgr.Instance.GetSection(nextSectionName);
			}
			else
			{
				ls = GameLogicMgr.Instance.GetSection(defaultNextSectionName);
			}

			// Cleared before the push so later frames do not push the same section again.
			isSectionResourceLoaded = false;
			GameLogicMgr.Instance.PushSection(ls, false, 0, 2);
		}
	}
}
