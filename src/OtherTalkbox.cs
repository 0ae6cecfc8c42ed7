/*
 * A talk box that fades a UI Text's alpha alongside the base TalkBox behaviour. Fade-out and
 * fade-in also call their callback when the text tween completes. RenderChars shows only the first
 * string.
 */
using DG.Tweening;
using SmartLocalization;
using System;
using UnityEngine;
using UnityEngine.UI;

public class OtherTalkbox : TalkBox
{
    public Text text;

    /// <summary>
    /// The callback is also passed to base; here it runs when the text alpha reaches endValue.
    /// </summary>
    public override void FadeOutText(float endValue, float duration, Action callback)
    {
        base.FadeOutText(endValue, duration, callback);
        DOTween.ToAlpha(() =>
        {
            return text.color;
        }, x =>
        {
            text.color = x;
        }, endValue, duration).OnComplete( () =>
        {
            callback();
        });
    }

    /// <summary>
    /// Fades the text to fully transparent; this tween does not call the callback, which only base
    /// receives.
    /// </summary>
    public override void Clear(float duration, Action callback = null)
    {
        base.Clear(duration, callback);
        DOTween.ToAlpha(() =>
        {
            return text.color;
        }, x =>
        {
            text.color = x;
        }, 0.0f, duration);
    }

    public override void FadeInText(float duration, Action callback)
    {
        base.FadeInText(duration, callback);
            
        DOTween.ToAlpha(() =>
        {
            return text.color;
        }, x =>
        {
            text.color = x;
        }, 1.0f, duration).OnComplete ( () =>
        {
            callback();
        });
    }

    public override void RenderChars(string[] strs)
    {
        Debug.Log("OtherTalkbox [RenderChars] str0: " + strs[0]);
        // If setting the text throws, the error is logged, the Other talk box is cleared at once,
        // and player input is turned back on.
        try {
            text.text = strs[0];
        } catch ( Exception e)
        {
            Debug.Log("failed to set text " + strs[0] + " to text component e: " + e.ToString());
            talkr.Clear( TalkBox.TalkboxType.Other, 0.0f, () => {
                InputMgr.Instance.EnableInput(GameLogicMgr.Instance.playerController, true);
                            });
        }
            
            
        
    }

    protected override void OnBoxIn(float duration, Action callback)
    {
        base.OnBoxIn(duration, callback);
        // Alpha is forced to zero first so the text always fades in from invisible over the box's
        // duration.
        text.color = new Color(text.color.r, text.color.g, text.color.b, 0.0f);
        DOTween.ToAlpha(() => {
            return text.color;
        }, x => {
            text.color = x;
        }, 1.0f, duration);
    }
}
