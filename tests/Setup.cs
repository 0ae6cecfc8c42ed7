using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine stand-in is static: every test starts from an empty world at time zero.
public abstract class GameTest {
	protected GameTest() {
		Engine.Reset();
	}

	protected static void Tap(KeyCode key) {
		Input.Press(key);
		Engine.Step();
		Input.Release(key);
		Engine.Step();
	}

	// Runs frames, at least one, until done; fails after the given seconds.
	protected static void Until(Func<bool> done, float seconds = 5) {
		for (int i = 0; i < seconds * 60; i++) {
			Engine.Step();
			if (done()) return;
		}
		Assert.Fail("timed out");
	}

	// The host's scene entered straight at its first section (no title, no wake-up), with the
	// job's objects built into it.
	protected static void InFirstSection(Action build, float settle = 0.5f) {
		Engine.Load(() => {
			GameScene.Build();
			GameScene.title.isFirst = false;
			GameScene.firstSection.isFirst = true;
			GameScene.firstSection.firstBlock = null;
			build();
		});
		Engine.Run(settle);
	}
}
