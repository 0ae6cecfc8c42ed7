/*
 * Sits on the parent of an NPCPlayer and passes calls with plain string or int arguments down to
 * it. The child is found once in Awake.
 */
using UnityEngine;

public class NPCPlayerProxy : MonoBehaviour {
	NPCPlayer npc;
	Animator animator;
	// Use this for initialization
	void Awake () {
		npc = GetComponentInChildren<NPCPlayer>();
		if (npc == null) {
			Debug.LogError("npc not found proxy not work!");
		}
		animator = GetComponent<Animator>();
	}

	public void SetDirection(int dir) {
		npc.SetDirection(dir);
	}

	public void Talk(string id) {
		npc.Talk (id);
	}

	public void StoryTalk(string id) {
		npc.StoryTalk (id);
	}

	public void SetTalkrId (string id) {
		ITalkrIdSettable settable = (ITalkrIdSettable)npc.GetComponent (typeof(ITalkrIdSettable));
		if (settable != null) {
			settable.SetTalkrId (id);
		}
	}

	public void ChangeFatBoyState(string state) {
		npc.ChangeFatBoyState(state);
	}

	/// <summary>
	/// Any value above zero enables tips, and zero or a negative value disables them.
	/// </summary>
	public void SetCanDoTipsAction(int can) {
		npc.GetComponent<TalkrContrlTipsHandler>().SetCanDoTipsAction(can > 0 ? true : false);
	}

	/// <summary>
	/// Only the two listed names play a sound, and any other name is ignored.
	/// </summary>
	public void PlaySfxSound(string name) {
		switch (name) {
		case "FatBoyJumpLantern":
			SoundMgr.Instance.PlaySfx (name);
			break;
		case "FatBoyJumpFloor":
			SoundMgr.Instance.PlaySfx (name);
			break;
		}
	}
}
