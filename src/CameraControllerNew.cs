using UnityEngine;
using System;
using DG.Tweening;

/// <summary>
/// The game's camera: follows the hero (or a focus transform) inside the section's borders, and
/// holds the screen masks and the overlay text. The image effects sit on the same object.
/// </summary>
public class CameraControllerNew : MonoBehaviour, ICameraController {

	private static CameraControllerNew _instance;
	public static CameraControllerNew Instance
	{
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<CameraControllerNew>();
			}
			return _instance;
		}
	}

	// overlayMask is driven by its callers (section transitions, tutorial overlay); mask by the
	// fades below.
	public SpriteRenderer overlayMask;
	public SpriteRenderer mask;
	public TextMesh overlayText;
	public Camera subCam;
	// Added to the hero's position; a focus transform from SetTargetTrans is used as it is.
	public Vector2 offset;

	private const float followSpeed = 8f;
	private Camera cam;
	private GameObject player;
	private Transform targetTrans;
	private bool followPlayer = true;
	private Transform upBorder, downBorder, leftBorder, rightBorder;
	private float shakeTime, shakeDuration, shakeStrength, shakeY;
	private Tween maskTween;

	// Visible size in world units: twice the orthographic size high, at 16:9.
	public float ScreenHeight { get { return cam.orthographicSize * 2; } }
	public float ScreenWidth { get { return ScreenHeight * 16f / 9f; } }

	void Awake () {
		cam = GetComponent<Camera>();
	}

	public GameObject GetGO() {
		return gameObject;
	}

	// Puts the camera there at once, so following goes on from here.
	public void SetCurrentPos(float x, float y) {
		shakeY = 0;
		transform.position = new Vector3(x, y, transform.position.z);
	}

	public void ReloadLimitBorder(Transform up, Transform down, Transform left, Transform right) {
		upBorder = up;
		downBorder = down;
		leftBorder = left;
		rightBorder = right;
	}

	public void ChangeTargetPlayer(GameObject go) {
		player = go;
	}

	// A focus transform wins over the hero, whether following the hero is on or not; null goes
	// back to the hero.
	public void SetTargetTrans(Transform trans) {
		targetTrans = trans;
	}

	public void EnableFollowPlayer(bool enable) {
		followPlayer = enable;
	}

	public void EnableSubCam(bool enable) {
		if (subCam != null)
			subCam.enabled = enable;
	}

	public void ShakeCameraVertical(float duration, float strength) {
		shakeTime = shakeDuration = duration;
		shakeStrength = strength;
	}

	// Shows the mask from clear and fades it to alpha, then calls back.
	public void FadeInMask(float duration, float alpha, Action callback) {
		EndMaskFade();
		mask.gameObject.SetActive(true);
		mask.enabled = true;
		Color c = mask.color;
		c.a = 0;
		mask.color = c;
		FadeMask(duration, alpha, callback);
	}

	// Fades the mask to alpha, hides it (its callers show it again before use), then calls back.
	public void FadeOutMask(float duration, float alpha, Action callback) {
		EndMaskFade();
		FadeMask(duration, alpha, () => {
			mask.enabled = false;
			if (callback != null) callback();
		});
	}

	void FadeMask(float duration, float alpha, Action callback) {
		maskTween = mask.DOFade(alpha, duration).OnComplete(() => {
			if (callback != null) callback();
		});
	}

	// A fade still running is ended first, its callback too, so it does not write over the new one.
	void EndMaskFade() {
		if (maskTween != null) maskTween.Complete();
	}

	// Shows the overlay text and fades it from fromAlpha to toAlpha, then calls back.
	public void FadeText(string text, float fromAlpha, float toAlpha, float duration, Action callback) {
		overlayText.gameObject.SetActive(true);
		overlayText.text = text;
		Color c = overlayText.color;
		c.a = fromAlpha;
		overlayText.color = c;
		DOTween.ToAlpha(() => overlayText.color, x => overlayText.color = x, toAlpha, duration).OnComplete(() => {
			if (callback != null) callback();
		});
	}

	// After the hero has moved in Update, so the view does not trail him by a frame.
	void LateUpdate () {
		Vector3 p = transform.position;
		p.y -= shakeY;
		Transform t = targetTrans != null ? targetTrans : (followPlayer && player != null ? player.transform : null);
		if (t != null) {
			Vector2 goal = (Vector2)t.position + (t == targetTrans ? Vector2.zero : offset);
			Vector2 v = Vector2.Lerp(p, goal, Mathf.Clamp01(followSpeed * Time.deltaTime));
			// The view's edges stay inside the borders: the centre keeps half a screen from each.
			if (upBorder != null && downBorder != null)
				v.y = Limit(v.y, downBorder.position.y + ScreenHeight / 2, upBorder.position.y - ScreenHeight / 2);
			if (leftBorder != null && rightBorder != null)
				v.x = Limit(v.x, leftBorder.position.x + ScreenWidth / 2, rightBorder.position.x - ScreenWidth / 2);
			p.x = v.x;
			p.y = v.y;
		}
		shakeY = 0;
		if (shakeTime > 0) {
			shakeTime = Mathf.Max(shakeTime - Time.deltaTime, 0);
			// Swings up and down, dying away over the shake's duration.
			shakeY = Mathf.Sin(shakeTime * 80) * shakeStrength * shakeTime / shakeDuration;
		}
		p.y += shakeY;
		transform.position = p;
	}

	// Between the borders, or at their middle when they are closer than a screen.
	static float Limit(float v, float min, float max) {
		return min > max ? (min + max) / 2 : Mathf.Clamp(v, min, max);
	}
}
