/*
 * A level item whose reset hides it for resetTime seconds, using a DOTween delay: the sprite if
 * one exists, otherwise the particle emission. The other level callbacks do nothing.
 */
using UnityEngine;
using DG.Tweening;

public class MyAttachment : MonoBehaviour, ILevelItem {

    public float resetTime;

    public void OnReset()
    {
        if(GetComponent<SpriteRenderer>() != null)
        {
            SpriteRenderer sprite = GetComponent<SpriteRenderer>();
            sprite.enabled = false;
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(resetTime);
            seq.AppendCallback(() =>
            {
                sprite.enabled = true;
            });

        }
        else
        {
            // EmissionModule is a struct that wraps the particle system, so enabling the copy
            // captured in the callback still affects the system.
            ParticleSystem.EmissionModule es = gameObject.GetComponent<ParticleSystem>().emission;
            es.enabled = false;
            Sequence seq = DOTween.Sequence();
            seq.AppendInterval(resetTime);
            seq.AppendCallback(() =>
            {
                es.enabled = true;
            });
        }
    }

    public void OnPause(bool isPause)
    {
       
    }

    public void OnEntertBlock(ILevelBlock block)
    {
     
    }

    public void OnLeaveBlock(ILevelBlock block)
    {
       
    }

    public void OnPickingTime(float time)
    {
        
    }
}
