/*
 * A hittable key that counts a combo: each accepted hit lights one more lamp and restarts a time
 * window, and reaching attackTimes hits fires the IDoorTriggerable targets and a pair of particle
 * effects. Action handles each hit, while Update advances the shared attackTimer, brightens the
 * sprite across the window and clears the count, lamps and tint when it lapses. Stored jump tweens
 * are stopped by Action or completed by SupressTween, and OnReset restores the starting state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class LanternKey : Attackable , ILevelItem {

    public Attackable comboTarget;
    public float cooldownTime = 0.3f;
    /// <summary>
    /// comboFutureTime is the lead time GetFutureTime reports when the next target is comboTarget;
    /// other targets get the inherited futureTime.
    /// </summary>
    public float comboFutureTime;
    public int attackTimes;
    public float attackWindowTime;
    public GameObject[] triggerObjects;
    /// <summary>
    /// activeIndex is the value passed to OnActive on each IDoorTriggerable in triggerObjects when
    /// the combo completes.
    /// </summary>
    public int activeIndex;
    public bool OneTime;
    public SpriteRenderer[] lights;
    public bool triggerOnce;

    public GameObject particleEffectPrefab;

    public Transform upperFireTarget;
    public Transform bottomFireTarget;

    private float attackTimer;
    private int attackedTimes;
    private bool startAccecpt;
    private SpriteRenderer sprite;
    private Color originalColor;
    private Transform myTrans;

    private bool available = true;

    List<Tween> attackTweens = new List<Tween>();

    private bool triggered;

    void Awake() {
        myTrans = transform;
        sprite = GetComponent<SpriteRenderer>();
        originalColor = sprite.color;
    }

    // Use this for initialization
    void Start () {
        base.Start();
        _next = new Attackable[] { comboTarget, next };
    }

    // return the time for coming up, the other prerequisite element must be ready before the time
    public override float GetFutureTime(Attackable _next) {
        if (_next == comboTarget) {
            return comboFutureTime;
        }
        return futureTime;
    }

    public override bool IsFixYSpeed(Attackable next) {
        if (next == comboTarget) {
            return false;
        }
        return true;
    }

    public override void SetJumpTween(Tween tween) {
        attackTweens.Add(tween);
    }

    public override void PlayAnimationAfterTime(string name , float time ) {
    }

    public void SupressTween() {
        for (int i = 0; i < attackTweens.Count; i++) {
            // Kill(true) completes each stored jump tween, snapping it to its end state before the
            // list is cleared.
            attackTweens[i].Kill(true);
        }
        attackTweens.Clear();
    }

    // Action occur after hit exactly
    public override bool Action(Attackable _next)
    {
        if (_next == next) return true;

        // switch when anim over,let jump tween last long
        for (int i = attackTweens.Count - 1; i >= 0; i--) {
            // Kill(false) stops pending jump tweens where they are; going backward keeps RemoveAt
            // from shifting entries not yet visited.
            attackTweens[i].Kill(false);
            attackTweens.RemoveAt(i);
        }

        // A timer of zero means no combo is running, so this hit starts the window and lights only
        // the first lamp. A one-hit key's hit completes it, so it takes the branch below.
        if (attackTimer <= 0 && attackTimes > 1) {
            startAccecpt = true;
            attackTimer = 0;
            ++attackedTimes;
            if(lights.Length > 0) lights[0].enabled = true;
        } else if (attackTimer < attackWindowTime) {
            ++attackedTimes;
            // Lamps are lit only while there are at least as many lamps as counted hits; e.g. with
            // three lamps and attackedTimes 2, lamps 0 and 1 are switched on.
            if (lights.Length > 0 && lights.Length >= attackedTimes) {
                for (int i = 0; i < attackedTimes; i++) {
                    lights[i].enabled = true;
                }
            }
            attackTimer = 0;
            startAccecpt = true;
            // Example: with attackTimes 3 the hits count 1, 2, 3 and the third completes the
            // combo; Available then stays false until the window lapses and Update clears
            // attackedTimes.
            if (attackedTimes == attackTimes) {
                Sequence mySeq = DOTween.Sequence();
                // available is cleared at once and restored only by the callback 0.3 s later,
                // unless OneTime deactivates the object instead.
                available = false;
                mySeq.AppendInterval(0.3f);
                mySeq.AppendCallback(()=>{
                    if (!OneTime)
                        available = true;
                    else
                        gameObject.SetActive(false);

                    if(particleEffectPrefab != null) {
                        GameObject upperClone = GameObject.Instantiate(particleEffectPrefab);
                        upperClone.transform.parent = transform;
                        upperClone.transform.localPosition = Vector2.zero;
                        // The upper effect gets identity world rotation, while the lower one is
                        // turned 180 degrees about z so the two face opposite ways.
                        upperClone.transform.rotation = Quaternion.Euler(0,0,0);
                        upperClone.transform.position = upperFireTarget.position;

                        GameObject bottomClone = GameObject.Instantiate(particleEffectPrefab);
                        bottomClone.transform.parent = transform;
                        bottomClone.transform.localPosition = Vector2.zero;
                        bottomClone.transform.rotation = Quaternion.Euler(0,0,-180);
                        bottomClone.transform.position = bottomFireTarget.position;
                    }
                });
                if (triggerObjects.Length > 0) {
                    // With triggerOnce set, the targets are notified only on the first completed
                    // combo until OnReset clears triggered; otherwise every completed combo
                    // notifies them.
                    if (!triggerOnce) {
                        foreach (GameObject go in triggerObjects) {
                            IDoorTriggerable to = (IDoorTriggerable)go.GetComponent(typeof(IDoorTriggerable));
                            if (to != null)
                                to.OnActive(activeIndex);
                        }
                        if (OneTime)
                            available = false;
                    } else {
                        if (!triggered) {
                            triggered = true;
                            foreach (GameObject go in triggerObjects) {
                                IDoorTriggerable to = (IDoorTriggerable)go.GetComponent(typeof(IDoorTriggerable));
                                if (to != null)
                                    to.OnActive(activeIndex);
                            }
                            if (OneTime)
                                available = false;
                        }
                    }
                }
            }
            if (attackTweens.Count > 0) {
                for (int i = attackTweens.Count - 1; i >= 0; i--) {
                    attackTweens[i].Kill(false);
                    attackTweens.RemoveAt(i);
                }
            }
        } else {
            // A hit arriving after the window has run out drops the count and is refused.
            attackedTimes = 0;
            return false;
        }
        return true;
    }

    public override bool Available() {
        return attackedTimes < attackTimes && available;
    }

    public override void React(Vector2 dir, float delay = 0) {
    }

    public override bool AffectGravity() {
        // Reports gravity as affected only while a window is running, with the timer strictly
        // between zero and attackWindowTime.
        if (attackTimer > 0 && attackTimer < attackWindowTime)
            return true;
        else
            return false;
    }

    public override void Update() {
        base.Update();
        if (startAccecpt) {
            attackTimer += TimeMgr.instance.deltaTime;
            if (attackTimer > attackWindowTime) {
                attackTimer = 0;
                attackedTimes = 0;
                sprite.color = originalColor;
                startAccecpt = false;
                myTrans.DOScale(new Vector2(1, 1), 1);
                foreach (SpriteRenderer sr in lights) {
                    sr.enabled = false;
                }
            } else {
                // Intensity rises from 0 to 1 across the window; e.g. 0.3 s into a 0.6 s window
                // the sprite is drawn at half its original RGB, alpha unchanged.
                float intensity = attackTimer / attackWindowTime;
                sprite.color = originalColor * new Color(intensity, intensity, intensity, 1);
            }
        }
    }

    public void OnReset() {
        // Reactivation undoes a OneTime key's SetActive(false), and clearing triggered lets a
        // triggerOnce key fire again.
        gameObject.SetActive(true);
        foreach (SpriteRenderer sr in lights) {
            sr.enabled = false;
        }
        attackedTimes = 0;
        attackTimer = 0;
        sprite.color = originalColor;
        startAccecpt = false;
        available = true;
        triggered = false;
    }

    public void OnPause(bool pause) {}

    public void OnEntertBlock(ILevelBlock block) {
        foreach(SpriteRenderer sr in lights) {
            sr.enabled = false;
        }
    }

    public void OnLeaveBlock(ILevelBlock block) {}
}
