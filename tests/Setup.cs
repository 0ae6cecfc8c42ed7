using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The engine stand-in is static: every test starts from an empty world at time zero.
public abstract class GameTest {
	protected GameTest() {
		Engine.Reset();
	}
}
