using UnityEngine;

/// <summary>
/// The camera as GameLogicMgr and the sections see it.
/// </summary>
public interface ICameraController {
	GameObject GetGO();
	void SetCurrentPos(float x, float y);
	void ReloadLimitBorder(Transform up, Transform down, Transform left, Transform right);
}
