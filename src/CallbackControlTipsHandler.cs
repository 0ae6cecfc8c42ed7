/*
 * Invokes the optional callback only when the base tips action succeeds, and returns that result.
 */
using UnityEngine;
using PELTARO;
public class CallbackControlTipsHandler : ControlTipsActionHandler
{
	public System.Action callback;

	public override bool DoTipsAction ()
	{	
		if (base.DoTipsAction ()) {
			if (callback != null) {
				callback ();
			}
			return true;
		}
		return false;
	}
}
