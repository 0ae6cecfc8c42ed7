using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The pause menu's texts, faded in and out through its canvas group. The game is paused while it
/// shows, so both fades run on unscaled time.
/// </summary>
public class PauseMenu : BaseMenu {
	public Text[] options;
	public Text languageText;
	public Text returnToGameText;
	public Text returnToTitleText;
	public Text quitGameText;
	public CanvasGroup group;
	public float duration = 0.3f;

	public override void OnShow(System.Action doneCallback = null)
	{
		gameObject.SetActive(true);
		group.alpha = 0;
		group.DOFade(1, duration).SetUpdate(true).OnComplete(() => {
			if (doneCallback != null) doneCallback();
		});
	}

	public override void OnDismiss(System.Action doneCallback = null)
	{
		group.DOFade(0, duration).SetUpdate(true).OnComplete(() => {
			gameObject.SetActive(false);
			if (doneCallback != null) doneCallback();
		});
	}
}
