using UnityEngine;

public class TwoColors : MonoBehaviour {
	public Color color1, color2;
	public float line;
	SpriteRenderer sprite;
	Transform myTrans;
	// Use this for initialization
	void Start () {
		sprite = GetComponent<SpriteRenderer>();
		sprite.color = color1;
		myTrans = transform;
	}
	
	// Update is called once per frame
	void Update () {

		// Exactly at the line neither branch runs, so the colour keeps its previous value.
		if (myTrans.position.y < line && sprite.color != color2) {
			sprite.color = color2;
		}
		if (myTrans.position.y > line && sprite.color != color1) {
			sprite.color = color1;
		}

	}
}
