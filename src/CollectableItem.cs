/*
 * Collects the item once, on player contact. It pauses the game, moves the sprite under the camera
 * and grows and fades it in over 0.5 s above the camera mask. Once the mask has faded in and one
 * more second has passed, it unpauses, fades the mask and sprite out and deactivates the object.
 * OnReset puts back the parent, position and sorting order saved in Start, along with full alpha
 * and unit scale.
 */
using UnityEngine;
using DG.Tweening;
using PELTARO;

public class CollectableItem : MonoBehaviour, ILevelItem {
	bool collected = false;
	SpriteRenderer sprite;
	Transform oldParent;
	Vector2 oldPos;
	int oldOrder;

	void OnTriggerEnter2D(Collider2D other) {
		if (other.CompareTag("Player") && !collected)	{
			// The flag stops repeated trigger contacts from restarting the sequence until OnReset
			// clears it.
			collected = true;
			GameLogicMgr.Instance.Pause(true, false);
			// move the picking animation to camera
			this.transform.parent = Camera.main.transform;
			float width = sprite.bounds.size.x;
			float hegiht = sprite.bounds.size.y;
			// The offset is half of the sprite's bounds, taken right after reparenting, and z is
			// 100 in the camera's local space.
			this.transform.localPosition = new Vector3(-width / 2, -hegiht / 2, 100);

			SpriteRenderer mask = CameraControllerNew.Instance.mask;
			// One order above the mask keeps the item visible while the mask covers the scene.
			sprite.sortingOrder = mask.sortingOrder + 1;
			sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0);
			// It starts at zero alpha and zero scale, so the two 0.5 s tweens bring it to full
			// opacity at 5x size.
			this.transform.localScale = new Vector2(0, 0);

			sprite.DOFade(1, 0.5f);
			this.transform.DOScale(new Vector2(5, 5), 0.5f);
			// fade out main camera
			CameraControllerNew.Instance.FadeInMask(0.5f, 0.5f, () => {
				Sequence sequence = DOTween.Sequence();
				sequence.AppendInterval(1.0f);

				sequence.AppendCallback(() => {
					GameLogicMgr.Instance.Pause(false, false);
					CameraControllerNew.Instance.FadeOutMask(0.1f, 0, null);
					sprite.DOFade(0, 0.1f).OnComplete(() => {
						gameObject.SetActive(false);
					});
				});
			});
		}
	}

	void Awake() {
		sprite = GetComponent<SpriteRenderer>();
	}

	/// <summary>
	/// Awake fetches the sprite first because this reads its sortingOrder.
	/// </summary>
	void Start () {
		oldParent = transform.parent;
		oldPos = transform.localPosition;
		oldOrder = sprite.sortingOrder;
	}

	public void OnReset() {
		collected = false;
		gameObject.SetActive(true);
		this.transform.parent = oldParent;
		this.transform.localPosition = oldPos;
		this.transform.localScale = new Vector2(1, 1);
		sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 1);
		sprite.sortingOrder = oldOrder;
	}

	public void OnPause(bool pause) {
	}
	public void OnEntertBlock(ILevelBlock block) {
	}
	public void OnLeaveBlock(ILevelBlock block) {
	}
	public void OnPickingTime(float time) {
	}
}
