using UnityEngine;

/// <summary>
/// The hero as GameLogicMgr and the sections see it; it is also the input handler InputMgr mutes
/// and restores.
/// </summary>
public interface IPlayerController : IInputEventHandler {
	GameObject GetGO();
	void SetRespawnPoint(Vector2 point);
	void SetState(ActionState state, object param, bool overrideState);
	void SetNarrativeMode(bool mode);
	void EnableInvincible(bool enable);
	bool IsInvincible();
	float GetVelocityY();
}
