/*
 * Saves and restores the current game section's name through PlayerPrefs.
 */
using UnityEngine;

public class PlayerDataMgr : MonoBehaviour
{
	static PlayerDataMgr _instance;
	public static PlayerDataMgr Instance
	{
		get
		{
			if (_instance == null) _instance = FindObjectOfType<PlayerDataMgr>();
			return _instance;
		}
	}
	GameLogicMgr logic;

	public void PersistSectionData()
	{
		GameSection gs = logic.currGameSection;
		// With no current section nothing is written, so any earlier saved name stays.
		if (gs == null) return;
		PlayerPrefs.SetString("currSectionName", gs.name);
	}

	public string UnPersistSectionData()
	{
		string sectionName = PlayerPrefs.GetString("currSectionName");
		return sectionName;
	}

	// Use this for initialization
	void Start()
	{
		// PersistSectionData reads through this reference, so it must not run before Start.
		logic = GameLogicMgr.Instance;
	}
}
