using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One phase of a boss, run from BossEP1's queue: entered, updated every frame, exited.
/// </summary>
public interface IBossBehaviour {
	string GetName();
	GameObject GetGO();
	void OnEnter(IBossBehaviour prev = null, Dictionary<string, object> parameters = null);
	void OnUpdate(float dt);
	void OnExit(IBossBehaviour next = null);
	void SetParameter(string key, object value);
	UnityEngine.Object GetParameter(string key);
}
