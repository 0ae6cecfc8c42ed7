using UnityEngine;

/// <summary>
/// Receives the keys InputMgr dispatches while its channel is open.
/// </summary>
public interface IInputEventHandler {
	void KeyDown(KeyCode key);
	void KeyUp(KeyCode key);
}
