/*
 * When the player enters, disables player input, hides the player object and fades in an end
 * sprite over one second.
 */
using UnityEngine;
using DG.Tweening;

public class ShowEnd : MonoBehaviour {

	public SpriteRenderer sprite;

	// Use this for initialization
	void Start () {
	
	}

	void OnTriggerEnter2D(Collider2D _collider)
	{
		if(_collider.CompareTag("Player")) {
			// Without an assigned sprite the trigger does nothing, and the player keeps input.
			if(sprite != null) {
				var controller = (IInputEventHandler)_collider.GetComponent(typeof(IInputEventHandler));
				InputMgr.Instance.EnableInput(controller,false);
				GameLogicMgr.Instance.playerController.GetGO().SetActive(false);
				sprite.gameObject.SetActive(true);
				sprite.DOFade(1,1);
			}
		}
	}

}
