/*
 * Starts the named conversation the first time a collider tagged "SHI" enters, and ignores all
 * later entries.
 */
using UnityEngine;

public class MessageTrigger : MonoBehaviour {

	public string sectionName;

	private bool showed;

	void OnTriggerEnter2D(Collider2D other) {
		var tag = other.gameObject.tag;
		if (tag == "SHI" && !showed) {
            PELTARO.SingletonMonoBehaviourClassSimple<Talkr>.instance.StartTalk(TalkBox.TalkboxType.Other,sectionName,null,null);
			// The flag is never cleared here, so the talk happens once per object lifetime.
			showed = true;
		}
	}

}
