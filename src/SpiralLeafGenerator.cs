/*
 * Spawns pooled leaves at a fixed interval around a parent. When triggered, it blows every live
 * leaf toward blowTarget along a noisy path, then pushes it on, fades it and returns it to the
 * pool. Update spawns only in the generating state. Each leaf gets a random position, rotation and
 * scale plus the set sorting order, and may get a DOTween sequence that fades and returns it after
 * a set time. OnActive kills those sequences and switches to the blown state, which ends spawning
 * until OnReset pools every leaf, kills every tween and resumes generating. leaves and tweens are
 * shared by both paths, and completion callbacks remove entries from them.
 */
using UnityEngine;
using System.Collections.Generic;
using PELTARO;
using DG.Tweening;

public class SpiralLeafGenerator : GeneralGenerator, IDoorTriggerable, ILevelItem
{
    /// <summary>
    /// state holds one of these three values.
    /// </summary>
    private const int StateWaiting = 0;
    private const int StateGenerating = 1;
    private const int StateBlown = 2;

    //自动消失
    public bool autoDestroy;
    /// <summary>
    /// Total lifetime of a leaf; with autoFadeout set, the fade runs from autoFadeoutTime to this
    /// time. Example: autoFadeoutTime 2 and autoDestroyTime 5 give 2 seconds unchanged and then a
    /// 3-second fade.
    /// </summary>
    public float autoDestroyTime;
    //自动淡化
    public bool autoFadeout;
    public float autoFadeoutTime;
    //吹叶参数
    public Transform blowTarget;
    /// <summary>
    /// Least and greatest length of the final push past the destination, picked per leaf.
    /// </summary>
    public Vector2 blowLengthRange = new Vector2(80, 120);
    public Vector2 blowDir;
    /// <summary>
    /// Half-width and half-height of the area around blowTarget where each leaf's path ends.
    /// </summary>
    public Vector2 destRangeOffset = new Vector2(100, 100);
    /// <summary>
    /// Least and greatest uniform scale given to each new leaf.
    /// </summary>
    public Vector2 scaleRangeOffset = new Vector2(0.8f, 1.5f);
    /// <summary>
    /// Largest random x and y shift added to each intermediate path point.
    /// </summary>
    public Vector2 blowNoiseOffset = new Vector2(100, 100);
    public float blowDelay = 0.5f;
    public float blowTime = 1f;
    public int order;

    private bool active = true;
    private List<Tween> tweens = new List<Tween>();
    private List<GameObject> leaves = new List<GameObject>();
    private int state;

    protected override void Awake()
    {
        base.Awake();
        // Generation starts in Awake, so leaves spawn from the first unpaused frame; StateWaiting
        // is never entered.
        state = StateGenerating;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        // While paused, no timer advances and no leaf spawns.
        if(GameLogicMgr.Instance.IsPause())
        {
            return;
        }
        switch(state)
        {
            case StateWaiting:
                break;
            case StateGenerating:
                // Example: with interval 0.5 and deltaTime 0.02 a leaf spawns about every 26
                // frames, since the timer must exceed the interval and then restarts at zero.
                this.timer += TimeMgr.instance.deltaTime;
                if (this.timer > this.interval)
                {
                    this.timer = 0;
                    // A pooled leaf may have been faded or blown before, so color, transform,
                    // animator triggers and order are all set again below.
                    GameObject go = this.pool.GetObjectForType(this.prefab.name, false);
                    go.transform.parent = this.parent;
                    go.transform.localPosition = new Vector2(Random.Range(-offsetRange.x, offsetRange.x), Random.Range(-offsetRange.y, offsetRange.y));
                    go.transform.rotation = Quaternion.Euler(0, 0, Random.Range(rotateRange.x, rotateRange.y));
                    var scale = Random.Range(scaleRangeOffset.x, scaleRangeOffset.y);
                    go.transform.localScale = new Vector2(scale, scale);
                    SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
                    if(sprite != null)
                    {
                        sprite.color = Color.white;
                        sprite.sortingOrder = order;
                    }
                    Animator ani = go.GetComponent<Animator>();
                    if(ani != null)
                    {
                        go.GetComponent<Animator>().ResetTrigger("still");
                        go.GetComponent<Animator>().SetTrigger("rotate");
                    }
                    this.leaves.Add(go);
                    
                    // With autoFadeout but not autoDestroy, a sequence is created and tracked but
                    // nothing is added to it, so the leaf stays until it is blown or reset.
                    if (autoDestroy || autoFadeout)
                    {
                        var seq = DOTween.Sequence();
                        tweens.Add(seq);
                        if (autoDestroy)
                        {
                            // Without a SpriteRenderer the fade is left out and the leaf just
                            // returns after autoDestroyTime.
                            if (sprite != null && autoFadeout)
                            {
                                seq.AppendInterval(autoFadeoutTime);
                                seq.Append(sprite.DOFade(0, autoDestroyTime - autoFadeoutTime));
                            }
                            else
                            {
                                seq.AppendInterval(autoDestroyTime);
                            }
                            seq.OnComplete(() =>
                            {
                                // Alpha is restored before pooling, so a reused leaf does not come
                                // back transparent.
                                if (sprite != null && autoFadeout)
                                {
                                    sprite.color = Color.white;
                                }
                                pool.PoolObject(go);
                                // Removing itself from both lists keeps OnActive and OnReset from
                                // touching a leaf that is already back in the pool.
                                tweens.Remove(seq);
                                leaves.Remove(go);
                            });
                        }
                    }
                }
                break;
            case StateBlown:
                break;

        }
    }

