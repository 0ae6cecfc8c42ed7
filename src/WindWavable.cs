using UnityEngine;

public class WindWavable : MonoBehaviour {
	public bool random;

	Animator animator;
	GlobalWindGenerator wind;
	float randomFactor;

	void Awake () {
		animator = GetComponent<Animator>();
	}

	void Start () {
		wind = PELTARO.SingletonMonoBehaviourClass<GlobalWindGenerator>.instance;
		if (random) {
			// A fixed offset between -1 and 0, drawn once, lowers this object's windPower
			// parameter so randomized objects sway out of step.
			randomFactor = Random.Range(-1f, 0f);
		} else {
			randomFactor = 0f;
		}
	}

	void Update () {
		// Playback speed follows wind strength: power 5 with maxPower 10 plays at half speed.
		animator.speed = wind.power / wind.maxPower;
		animator.SetFloat("windPower", wind.power + randomFactor);
	}
}
