/*
 * Menu that fades a content image and each key-tip canvas group in on show and out on dismiss,
 * with separate durations. Only the content fade reports completion, so the done callback fires
 * when the content tween ends, independent of the key tips.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ImageBaseMenu : BaseMenu {
	public Image content;
	public float showDuration;
	public float dissmussDuration;
	public CanvasGroup[] keyTipsGroups;

	public override void OnShow(System.Action doneCallback)
	{
		content.gameObject.SetActive(true);
		// The callback is invoked directly, so callers must pass a non-null one.
		content.DOFade(1, showDuration).OnComplete(() => { doneCallback(); });
        foreach (var keyTip in keyTipsGroups)
        {
			keyTip.gameObject.SetActive(true);
			keyTip.DOFade(1, showDuration);
        }
	}

	public override void OnDismiss(System.Action doneCallback)
	{
		content.DOFade(0, dissmussDuration).
			OnComplete(() => {
				// The callback runs before the content object is deactivated.
				doneCallback();
				content.gameObject.SetActive(false);
			});
        foreach (var keyTip in keyTipsGroups)
        {
			keyTip.gameObject.SetActive(true);
			keyTip.DOFade(0, dissmussDuration).OnComplete(() => {
				keyTip.gameObject.SetActive(false);
			});
        }
	}
}