    /// <summary>
    /// Builds a per-leaf closure that returns that leaf to the shared ObjectPool instance; the blow
    /// sequence calls it on completion.
    /// </summary>
    private System.Action PollLeaf(GameObject go)
    {
        return () => {
            ObjectPool.instance.PoolObject(go);
        };  
    }

    private System.Action StopRotateAnimation(Animator animator)
    {
        return () =>
        {
            animator.ResetTrigger("rotate");
            animator.SetTrigger("still");
        };
    }

    /// <summary>
    /// Acts only while generating, so later calls return until OnReset. Auto-destroy tweens are
    /// killed first; Kill does not run their completion callbacks, so every current leaf stays in
    /// leaves and is blown.
    /// </summary>
    public void OnActive(int index)
    {
        if(state != StateGenerating)
        {
            return;
        }
        active = false;
        foreach (Tween tween in tweens)
        {
            tween.Kill();
        }
        tweens.Clear();
        state = StateBlown;
        Vector3 targetPos = blowTarget.position;
        Vector2 dir = blowDir.normalized;
        foreach (GameObject go in leaves)
        {
            Vector3 destination = targetPos + new Vector3(Random.Range(-this.destRangeOffset.x, this.destRangeOffset.x), Random.Range(-this.destRangeOffset.y, this.destRangeOffset.y), 0);
            var seq = DOTween.Sequence();
            tweens.Add(seq);
            SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();

            // The straight line to the destination is cut into five equal steps. Example: a
            // distance of 500 gives steps of 100.
            float segSpan = (destination - go.transform.position).magnitude / 5;
            Vector3 segDir = (destination - go.transform.position).normalized;
            float totalSubDelay = 0;
            for (int i = 0; i < 5; i++)
            {
                // Step i ends (i+1)/5 of the way, so the last move reaches the destination.
                Vector3 dest = go.transform.position + (i + 1) * segDir * segSpan;
                // Noise goes only on the four intermediate points.
                if (i < 4)
                {
                    dest.x += Random.Range(-blowNoiseOffset.x, blowNoiseOffset.x);
                    dest.y += Random.Range(-blowNoiseOffset.y, blowNoiseOffset.y);
                }
                // Step times shrink so the leaf speeds up: (1 - (i+1)/5 + 0.05) * 0.7 gives 0.595,
                // 0.455, 0.315, 0.175 and 0.035 seconds, 1.575 in total.
                float time = (1f - (i + 1) / 5f + 0.05f) * 0.7f;
                totalSubDelay += time;
                seq.Append(go.transform.DOMove(dest, time));
            }
            var stopAnimation = StopRotateAnimation(go.GetComponent<Animator>());
            seq.AppendCallback(() =>
            {
                stopAnimation();
            });
            seq.AppendInterval(blowDelay);
            // After the pause, the leaf is pushed from its destination along blowDir turned up to
            // 45 degrees either way, by a random length within blowLengthRange.
            seq.Append(go.transform.DOMove(destination + Quaternion.Euler(0, 0, Random.Range(-45f, 45f)) * (Vector3)dir * Random.Range(blowLengthRange.x, blowLengthRange.y), blowTime));
            // Inserted at an absolute time, totalSubDelay + blowDelay, so the fade runs alongside
            // the final push rather than after it.
            seq.Insert(totalSubDelay + blowDelay, sprite.DOFade(0, blowTime));
            var pool = PollLeaf(go);
            seq.OnComplete(() =>
            {
                leaves.Remove(go);
                pool();
            });
        }
    }
    /// <summary>
    /// Leaves are pooled before their tweens are killed; killing does not fire completion
    /// callbacks, so no leaf is pooled twice.
    /// </summary>
    public void OnReset()
    {
        this.active = true;
        this.state = StateGenerating;
        foreach (GameObject go in leaves)
        {
            ObjectPool.instance.PoolObject(go);
        }
        leaves.Clear();
        foreach(Tween tween in tweens)
        {
            tween.Kill();
        }
        tweens.Clear();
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
