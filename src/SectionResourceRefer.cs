using UnityEngine;

/// <summary>
/// Sits on a resource inside a section and, when the section sets up, hands a reference to itself
/// to the component that needs it: the target's public field named fieldName gets this GameObject,
/// or this object's component of the field's type.
/// </summary>
public class SectionResourceRefer : MonoBehaviour {
	public Component target;
	public string fieldName;

	public void DoReverseRefer() {
		var field = target.GetType().GetField(fieldName);
		if (field.FieldType == typeof(GameObject)) {
			field.SetValue(target, gameObject);
		} else {
			field.SetValue(target, GetComponent(field.FieldType));
		}
	}
}
