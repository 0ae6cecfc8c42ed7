/*
 * Extends TalkBox for a box whose lines are selectable options, so each fade, clear and box-in
 * call also tweens the alpha of every entry in texts. The option at textOptionIndex is shown at
 * 1.2 scale and the rest sit at 0.8. Moving next or previous shrinks the current option, steps the
 * index with wraparound and grows the new one. Callbacks passed to the fades are attached only to
 * the last text's tween, so with an empty texts array they never run from here.
 */
using UnityEngine;
using DG.Tweening;
using System;
using UnityEngine.UI;

public class SelfTalkbox : TalkBox
{
    public Text[] texts;

    public override void FadeOutText(float endValue, float duration, Action callback)
    {
        base.FadeOutText(endValue, duration, callback);

        for (int i = 0; i < texts.Length; i++)
        {
            Text text = texts[i];
            Tweener ta = DOTween.ToAlpha(() => text.color, x => text.color = x, endValue, duration);
            // All tweens share one duration, so the last one finishing stands for the whole group
            // finishing.
            if (i == texts.Length - 1)
            {
                if (callback != null)
                {
                    ta.OnComplete(() =>
                    {
                        callback();
                    });
                }
            }
        }
    }

    public void ScaleSlot(int index, Vector2 endValue, float duration, Action callback)
    {
        // Only the option at index is scaled, and callback runs when that scale tween completes.
        texts[index].transform.DOScale(endValue, duration).OnComplete(() =>
        {
            if (callback != null)
            {
                callback();
            }
        });
    }

    public override void Clear(float duration, Action callback = null)
    {
        base.Clear(duration, callback);

        for (int i = 0; i < texts.Length; i++)
        {
            Text text = texts[i];
            // No callback is attached here; the callback is only passed on to the base Clear.
            DOTween.ToAlpha(() => text.color, x => text.color = x, 0, duration);
        }
    }

    public override void FadeInText(float duration, Action callback)
    {
        for (int i = 0; i < texts.Length; i++)
        {
            Text text = texts[i];
            Tweener ta = DOTween.ToAlpha(() => text.color, x => text.color = x, 1, duration);
            
            if (i == texts.Length - 1)
            {
                if (callback != null)
                {
                    ta.OnComplete(() =>
                    {
                        callback();
                    });
                }
            }
        }
    }

    public override void RenderChars(string[] strs)
    {
        Debug.Log("SelfTalkbox [RenderChars] str0: " + strs[0]);
        try
        {
            for (int i = 0; i < texts.Length; i++)
            {
                // If strs is shorter than texts, the index throws, and the catch clears the self
                // box and re-enables player input.
                texts[i].text = strs[i];
            }
        }
        catch (Exception e)
        {
            Debug.Log("failed to set text " + strs[0] + " to text component e: " + e.ToString());
            talkr.Clear(TalkboxType.Self, 0, () => {
                InputMgr.Instance.EnableInput(GameLogicMgr.Instance.playerController, true);
            });
        }
    }

    protected override void OnBoxIn(float duration, Action callback)
    {
        base.OnBoxIn(duration, callback);

        textOptionIndex = 0;

        for (int i = 0; i < texts.Length; i++)
        {
            Text text = texts[i];
            // Alpha is zeroed first so every option fades in from invisible, and the first option
            // grows only after its fade ends.
            text.color = new Color(text.color.r, text.color.g, text.color.b, 0);
            Tweener ta = DOTween.ToAlpha(() => text.color, x => text.color = x, 1, duration);
            if (i == 0)
            {
                ta.OnComplete(() =>
                {
                    text.transform.DOScale(new Vector2(1.2f, 1.2f), duration);
                });
            }
            else
            {
                text.transform.DOScale(new Vector2(0.8f, 0.8f), duration);
            }
        }
    }

    public override void MoveToNextText()
    {
        base.MoveToNextText();

        Text lastTextOption = texts[textOptionIndex];
        lastTextOption.transform.DOScale(new Vector2(0.8f, 0.8f), 0.3f);

        // With three texts, index 2 wraps to 0.
        textOptionIndex = (1 + textOptionIndex) % texts.Length;
        Text newTextOption = texts[textOptionIndex];
        newTextOption.transform.DOScale(new Vector2(1.2f, 1.2f), 0.3f);
    }

    public override void MoveToPreviousText()
    {
        base.MoveToPreviousText();

        Text lastTextOption = texts[textOptionIndex];
        lastTextOption.transform.DOScale(new Vector2(0.8f, 0.8f), 0.3f);

        int newIndex = textOptionIndex - 1;
        // With three texts, index 2 gives 1 and stays 1. Index 1 gives 0, which falls to the else
        // branch and stays 0. Index 0 gives -1, which becomes 2.
        if (newIndex > 0)
        {
            // if index still larger than 0 (not overflowing)
            newIndex %= texts.Length;
        }
        else
        {
            // if index underflowing, add texts.Length to make it positive
            newIndex += texts.Length;
            newIndex %= texts.Length;
        }

        textOptionIndex = newIndex;
        Text newTextOption = texts[textOptionIndex];
        newTextOption.transform.DOScale(new Vector2(1.2f, 1.2f), 0.3f);
    }
}
