using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An object a generator spawns, placed by its random offset and set up by its parameters.
/// </summary>
public interface Generatable {
	void SetRandomOffset(Vector2 offset);
	void SetParameters(Dictionary<string, object> parameters);
}
