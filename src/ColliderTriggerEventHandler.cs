/*
 * Invokes the UnityEvent each time an object tagged Player enters, and tracks in entered whether
 * the player is inside. Other colliders are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

using PELTARO;
public class ColliderTriggerEventHandler : ColliderTriggerHandler {
	public UnityEvent evt;

	public override void _onTriggerEnter2D(Collider2D coll)
	{
		if (coll.CompareTag ("Player")) {
			evt.Invoke ();
			this.entered = true;
		}
	}

	public override void _onTriggerExit2D(Collider2D coll)
	{
		if (coll.CompareTag ("Player")) {
			this.entered = false;
		}
	}
}
