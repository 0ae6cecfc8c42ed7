using UnityEngine;

/// <summary>
/// Runs one talk box for Talkr.
/// </summary>
public interface ITalkBoxController {
	BoxControlState GetState();
	void SetWaitTime(float time);
	void OnAllMessageFinished();
	void OnClear(float duration, System.Action callback);
	void Start(MessageStream ms, System.Action doneCallback, GameObject target, bool enableLocalized);
	void OnUpdate(float dt);
}
