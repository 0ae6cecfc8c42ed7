/*
 * Deactivates its own GameObject on the first frame it is active.
 */
using UnityEngine;

using PELTARO;

public class Collectable : MonoBehaviour
{

	void Update ()
	{
		gameObject.SetActive (false);
	}
}
