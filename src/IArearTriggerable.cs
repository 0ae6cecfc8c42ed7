using UnityEngine;

/// <summary>
/// A target an AreaTrigger forwards its trigger enter and exit to.
/// </summary>
public interface IArearTriggerable {
	void OnAreaTriggerEnter(Collider2D coll);
	void OnAreaTriggerExit(Collider2D coll);
}
