/*
 * Base view for a talk box. It fades a background image, and an optional second one, between alpha
 * 0 and 0.7 with DOTween, and activates or deactivates the GameObject around the fades. ShowBox
 * and CloseBox wrap the virtual OnBoxIn and OnBoxOut, and Clear fades both images to zero. Text
 * rendering, option focus and text fades are empty virtual hooks here; OptionIndex only reports
 * textOptionIndex, which this class never changes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TalkBox : MonoBehaviour
{

    public Image background;
    public Image backgroundAlter;
    public float showDuration;
    public float closeDuration;

    protected int textOptionIndex;
    protected Talkr talkr;
    protected ITalkBoxController boxContrller;

    public enum TalkboxType
    {
        Other,
        Self
    }

    public enum NEXT_PAGE_STATE
    {
        AVAILABLE,
        FINISHED
    }

    public int OptionIndex
    {
        get
        {
            return this.textOptionIndex;
        }
    }

    void Start()
    {
        // talkr is taken from the Talkr singleton when Unity calls Start.
        talkr = Talkr.instance;
    }

    public virtual void Clear(float duration, System.Action callback = null)
    {
        // Only the main background's tween carries the callback; the second image fades over the
        // same time without being awaited. The callback runs before deactivation.
        DOTween.ToAlpha(() => background.color, x => background.color = x, 0, duration).OnComplete(()=> {
            if (callback != null)
            {
                callback();
            }
            gameObject.SetActive(false);
        });
        if(backgroundAlter != null)
        {
            DOTween.ToAlpha(() => backgroundAlter.color, x => backgroundAlter.color = x, 0, duration);
        }
        
    }

    public virtual void MoveToNextText()
    {

    }
    public virtual void MoveToPreviousText()
    {

    }

    public virtual void FadeOutText(float endValue,float duration, System.Action callback)
    {

    }

    public virtual void FadeInText(float duration, System.Action callback)
    {

    }

    public void ShowBox(float fadeinTime,System.Action callback)
    {
        gameObject.SetActive(true);
        OnBoxIn(fadeinTime, () => {
            if (callback != null)
            {
                callback();
            }
        });
    }

    public void CloseBox(float fadeoutTime, System.Action callback)
    {
        OnBoxOut(fadeoutTime, callback);
    }

    public virtual void RenderChars(string[] strs)
    {

    }

    protected virtual void OnBoxIn(float duration, System.Action callback)
    {
        this.gameObject.SetActive(true);
        // Alpha is set to zero first, so the fade always starts from transparent even if an
        // earlier fade left the box partly visible.
        this.background.color = new Color(this.background.color.r, this.background.color.g, this.background.color.b, 0);
        if (this.backgroundAlter != null)
        {
            this.backgroundAlter.color = new Color(this.backgroundAlter.color.r, this.backgroundAlter.color.g, this.backgroundAlter.color.b, 0);
            DOTween.ToAlpha(() => this.backgroundAlter.color, x => this.backgroundAlter.color = x, 0.7f, duration);
        }

        // 0.7 is the shown alpha; OnBoxOut and Clear fade back to 0.
        DOTween.ToAlpha(() => this.background.color, x => this.background.color = x, 0.7f, duration).OnComplete(()=> {
            if (callback != null)
            {
                callback();
            }
        });
        
    }

    protected virtual void OnBoxOut(float duration, System.Action callback)
    {
        if(this.backgroundAlter != null)
        {
            DOTween.ToAlpha(() => this.backgroundAlter.color, x => this.backgroundAlter.color = x, 0, duration);
        }

        DOTween.ToAlpha(() => this.background.color, x => this.background.color = x, 0, duration).OnComplete(()=> {
            if(callback != null)
            {
                callback();
            }
            // Deactivation comes after the callback, so the callback still runs while the object
            // is active.
            this.gameObject.SetActive(false);
        });
    }




}
