/*
 * Moves an object around a loop whose centre is a base point, and can also swing that base point
 * around a centre transform. Awake records the start position and, when orbiting, the orbit radius
 * and angle. Each unpaused frame, Update advances the timers by TimeMgr's delta time, moves the
 * base along the orbit and adds an offset of size bias. OnReset waits briefly and then calls
 * _Reset, which restores the start position and uses SetInitPos to recompute the orbit.
 */
using PELTARO;
using UnityEngine;

public class SinMove : MonoBehaviour, ILevelItem {

    public bool randomStart;
    public float bias;
    public bool autoRotate;
    /// <summary>
    /// Sign applied to the orbit's angular speed in Update and to the velocity from
    /// GetRotateLinearVel.
    /// </summary>
    public int direction = 1; //1 or -1
    private int sinDirection = 1; // 1 or -1
    public Transform rotateCenterTrans;
    public float rotateSpeed;
    private Transform myTrans;
    private Vector2 initPos;
    private Vector2 originalPos;
    private float waitTime;
    private float timer;
    private float autoRotateTimer;
    private float radius;

    private float sinDirectionTimer;
    private float sinDirectionTime;

    void Awake()
    {
        myTrans = transform;
        initPos = myTrans.position;
        originalPos = initPos;
        if (autoRotate)
        {
            // When autoRotate is set, rotateCenterTrans must be assigned before Awake runs.
            radius = Vector2.Distance(initPos, rotateCenterTrans.position);
        }
        sinDirectionTimer = 0;
        sinDirectionTime = Random.Range(2f, 3);
        if (randomStart)
        {
            // Nothing waits here: timer starts at this value, so objects with randomStart begin at
            // different points on the loop.
            waitTime = Random.Range(0.3f, 4f);
        }else
        {
            waitTime = 0;
        }
        timer = waitTime;

        if (autoRotate)
        {
            Vector2 pos = myTrans.position - rotateCenterTrans.position;
            // Starting angle in radians, so the orbit begins where the object already sits. For
            // example, an offset of (0, 2) gives π/2.
            autoRotateTimer = Mathf.Atan2(pos.y, pos.x);
        }
    }

    public void SetInitPos(Vector2 pos)
    {
        initPos = pos;
        if (autoRotate)
        {
            radius = Vector2.Distance(initPos, rotateCenterTrans.position);
            Vector2 pos1 = initPos - new Vector2(rotateCenterTrans.position.x, rotateCenterTrans.position.y);
            autoRotateTimer = Mathf.Atan2(pos1.y, pos1.x);
        }
    }

    public Vector2 GetCurrentPos()
    {
        // Uses the same formula as Update. The 23° phase shift (about 0.401 rad) on y turns the
        // circle into an ellipse. At timer 0, the offset is (bias, about 0.39·bias).
        return new Vector2(initPos.x + bias * Mathf.Cos(timer), initPos.y + bias * Mathf.Sin(timer + 23f / 360f * Mathf.PI * 2f));
    }

    void Start () {
		
	}

    void _Reset()
    {
        direction = 1;
        myTrans.position = originalPos;
        SetInitPos(originalPos);
        sinDirectionTimer = 0;
        sinDirection = 1;
    }
    public void OnReset()
    {
        // Invoked by name after 0.45 s, so renaming _Reset breaks this without any error.
        Invoke("_Reset", 0.45f);
    }

    public void OnPause(bool isPause)
    {
    }

    public Vector2 GetRotateLinearVel()
    {
        if (autoRotate)
        {
            Vector2 v = rotateCenterTrans.position - myTrans.position;
            // Rotating the vector toward the centre by 90° and scaling it by
            // rotateSpeed·-direction gives the orbit's tangent velocity, radius·rotateSpeed in
            // size. The loop offset from bias is left out.
            Vector2 scrollVel = Quaternion.Euler(0, 0, 90) * v * rotateSpeed * -direction;
            return scrollVel;
        }
        return Vector2.zero;
    }

    void Update () {
        // While paused, all timers freeze, so motion resumes without a jump.
        if (GameLogicMgr.Instance.IsPause())
        {
            return;
        }

        timer += TimeMgr.instance.deltaTime;
        sinDirectionTimer += TimeMgr.instance.deltaTime;
        if (sinDirectionTimer > sinDirectionTime)
        {
            sinDirection *= -1;
            sinDirectionTimer = 0;
            sinDirectionTime = Random.Range(2f, 3f);
        }
        if (autoRotate)
        {
            autoRotateTimer += rotateSpeed * TimeMgr.instance.deltaTime * direction;
            // The base point is rebuilt from the angle each frame, so it follows a moving centre.
            initPos.x = rotateCenterTrans.position.x + radius * Mathf.Cos(autoRotateTimer);
            initPos.y = rotateCenterTrans.position.y + radius * Mathf.Sin(autoRotateTimer);
        }

        myTrans.position = new Vector2(initPos.x + bias * Mathf.Cos(timer), initPos.y + bias * Mathf.Sin(timer + 23f/360f * Mathf.PI * 2f));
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
