/*
 * Moves an object once, or back and forth, along the straight segment between two marker
 * transforms at a set speed. Awake derives the travel time from the segment length and a starting
 * timer from where the object already sits, and Update turns the timer into a Lerp fraction.
 * OnActive switches to one LinePathParam set, which can change the endpoints and speed or hold the
 * object still, and OnReset restores the start position, endpoints and speed. With needAreaTrigger
 * set, motion waits for a player or NPC to enter the area.
 */
using UnityEngine;
using PELTARO;
using DG.Tweening;

[System.Serializable]
public class LinePathParam 
{
    public float speed;
    public Transform point1Trans;
    public Transform point2Trans;
    public Transform initTrans;
}
public class LinePathMove : MonoBehaviour, IDoorTriggerable, IArearTriggerable, ILevelItem
{

    public Transform point1Trans;
    public Transform point2Trans;
    public float speed;
    public bool isRevert;
    public bool needAreaTrigger;
    public LinePathParam[] linePathParams;

    public float volume;
    public bool needSfx;
    public string triggerSfxName = string.Empty;

    private Transform myTrans;
    private Vector2 point1;
    private Vector2 point2;
    private float originalSpeed;

    private float time;
    private float startTimer;
    private float timer;
    private bool keepStill;
    private bool revertState;

    private Vector2 initPos;

    private bool isStart = false;
    private bool isInit = false;
    void Awake()
    {
        myTrans = transform;
        point1 = point1Trans.position;
        point2 = point2Trans.position;

        float len = Vector2.Distance(point1, point2);
        time = len / speed;
        Vector2 v = new Vector2(myTrans.position.x,myTrans.position.y) - point2;
        float vLen = v.magnitude;
        // The timer is the fraction of the way from point1: with a length of 10 and the object 4
        // from point2, the timer is 0.6 of time, so the first Lerp keeps it where it stands.
        timer = (1-vLen/len) * time;
        startTimer = timer;

        point1Trans.gameObject.SetActive(false);
        point2Trans.gameObject.SetActive(false);
       
        initPos = myTrans.position;
        isStart = !needAreaTrigger;

        this.originalSpeed = this.speed;
        // needSfx is derived here from whether a sound name was given.
        needSfx = triggerSfxName != string.Empty;
    }
    void Start()
    {
    }
    // Update is called once per frame
    void Update()
    {
        if (GameLogicMgr.Instance.IsPause() )
            return;
        if (!isStart || keepStill)
        {
            return;
        }

        timer += TimeMgr.instance.deltaTime;
        if (timer < time )
        {
            if (revertState == false)
            {
                myTrans.position = Vector2.Lerp(point1, point2, timer / time);
            }
            else
            {
                myTrans.position = Vector2.Lerp(point2, point1, timer / time);
            }
            if (needSfx && SoundMgr.Instance.IsSfxPlaying(triggerSfxName) == false)
            {
                SoundMgr.Instance.PlaySfx(triggerSfxName, volume, true, 0, 0);
            }
        }
        else
        {
            if (isRevert)
            {
                // Restarting at zero with revertState flipped makes the next leg run from the far
                // end.
                timer = 0.0f;
                revertState = !revertState;
            }
            else
            {
                // Without isRevert the timer keeps growing, the object stays at its last lerped
                // position and the looping sound is stopped.
                if (needSfx && SoundMgr.Instance.IsSfxPlaying(triggerSfxName))
                {
                    SoundMgr.Instance.StopSfx(triggerSfxName, 0);
                }
            }
        }
    }

    void Reset()
    {
        isStart = !needAreaTrigger;
        timer = startTimer;
        revertState = false;

        this.speed = originalSpeed;
        point1 = point1Trans.position;
        point2 = point2Trans.position;

        float len = Vector2.Distance(point1, point2);
        time = len / speed;

        this.keepStill = false;
    }
    
    public void OnReset()
    {
        isStart = false;
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(0.5f);
        // Motion waits half a second, tweens back over another half, and only the completed tween
        // calls Reset.
        seq.Append(myTrans.DOMove(new Vector3(initPos.x, initPos.y, myTrans.position.z), 0.5f).OnComplete(()=>
        {
            Reset();
        }));
    }
    public void OnPause(bool isPause)
    {
        
    }

    public void OnActive(int index)
    {

        if (linePathParams.Length - 1 < index)
        {
            Debug.LogWarning("index: " + index + " params not found");
            return;
        }

        LinePathParam param = linePathParams[index];

        point1 = param.point1Trans.position;
        point2 = param.point2Trans.position;
        speed = param.speed;
        float len = Vector2.Distance(point1, point2);

        // A zero or negative speed holds the object still, optionally after moving it to
        // initTrans; keepStill stays set until Reset.
        if(speed <= 0.0f)
        {
            keepStill = true;
            if (param.initTrans != null)
            {
                Vector3 newPos = param.initTrans.position;
                isStart = false;
                myTrans.DOMove(newPos, 0.1f).OnComplete(()=>
                {
                    isStart = true;
                });
            }

            timer = 0;
            return;
        }

        time = len / speed;
        keepStill = false;

        Vector2 newV2;
        if (param.initTrans != null)
        {
            Vector3 newPos = param.initTrans.position;
            newV2 = newPos - param.point2Trans.position;
            // isStart is cleared during the 0.1 second tween so Update leaves the position alone,
            // then set afterwards even if no area trigger had fired.
            isStart = false;
            myTrans.DOMove(newPos, 0.1f).OnComplete(() =>
            {
                isStart = true;
            });
        }
        else
        {
            newV2 = myTrans.position - param.point2Trans.position;
        }
        float vLen = newV2.magnitude;
        float norm = vLen / len;
        if (revertState)
        {
            // A reverse leg lerps from point2, so the fraction is the distance from point2: with
            // length 10, distance 3 and time 5 this gives 1.5, while the forward leg gives 3.5.
            this.timer = norm * time;
        }
        else
        {
            this.timer = (1 - norm) * time;
        }
    }
    public void OnAreaTriggerEnter(Collider2D coll)
    {
        if (!needAreaTrigger)
            return;
        if (coll.CompareTag("Player") || coll.CompareTag("NPC"))
        {
            isStart = true;
        }
    }

    public void OnAreaTriggerExit(Collider2D coll)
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
