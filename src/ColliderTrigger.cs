/*
 * Forwards this object's 2D trigger enter and exit events to a handler that may sit on another
 * object. With no handler assigned, the events are dropped.
 */
using UnityEngine;
using PELTARO;

[RequireComponent(typeof(Collider2D))]
public class ColliderTrigger : MonoBehaviour
{
	public ColliderTriggerHandler handler;
    void OnTriggerEnter2D(Collider2D coll)
	{
		if (handler != null) {
			handler._onTriggerEnter2D (coll);
		}
	}
	
	void OnTriggerExit2D(Collider2D coll)
	{
		if (handler != null) {
			handler._onTriggerExit2D (coll);
		}
	}
}
