/*
 * Heats one IHeatable at a time. It reports the remaining time every frame and calls OnOverHeat
 * once heatTime passes, while leaving early sends -1 and resets the timer.
 */
using UnityEngine;

using PELTARO;
public class HeatPlatform : MonoBehaviour
{
	public float heatTime;
	float timer;
	IHeatable currHeatable;
	Sprite sprite;

	void Update ()
	{
		if (currHeatable != null) {
			timer += SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
			currHeatable.OnShowRemainTime (heatTime - timer);

			if (timer > heatTime) {
				currHeatable.OnOverHeat (this);
				currHeatable = null;
				timer = 0f;
			}
		}
	}

	void OnTriggerEnter2D (Collider2D coll)
	{
		// Another object entering while one is tracked is ignored. After an overheat, the object
		// must re-enter to be timed again.
		if (coll.gameObject.GetComponent (typeof(IHeatable)) != null && currHeatable == null) {
			currHeatable = coll.gameObject.GetComponent (typeof(IHeatable)) as IHeatable;
		}
	}

	void OnTriggerExit2D (Collider2D coll)
	{
		
		if (coll.gameObject.GetComponent (typeof(IHeatable)) != null) {
			if (currHeatable != null) {
				currHeatable.OnShowRemainTime (-1);
				currHeatable = null;
			}
			timer = 0f;
		}
	}
}
