/*
 * Base for trigger responses. Both hooks do nothing here, and subclasses override them and keep
 * entered up to date.
 */
using UnityEngine;

using PELTARO;
public class ColliderTriggerHandler : MonoBehaviour {

	public bool entered;

	public virtual void _onTriggerEnter2D(Collider2D coll)
	{
		
	}
	
	public virtual void _onTriggerExit2D(Collider2D coll)
	{
		
	}
}
