/*
 * Trigger zone that pushes the next LogicSection when the player enters, either at once or, with
 * needInput set, when the chosen key is pressed while inside. It registers with InputMgr on entry
 * and unregisters on exit, so KeyDown only hears keys during the player's stay, and it fades an
 * optional tips sprite in and out.
 */
using UnityEngine;
using DG.Tweening;

public class GoToNextSection : MonoBehaviour, IInputEventHandler
{
    public LogicSection next;
    public bool needInput;
    public KeyCode inputCommand;
    public bool maskTransition;
    public SpriteRenderer tips;

    private bool playerIn;
    public void KeyDown(KeyCode key)
    {
        if ( key == inputCommand && playerIn)
        {
            GameLogicMgr.Instance.PushSection(next, maskTransition, 0f, 2f);
            if (tips != null)
            {
                tips.enabled = false;
            }
            // Clearing playerIn stops a second press from pushing the section again.
            playerIn = false;
        }
    }
    public void KeyUp(KeyCode key)
    {

    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        string tagName = other.gameObject.tag;
        if (tagName == "Player")
        {

            InputMgr.Instance.RegisterInputEventHandler(this);
            playerIn = true;
            if (!needInput)
            {
                GameLogicMgr.Instance.PushSection(next, maskTransition, 0f, 2f);
            }
            else
            {
                if(tips!=null)
                {
                    tips.enabled = true;
                    tips.DOFade(1.0f, 0.2f);
                }
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        string tagName = other.gameObject.tag;
        if ( tagName == "Player")
        {

            InputMgr.Instance.UnRegisterInputEventHandler(this);
            playerIn = false;
            if (tips != null)
            {
                // The renderer is disabled only after the fade-out completes.
                tips.DOFade(0.0f, 0.2f).OnComplete(() =>
                {
                    tips.enabled = false;
                });
            }
        }
    }

}
