/*
 * Wobbles this object sideways along its parent's Bezier path. Local y follows a cosine of a
 * timer, with an amplitude set by a noise-varied width. That width widens toward three times its
 * start once the Bezier timer passes 0.9.
 */
using UnityEngine;
using PELTARO;

public class Arounder : MonoBehaviour {
	public float width;
	public float fullTime=0.54f;
	
	BezierEffectElement element;
	float timer;
	Vector2 tempVec2 = Vector2.zero;
	Transform myTrans;
	Transform parentTrans;
	float speed;
	float offset;
	float initWidth;
	// Use this for initialization

	void Awake () {
		myTrans = transform;
		parentTrans = myTrans.parent;
		// One cosine period every fullTime seconds. The random offset keeps the noise out of step
		// between instances.
		speed = 2*Mathf.PI / fullTime;
		offset = UnityEngine.Random.Range (0f, 1e5f);
		initWidth = width;
		element = myTrans.parent.GetComponent<BezierEffectElement> ();
	}
	
	// Update is called once per frame
	void Update () {
		timer += SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime * speed;

		tempVec2.x = 0;
		tempVec2.y = Mathf.Cos (timer) * width / 2f;

		float t = element.GetBezierTimer ();
		if (t > 0.9f) {
			width += (3 * initWidth - width) * SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
		} else {
			width = initWidth*0.5f + initWidth * Mathf.PerlinNoise (timer + offset, 0f);
		}

		myTrans.localPosition = tempVec2;
 	}
}
