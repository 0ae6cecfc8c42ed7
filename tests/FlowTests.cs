using UnityEngine;
using Xunit;

public class FlowTests : GameTest {
	[Fact]
	public void IntegratorMovesWithTheFrameTime() {
		Integrator integrator = null;
		Engine.Load(() => integrator = new GameObject("leaf").AddComponent<Integrator>());
		integrator.accel = new Vector2(0f, -60f);
		Vector2 pos = Vector2.zero;
		for (int i = 0; i < 60; i++) {
			Engine.Step();
			pos = integrator.Integrate(pos);
		}
		// Semi-implicit Euler over 60 steps of 1/60 s: v = -60, y = -60 * (1 + ... + 60) / 3600.
		Assert.Equal(-60f, integrator.vel.y, 3);
		Assert.Equal(-30.5f, pos.y, 3);
	}
}
