using UnityEngine;

/// <summary>
/// A wind: its direction and power at a point for a given blowable.
/// </summary>
public interface IBlowee {
	Vector2 GetDir(IBlowable blowable, Vector2 pos);
	float GetPower(IBlowable blowable, Vector2 pos);
	float GetMaxAccelSqr();
	void ParserIntegrator(Integrator integrator);
	GameObject GetGO();
}
