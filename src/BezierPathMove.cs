/*
 * Moves the object along the curve of a BezierCurveManager at a fixed speed, going back and forth
 * when isRevert is set. Start turns the curve length and speed into a travel time shared with the
 * manager. Update moves a timer by TimeMgr's delta and places the object at the curve point for
 * that time. OnReset stops motion, tweens the object back to its start and then restarts the timer
 * from zero.
 */
using UnityEngine;
using PELTARO;
using DG.Tweening;

public class BezierPathMove : MonoBehaviour,ILevelItem 
{
    public float speed;
    public bool isRevert;
    public BezierCurveManager bMgr;

    private Transform myTrans;
    private float length;
    private float time;
    private float startTimer;
    private float timer;
    private bool revertState;

    private Vector2 initPos;

    private bool isStart = false;
    private bool isInit = false;
    // Use this for initialization
    void Awake () 
    {
        myTrans = transform;
        if (bMgr == null)
        {
            Debug.LogError("you must place a BezierCurveManager in children!");
        }
        
        initPos = myTrans.position;
        isStart = true;
    }
	void Start () 
	{
        length = bMgr.Length;
        // For example, a length of 10 at speed 2 gives 5 seconds, and the same value goes to the
        // manager before any GetPositionAtTime call.
        time = length / speed;
        bMgr.SetTime(time);

        timer = 0.0f;
        startTimer = timer;
	}
	// Update is called once per frame
	void Update () 
	{
        if (!isStart)
            return;

        
        if (revertState == false)
        { 
            timer += TimeMgr.instance.deltaTime;
            if (timer > time)
            {
                // Clamping just under time keeps the sample on the curve; without isRevert the
                // timer is clamped here every frame, so the object rests at the end.
                timer = time - 0.00001f;
                if(timer<0.0f)
                {
                    timer = 0;
                }
                if (isRevert)
                {
                    revertState = !revertState;
                }
            }
        }
        else 
        {
            timer -= TimeMgr.instance.deltaTime;
            if (timer < 0.0f)
            {
                timer = 0.0f;
                if (isRevert)
                {
                    revertState = !revertState;
                }
            }
        }

        myTrans.position = bMgr.GetPositionAtTime(timer);
	}

    void Reset()
    {
        isStart = true;
        timer = startTimer;
        revertState = false;
    }

   
    public void OnReset()
    {
        isStart = false;
        myTrans.DOMove(new Vector3(initPos.x, initPos.y, myTrans.position.z), 0.5f);
        // The 0.51 second delay lets the 0.5 second tween finish before Reset restarts movement.
        Invoke("Reset", 0.51f);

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
