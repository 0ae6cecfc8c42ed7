/*
 * Oscillates the object about its start position along range. The amplitude and the rate of its
 * sine timer are both modulated by Time.time, so the motion is not a plain sine.
 */
using UnityEngine;

using PELTARO;

public class SinMovement : MonoBehaviour
{
	Vector2 initPos;
	public Vector2 range;
	public float speed;
	float timer;

	void Start ()
	{
		initPos = transform.position;
	}

	void Update ()
	{
		Vector2 vec;

		float scalePower = speed * Mathf.Cos (Time.time);
		float cho1 = range.x * Mathf.Sin (Time.time);
		float cho2 = range.y * Mathf.Sin (Time.time);
		
		timer += SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime * scalePower;
		vec.x = initPos.x + Mathf.Sin (timer) * cho1;
		vec.y = initPos.y + Mathf.Sin (timer) * cho2;
		transform.position = vec;
	}
}
