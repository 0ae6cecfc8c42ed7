/*
 * Image menu that adds a dimmed background and a description panel toggled by the option button.
 * inputAvailbable gates toggling: it is cleared whenever a fade starts and set again only when the
 * show fade or a toggle fade completes. descShowed stays true from the start of the fade-in until
 * the fade-out completes. The menu registers with InputMgr on show and unregisters on dismiss, so
 * KeyDown only acts between them.
 */
using PELTARO;
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ImageDescriptionBaseMenu : ImageBaseMenu, IInputEventHandler {
	public Text description;
	public Image baseBackground;
	public Image descriptionBackground;
	
	bool inputAvailbable;
	bool descShowed;

	public override void OnShow(Action doneCallback)
	{
		inputAvailbable = false;
		descShowed = false;
		baseBackground.gameObject.SetActive(true);
		baseBackground.enabled = true;
		var t = Color.black;
		// The background starts as fully transparent black and fades to 0.3 alpha over 1 s.
		baseBackground.color = new Color(t.r, t.g, t.b, 0);
		baseBackground.DOFade(0.3f, 1);

		// The wrapped callback unlocks toggling only after the content has faded in.
		base.OnShow(
			() =>{
				if (doneCallback != null)
				{
					doneCallback();
				}
				inputAvailbable = true;
			});
		
		InputMgr.Instance.RegisterInputEventHandler(this);
	}

	public override void OnDismiss(Action doneCallback)
	{
		inputAvailbable = false;
		// The description is faded out once a toggle has shown it, even mid fade-in; a toggle still
		// in progress is ended first, so its completion cannot unlock input after the dismiss.
		if (descShowed)
		{
			descriptionBackground.DOKill();
			description.DOKill();
			descriptionBackground.DOFade(0, 1).OnComplete(()=> {
				descriptionBackground.enabled = false;
			});
			description.DOFade(0, 1).OnComplete(() => {
				description.enabled = false;
			});
		}
		descShowed = false;

		base.OnDismiss(doneCallback);
		InputMgr.Instance.UnRegisterInputEventHandler(this);
		baseBackground.DOFade(0, 1).OnComplete(() => {
			baseBackground.enabled = false;
		});
	}

	public void KeyDown(KeyCode key)
	{
		if (!inputAvailbable)
		{
			return;
		}

		// Keys are also ignored while the menu manager's controller is mid show or dismiss.
		if (MenuMgr.Instance.InAnimation)
		{
			return;
		}

		if (key == InputMgr.Instance.optionButton)
		{
			if (!descShowed)
			{
				descriptionBackground.gameObject.SetActive(true);
				descriptionBackground.enabled = true;
				var t = Color.black;
				descriptionBackground.color = new Color(t.r, t.g, t.b, 0);
				descriptionBackground.DOFade(0.7f, 1);

				// Input stays locked until the fade-in ends, so a second press cannot start a
				// fade-out partway through.
				inputAvailbable = false;
				descShowed = true;
				description.gameObject.SetActive(true);
				var a = description.color;
				description.color = new Color(a.r, a.g, a.b, 0);
				description.enabled = true;
				description.DOFade(1, 1).OnComplete(()=> {
					inputAvailbable = true;
				});
			}
			else
			{
				descriptionBackground.DOFade(0, 1).OnComplete(() => {
					descriptionBackground.enabled = false;
				}) ;

				inputAvailbable = false;
				description.DOFade(0, 1).OnComplete(() => {
					// descShowed clears only when the fade-out ends, so a dismiss during the
					// fade-out still kills and restarts the description fade.
					descShowed = false;
					description.enabled = false;
					inputAvailbable = true;
				});
			}
		}
	}

	public void KeyUp(KeyCode key)
	{
	}
}
