/*
 * Moves a rain sprite under constant acceleration and recycles it after reuseTime seconds of game
 * time. When showDrop is set, it then freezes, hides its sprite and plays a splash on dropObj for
 * the clip's length before handing itself to reuseCall. Otherwise it snaps back to the local
 * origin and is handed over at once. Nothing advances while the game is paused, including the
 * timer.
 */
using UnityEngine;
using System;

public class Rain : MonoBehaviour
{
    public Vector2 vel;
    public Vector2 accel = Vector2.zero;
    private Vector2 tempVec2 = Vector2.zero;
    public float reuseTime;
    public Vector2 endPoint;
    public Action<GameObject> reuseCall;

    public GameObject dropObj;

    public AnimationClip clip;

    public bool showDrop;

    private bool alive;
    private Animator dropAnime;
    private float dropTime;
    private Transform myTrans;

    private float timer;

    SpriteRenderer sprite;
    private ObjectPool op;

    void Awake()
    {
        myTrans = transform;

        dropAnime = dropObj.GetComponent<Animator>();
        // The splash lasts as long as the clip: with reuseTime 2 and a 0.5 s clip, the drop falls
        // for 2 s and is recycled after 2.5 s.
        dropTime = clip.length;

        alive = true;

        sprite = GetComponent<SpriteRenderer>();

        showDrop = true;
    }

    void Start()
    {
        op = ObjectPool.instance;
    }

    void Update()
    {
        if (GameLogicMgr.Instance.IsPause())
        {
            return;
        }

        if (alive)
        {
            tempVec2 = myTrans.localPosition;

            // Velocity is updated before position, so the new velocity already moves the drop this
            // frame.
            vel = vel + accel * TimeMgr.instance.deltaTime;
            tempVec2 = (tempVec2 + vel * TimeMgr.instance.deltaTime);

            myTrans.localPosition = tempVec2;
        }

        timer += TimeMgr.instance.deltaTime;

        if (timer > reuseTime && alive)
        {
            if (showDrop)
            {
                alive = false;
                dropObj.SetActive(true);
                sprite.enabled = false;
                dropAnime.Play("raindrop");
            }
            else
            {
                timer = 0;
                alive = true;
                dropObj.SetActive(false);
                sprite.enabled = true;
                myTrans.localPosition = Vector2.zero;
                if (reuseCall != null)
                {
                    reuseCall(gameObject);
                }

                return;
            }
        }

        if (timer > reuseTime + dropTime)
        {
            timer = 0;
            alive = true;
            dropObj.SetActive(false);
            sprite.enabled = true;

            if (reuseCall != null)
            {
                reuseCall(gameObject);
            }
        }
    }
}
