/*
 * Checkpoint trigger that reacts when the player enters it. An ordinary checkpoint sets the
 * player's respawn point, plays a one-second burst effect and a sound, lights its candle and then
 * brightens its background; a block-end checkpoint does none of this. Either kind makes its
 * LevelBlock, assigned by LevelBlock.OnActive, the current block if the player has not yet entered
 * it. Block enter and leave callbacks put the background back to the colour stored in Awake.
 */
using UnityEngine;
using DG.Tweening;

public class LevelCheckPoint : MonoBehaviour , ILevelItem
{
    public int index;
    public bool isBlockEnd;
    public LevelBlock levelBlock;
    public ParticleSystem candlePs;
    public Transform explosionTargetTrans;
    public GameObject explosionPsPrefab;
    public SpriteRenderer candleBackgroundSprite;
    Color originalBackgroundColor;
    void Awake()
    {
        if (candleBackgroundSprite != null)
        {
            originalBackgroundColor = candleBackgroundSprite.color;
        }
        if (candlePs != null)
        {
            ParticleSystem.EmissionModule em = candlePs.emission;
            // Emission starts off and is turned on only when the player reaches this checkpoint.
            em.enabled = false;
        }
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        string tagName = other.gameObject.tag;
        if (tagName == "Player")
        {
            if (!isBlockEnd)
            {
                GameLogicMgr.Instance.playerController.SetRespawnPoint(transform.position);

                if (explosionPsPrefab != null)
                {
                    GameObject explosionPsGo = GameObject.Instantiate(explosionPsPrefab);
                    explosionPsGo.transform.parent = transform;
                    // explosionTargetTrans is read without a null check, so it must be set
                    // whenever explosionPsPrefab is.
                    explosionPsGo.transform.localPosition = explosionTargetTrans.localPosition;
                    Destroy(explosionPsGo, 1.0f);

                    // The check keeps repeated checkpoint hits from stacking the same sound.
                    if (!SoundMgr.Instance.IsSfxPlaying("checkPoint"))
						SoundMgr.Instance.PlaySfx("checkPoint", 0.7f, false, 0, 0);
                }

                if (candleBackgroundSprite != null && candlePs != null)
                {
                    Sequence seq = DOTween.Sequence();
                    ParticleSystem.EmissionModule em = candlePs.emission;
                    em.enabled = true;
                    // The candle starts emitting at once, and the background tween to white begins
                    // one second later.
                    seq.AppendInterval(1.0f);
                    seq.AppendCallback(() =>
                    {
                        candleBackgroundSprite.DOColor(Color.white, 1.0f);
                    });
                }

                if (levelBlock != null && levelBlock.IsEntered() == false)
                {
                    GameLogicMgr.Instance.currGameSection.SetCurrentBlock(levelBlock, false);
                }
            }
            else
            {
                if (levelBlock != null && levelBlock.IsEntered() == false)
                {
                    GameLogicMgr.Instance.currGameSection.SetCurrentBlock(levelBlock, true);
                }
            }
        }
    }

    public  void OnReset()
    {
        
    }
    public void OnPause(bool isPause)
    {
        
    }
	public void OnEntertBlock(ILevelBlock block)
    {
        if(candleBackgroundSprite != null)
        {
            candleBackgroundSprite.color = originalBackgroundColor;
        }
    }
	public void OnLeaveBlock(ILevelBlock block)
    {
        if(candleBackgroundSprite != null)
        {
            candleBackgroundSprite.DOColor(originalBackgroundColor, 0.1f);
        }
    }
    public void OnPickingTime(float time)
    {

    }
}
