/*
 * Pause menu controller. Showing pauses the game and highlights the default option; W and S move
 * the highlight with wraparound, A and D toggle the language between English and Simplified
 * Chinese when the language entry is highlighted, and J activates the highlighted entry.
 * Dismissing unpauses the game before the caller's callback runs. Highlight tweens use
 * SetUpdate(true), so they animate even when Time.timeScale is zero.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using PELTARO;
using SmartLocalization;

public class PauseMenuController : MenuController
{
    public PauseMenu pauseMenu;

    public int defaultIndex;
    Text[] options;

    int optionIndex;
    int toggle;
    void Start()
    {
        // Options are cached once from pauseMenu, so ShowMenu relies on Start having run.
        options = pauseMenu.options;
        optionIndex = defaultIndex;
    }
    
    public override void ShowMenu(BaseMenu menu, KeyCode[] dissmissKeys, bool isModal, System.Action done = null)
    {
        // Each show resets the highlight to defaultIndex, dropping the previous selection.
        optionIndex = defaultIndex;
        GameLogicMgr.Instance.Pause(true, true);
        base.ShowMenu(menu, dissmissKeys, isModal, done);

        var nextIndex = (1 + optionIndex) % options.Length;

        // All options are dimmed instantly to 0.8 scale and light grey, then the selected one is
        // set to 1.2 and white.
        foreach (var t in options)
        {
            t.transform.localScale = new Vector2(.8f, .8f);
            t.color = new Color(.9f, .9f, .9f);
        }
        var option = options[optionIndex];

        option.transform.localScale = new Vector2(1.2f, 1.2f);
        option.color = Color.white;
    }

    public override void Dissmiss(BaseMenu menu, System.Action doneCallback = null)
    {
        base.Dissmiss(menu, () =>
        {
            GameLogicMgr.Instance.Pause(false, true);
            if (doneCallback != null)
            {
                doneCallback();
            }
        });
    }

    public override void OnKeyDown(KeyCode key)
    {
        Debug.Log("onkeydown key: " + key);
        // This also drops a dismiss key, since the base KeyDown has already marked the controller
        // animating.
        if (MenuMgr.Instance.InAnimation)
        {
            return;
        }

        if (key == KeyCode.S)
        {
            var oldOption = options[optionIndex];
            oldOption.transform.DOScale(new Vector2(.8f, .8f), 0.3f).SetUpdate(true);
            oldOption.DOColor(new Color(.9f, .9f, .9f), 0.3f).SetUpdate(true);

            // With 3 options, index 2 moves to (1 + 2) % 3 = 0, the first entry.
            optionIndex = (1 + optionIndex) % options.Length;

            var option = options[optionIndex];
            option.transform.DOScale(new Vector2(1.2f, 1.2f), 0.3f).SetUpdate(true);
            option.DOColor(Color.white, 0.3f).SetUpdate(true);

            SoundMgr.Instance.PlaySfx("UIMove", 0.5f, false, 0, 0);
        }
        else if (key == KeyCode.W)
        {
            var oldOption = options[optionIndex];
            oldOption.transform.DOScale(new Vector2(.8f, .8f), 0.3f).SetUpdate(true);
            oldOption.DOColor(new Color(.9f, .9f, .9f), 0.3f).SetUpdate(true);

            // With 3 options: from 2, nextIndex is 1 and stays 1; from 1, nextIndex is 0, so 0 + 3
            // = 3 and 3 % 3 = 0; from 0, -1 + 3 = 2, wrapping to the last entry.
            int nextIndex = optionIndex - 1;
            if (nextIndex > 0)
            {
                nextIndex %= options.Length;
            }
            else
            {
                nextIndex += options.Length;
                nextIndex %= options.Length;
            }
            optionIndex = nextIndex;

            var option = options[optionIndex];
            option.transform.DOScale(new Vector2(1.2f, 1.2f), 0.3f).SetUpdate(true);
            option.DOColor(Color.white, 0.3f).SetUpdate(true);

            SoundMgr.Instance.PlaySfx("UIMove", 0.5f, false, 0, 0);
        }
        else if (key == KeyCode.A)
        {
            var option = options[optionIndex];
            if (option == pauseMenu.languageText)
            {
                // Any loaded language other than English switches to English, so A and D act as
                // the same toggle.
                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "en")
                {
                    LanguageManager.Instance.ChangeLanguage("zh-CHS");
                }
                else
                {
                    LanguageManager.Instance.ChangeLanguage("en");
                }
            }
        }
        else if (key == KeyCode.D)
        {
            var option = options[optionIndex];
            if (option == pauseMenu.languageText)
            {
                if (LanguageManager.Instance.CurrentlyLoadedCulture.languageCode == "en")
                {
                    LanguageManager.Instance.ChangeLanguage("zh-CHS");
                }
                else
                {
                    LanguageManager.Instance.ChangeLanguage("en");
                }
            }
        }
        else if(key == KeyCode.J)
        {
            var option = options[optionIndex];

            if (option == pauseMenu.returnToGameText)
            {
                // This dismiss runs through MenuMgr's stored controller, whose Dissmiss unpauses
                // the game.
                MenuMgr.Instance.DissmissMenu(pauseMenu);
            }
            else if (option == pauseMenu.returnToTitleText)
            {
                // Time scale is restored before the fade-out, and ReloadGame runs only after the
                // menu has closed and the game is unpaused.
                Time.timeScale = 1;
                MenuMgr.Instance.DissmissMenu(pauseMenu, ()=> {
                    GameLogicMgr.Instance.ReloadGame();
                });

            }
            else if (option == pauseMenu.quitGameText)
            {
                // Application.Quit has no effect in the editor.
                Application.Quit();
            }
        }
    }
}
