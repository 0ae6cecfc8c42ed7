using UnityEngine;

/// <summary>
/// One step of a LogicSection, entered and left through LogicSection.TransitEvent; subclasses do
/// the work.
/// </summary>
public class LogicEvent : MonoBehaviour {
	public virtual void OnEnter(LogicScene scene, int param) {
	}

	public virtual void OnLeave(LogicScene scene, int param) {
	}
}
