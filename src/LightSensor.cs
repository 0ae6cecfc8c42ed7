/*
 * Darkens the view and brightens a set of lights when the player crosses this trigger while left
 * of it, and reverses this on exit. Start records the first fire's sorting order and the light's
 * order as the base values that ResetLights and the exit handler restore. Entry moves the fires
 * and the light to the configured higher orders instead.
 */
using UnityEngine;
using DG.Tweening;
using PELTARO;

public class LightSensor : MonoBehaviour {

	private SpriteRenderer cameraMask;
	public SpriteRenderer[] lights;
	public Renderer playerLight;
	public Renderer[] playerFires;
	public int playerFireMaxOrder;
	public int playerFireLightMaxOrder;
	public float duration;

	// Use this for initialization
	void Start () {
		cameraMask = CameraControllerNew.Instance.mask;

		// Only the first fire's order is kept; every fire is later renumbered upward from it.
		playerFireOrder = playerFires[0].sortingOrder;
		playerFireLightOrder = playerLight.sortingOrder;
	}

	private int playerFireOrder;
	private int playerFireLightOrder;
	private Tween maskFadeOut;

	/// <summary>
	/// Hides the mask at once, with no fade, and puts every fire and the light back on their base
	/// orders.
	/// </summary>
	public void ResetLights() {
		cameraMask.enabled = false;

		int index = 0;
		foreach(var f in playerFires)  {
			// Fires get consecutive orders: a base of 5 with three fires gives 5, 6 and 7.
			f.sortingOrder = playerFireOrder + index;
			index ++;
		}

		playerLight.sortingOrder = playerFireLightOrder;
	}
	
	void OnTriggerEnter2D (Collider2D other) {

		var tag = other.gameObject.tag;
		if (tag == "Player") {
			// Only a player left of this object's x position counts, both on entry and on exit.
			if(other.transform.position.x < transform.position.x) {

				if(maskFadeOut != null) {
					// Ending a running fade-out stops its completion from hiding the mask that is
					// turned on again below.
					maskFadeOut.Kill();
				}
				cameraMask.enabled = true;
				var color = Color.black;
				color.a = 0;
				// The mask starts as fully transparent black and fades up to half opacity.
				cameraMask.color = color;
				cameraMask.DOFade(0.5f,duration).OnComplete(()=>{

				});

				foreach(var l in lights) {
					Sequence s = DOTween.Sequence();
					// Each light waits half the duration before its own fade, so it lags behind
					// the mask.
					s.AppendInterval(duration/2);
					s.Append(l.DOFade(1,duration));
				}

				int index = 0;
				foreach(var f in playerFires) {
					f.sortingOrder = playerFireMaxOrder + index;
					index ++;
				}

				playerLight.sortingOrder = playerFireLightMaxOrder;
			}
		}
	}

	void OnTriggerExit2D (Collider2D other) {
		var tag = other.gameObject.tag;
		if (tag == "Player") {
			if(other.transform.position.x < transform.position.x) {
				// The mask is switched off only after its fade finishes; a new entry ends the fade
				// first.
				maskFadeOut = cameraMask.DOFade(0,duration).OnComplete(()=>{
					cameraMask.enabled = false;
				});

				foreach(var l in lights) {
					Sequence s = DOTween.Sequence();
					s.AppendInterval(duration/2);
					s.Append(l.DOFade(0.078431375f,duration));
				}

				int index = 0;
				foreach(var f in playerFires) {
					f.sortingOrder = playerFireOrder + index;
					index ++;
				}

				playerLight.sortingOrder = playerFireLightOrder;
			}
		}
	}
}
