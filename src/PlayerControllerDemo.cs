/*
 * Runs a 2D platformer character as a state machine over ActionState. Each state's Update method
 * reads input, sets acceleration or velocity, and mostly ends in InterpolatePos, which integrates
 * velocity, clamps it and moves the transform. Input arrives in one of two ways: by polling in
 * CheckInput, or by key events routed through InputMgr into CheckInputDown/CheckInputUp. Both set
 * inputDir and actionButtonPressed, which the states consume. Trigger and collision callbacks from
 * child PlayerCollisionCheckers keep hasLand, the wall normal, the attackable list and the wind
 * stack current. In the air, an attack near an Attackable predicts the player's path and schedules
 * a delayed velocity impulse with DOTween. A death freezes the state machine and tweens the player
 * back to the respawn point.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Spine;

using MonsterLove.StateMachine;
using StateMachineBehaviour = MonsterLove.StateMachine.StateMachineBehaviour;

/// <summary>
/// The per-state handlers follow the state machine's name convention: stateName_Enter,
/// stateName_Update and stateName_Exit, one set for each ActionState value used here. The AnimeEnd_
/// methods move between states when the animations end.
/// </summary>
public class PlayerControllerDemo : StateMachineBehaviour, IHeatable, IInputEventHandler, IBlowable, IPlayerController, ILevelItem, IPhysicsEventHandler
{
    /// <summary>
    /// Cached after the first lookup that finds a component. While none exists in the scene, every
    /// access searches again and returns null.
    /// </summary>
    static private PlayerControllerDemo _instance;
    public static PlayerControllerDemo Instance
    {
        get {
            if (_instance == null)
            {
                _instance = FindObjectOfType<PlayerControllerDemo>();
            }
            return _instance;
        }
    }

    public GameObject GetGO()
    {
        return this.gameObject;
    }

    /// <summary>
    /// Reports stand until Start has set inited, so callers that run before the state machine's
    /// first ChangeState still get a valid state.
    /// </summary>
    public ActionState currState
    {
        get
        {
            if (inited)
            {
                return (ActionState)GetState();
            }
            return ActionState.stand;
        }
    }

    /// <summary>
    /// Debug markers moved by the attack prediction: this one gets the predicted position at impact
    /// time, controlPointTrans3 gets the predicted end of the launch, and controlPointTrans2 gets
    /// the position where the impulse actually fired.
    /// </summary>
    public Transform controlPointTrans;
    public Transform controlPointTrans2;
    public Transform controlPointTrans3;
    /// <summary>
    /// Delay in seconds before PlayAttackAnime is invoked by name after an attack press.
    /// </summary>
    public float attackFireDelay;
    Transform myTrans;
    //----------------------------inspector-----------------------
    public float maxRunSpeed;
    /// <summary>
    /// Only the x components are used as horizontal accelerations, and the states flip their sign
    /// to match the facing direction. Run2StandAccel.x is added with the same sign as the velocity,
    /// so it brakes only when configured negative.
    /// </summary>
    public Vector2 stand2RunAccel, Run2StandAccel, JumpAccel;
    /// <summary>
    /// ApplayGravity uses only gravity.y. Directional wind adds the whole vector to the wind
    /// acceleration.
    /// </summary>
    public Vector2 gravity = Vector2.zero;

    public float maxWalkSpeed;
    public Vector2 stand2WalkAccel, walk2StandAccel;
    public Vector2 initJumpSpeed;
    public float maxJumpTime;
    public bool testing;
    /// <summary>
    /// Vertical velocity threshold: once vel.y falls below it while a Fly-tagged animation plays,
    /// the jump turns into a roll.
    /// </summary>
    public float rollYAxisLimit;
    public Animator attackFireAnimator;
    public Animator smokeAnimator;
    public Transform smokeTargetTrans;
    public Animator smokeTurnAnimator;
    public Transform smokeTurnTargetTrans;
    public Animator weaponFireStand;
    public Animator weaponFireNonStand;
    public bool invisible;
    public bool isOverrideVelY;
    public float overrideVelY;
    public bool drawDebugInfo;
    public TextMesh remainTimeTextMesh;
    //---------current attack info -----------------------
    Vector2 vel = Vector2.zero;
    Vector2 accel = Vector2.zero;
    float jumpAccelTimer = 0f;
    /// <summary>
    /// Holds +1 or -1 and is mirrored into localScale.x whenever the facing flips.
    /// </summary>
    int direction;
    Animator animator;
    SkeletonAnimator skeletonAnimator;

    private bool isInLantern;

    # region attack
    public Animator atkAnimator;
    public ParticleSystem atkFirePs;
    public GameObject atkTrailObj;
    public Xft.XffectCache effectPool;
    public Transform rotateRootTrans;
    Xft.XffectComponent currentEffect;
    Tween effectLifeCycle;
    bool isAttack;
    string currAtkAnimeName;
    bool realAttack;
    #endregion

    Vector2 respawnPoint;
    /// <summary>
    /// Set by Land triggers and collisions and cleared when they end. Most ground states leave for
    /// passiveAir as soon as it is false.
    /// </summary>
    bool hasLand;
    bool isCollideWithWall;
    ContactPoint2D currWallContactPoint;
    /// <summary>
    /// Normal of the last wall-like contact, used by InterpolatePos to cancel velocity pointing
    /// into it.
    /// </summary>
    Vector2 currContactNormal;
    /// <summary>
    /// Set when a Land collider is hit with a normal that has any horizontal part. While set, Wall
    /// contacts are ignored and _OnCollisionStay does not mark the player as landed.
    /// </summary>
    bool landBeWall;
    /// <summary>
    /// One-shot switch: when set, the next Land contact skips the landing sound and clears the
    /// flag.
    /// </summary>
    public bool blockPawnDownSfx;
    /// <summary>
    /// True from the start of a death or checkpoint reset until Reset runs. Every trigger,
    /// collision and wind callback returns early while it is set.
    /// </summary>
    bool restting;
    /// <summary>
    /// Set when vertical speed had to be clamped to minYVel. land_Enter uses it once to shake the
    /// camera and then clears it.
    /// </summary>
    bool shake;

    public Animator deathAnimator;
    public AnimationClip death2GhostClip;

    //----------------------------------------------

    bool actionButtonPressed;
    bool rightButtonPressed;
    bool leftButtonPressed;

    bool inited;

    /// <summary>
    /// Attackables whose trigger the player is inside. The nearest one changes gravity and air
    /// control, and it is the source of attack targets.
    /// </summary>
    List<Attackable> currAttackableList = new List<Attackable>(); //an attached lightball object
    Vector2 inputDir = Vector2.zero;
    List<UnityEngine.ContactPoint2D> contactWallPoints = new List<ContactPoint2D>();

    /// <summary>
    /// Regenerated on every reset. Impulse captures the value when it is scheduled and skips its
    /// effect if the value has changed by the time it fires.
    /// </summary>
    string guid;

    /// <summary>
    /// The last entry is the active wind. Enter pushes, exit removes, and death clears the whole
    /// stack.
    /// </summary>
    List<IBlowee> bloweeStack = new List<IBlowee>(); //a list which records local wind object which p has entered

    PlayerCollisionChecker checkerForLand;
    PlayerCollisionChecker checkerForWall;

    /// <summary>
    /// Current seconds between footstep sounds. walk_Enter and run_Enter switch it between the walk
    /// and run intervals.
    /// </summary>
    float footStepInterval = 0.27f;
    public float footstepAudioIntervalRun = 0.27f;
    public float footstepAudioIntervalWalk = 0.5f;
    string[] stepOnGrassSoundNames = { "GrassStep01", "GrassStep02", "GrassStep03", "GrassStep04", "GrassStep05", "GrassStep06", "GrassStep07", "GrassStep08" };
    string[] stepOnWoodSoundNames = { "StepOnWood01", "StepOnWood02", "StepOnWood03", "StepOnWood04", "StepOnWood05", "StepOnWood06", "StepOnWood07", "StepOnWood08" };
    string[] fireSoundNames = { "LanternFire01", "LanternFire02", "LanternFire03", "LanternFire04", "LanternFire05", "LanternFire06" };
    #region attack
    /// <summary>
    /// Length of the clip named atk1, read in Start. Half of it becomes the attack window, so it
    /// stays 0 if no such clip exists.
    /// </summary>
    float atkAnimationLength;

    /// <summary>
    /// True while the player is inside an NPC or ControlTips trigger. stand_Update then lets a tip
    /// handler take the jump press.
    /// </summary>
    bool hasTips;

    #endregion
    //------------------------------

    private int deathCount = 0;

    private bool narrativeMode;

    private IInputEventHandler myInputEventHandler;

    public enum InputMethod
    {
        oldMethod,
        newMethod
    };

    /// <summary>
    /// oldMethod polls the keyboard in CheckInput. newMethod takes key events from InputMgr and
    /// makes CheckInput return early.
    /// </summary>
    public InputMethod inputMethod = InputMethod.oldMethod;

    /// <summary>
    /// Scales the braking applied in DampingVel while airborne with no direction held.
    /// </summary>
    public float jumpDampingFactor;

    public UnityEngine.UI.Text deathCountText;

    /// <summary>
    /// Set during resets so that neither input path changes inputDir or the button flags.
    /// </summary>
    bool blockInput;

	/// <summary>
	/// Returns zero while standing, whatever vel holds.
	/// </summary>
	public float GetVelocityX()
	{
		if (currState == ActionState.stand)
		{
			return 0;
		}
		return vel.x;
	}

	public float GetVelocityY()
	{
		if (currState == ActionState.stand)
		{
			return 0;
		}
		return vel.y;
	}

    /// <summary>
    /// Records which way a slide brakes: -1 while moving right, +1 while moving left. slide_Update
    /// ends the slide when velocity reaches or crosses zero on that side.
    /// </summary>
    private int slideSign;

    /// <summary>
    /// Scratch position shared by InterpolatePos and TestCollideWithLand. The land raycast starts
    /// from this field, not from its oldPos parameter.
    /// </summary>
    Vector2 tempVec2 = Vector2.zero;

    /// <summary>
    /// Appends a line to the static pDocument text, so the log grows for the whole session.
    /// </summary>
    private static void log(string str)
    {
        pDocument += "\n" + str;
    }

    private static string pDocument = "this is test information";

    /// <summary>
    /// Vertical speed limits for normal airborne motion. Reaching minYVel also sets shake.
    /// </summary>
    public float maxYVel;
	public float minYVel;

	private float audioTimer;

    Vector2 worldRight = new Vector2(1f,0);

	bool isFall;
	/// <summary>
	/// Attack animation index (1 to 3) used last. CheckAttack rerolls until it gets a different
	/// one, so the same swing never plays twice in a row.
	/// </summary>
	int currAtkIdx;

	/// <summary>
	/// Set by OnDirectionChanged and cleared at the end of the next InterpolatePos, so it stays
	/// true for at most one movement step.
	/// </summary>
	bool turnDirection;

	float tempT1;
	float tempT2;

	bool currrIsLanternKey;

    public bool recordInput;

	/// <summary>
	/// attackWindowTimer counts up after an attack press. While it is below attackWindowTime, each
	/// frame tries to hit a target. The press resets the time to half the atk1 clip.
	/// </summary>
	float attackWindowTimer;
	float attackWindowTime = 0.13333334f;
	/// <summary>
	/// Cleared for about 0.067 s after each attack press, which blocks a new attack in that
	/// interval.
	/// </summary>
	bool afterHitCooldown = true;

	public Vector2 Vel
	{
		get
		{
			return vel;
		}
	}

	public Vector2 Accel
	{
		get
		{
			return accel;
		}
	}

	/// <summary>
	/// Clears held direction before entering stand, so stand_Enter does not forward straight to
	/// run.
	/// </summary>
	public void Stop()
	{
		inputDir = Vector2.zero;
		ChangeState(ActionState.stand, null);
	}

	/// <summary>
	/// Any dir of zero or below faces left, but the value itself is stored unchanged in direction.
	/// </summary>
	public void SetDirection(int dir)
	{
		if (dir > 0)
		{
			myTrans.localScale = new Vector3(1, 1, 1);
		}
		else
		{
			myTrans.localScale = new Vector3(-1, 1, 1);
		}
		direction = dir;
	}

	public void ResetInputStatus()
	{
		inputDir = Vector2.zero;
	}
	//Awake is called when the script instance is being loaded
	void Awake()
	{
		myTrans = transform;
		// Initialize<ActionState> has to run here, before Start makes the first ChangeState.
		animator = GetComponent<Animator>();
		skeletonAnimator = GetComponent<SkeletonAnimator>();
		Initialize<ActionState>();
	}

	// Use this for initialization
	void Start()
	{
		ChangeState(ActionState.stand, null);
		direction = 1;
		if (inputMethod == InputMethod.newMethod)
		{
			InputMgr.Instance.RegisterInputEventHandler(this);
		}
        guid = System.Guid.NewGuid().ToString();
		PlayerCollisionChecker[] checkers = myTrans.GetComponentsInChildren<PlayerCollisionChecker>();
		foreach (PlayerCollisionChecker checker in checkers)
		{
			if (checker.gameObject.name.Contains("wall"))
			{
				checkerForWall = checker;
			}
			else if (checker.gameObject.name.Contains("land"))
			{
				checkerForLand = checker;
			}
			checker.RegisterHandler(this);
		}
		inited = true;
		#region attack
		RuntimeAnimatorController ac = animator.runtimeAnimatorController;
		// If several clips are named atk1, the last one found sets the length.
		for (int i = 0; i < ac.animationClips.Length; i++)
		{
			if (ac.animationClips[i].name == "atk1")
			{
				atkAnimationLength = ac.animationClips[i].length;
			}
		}

		if (atkFirePs != null)
		{
			atkFirePs.Stop();
		}
		#endregion
	}

	/// <summary>
	/// Ignored while the game is paused. Otherwise the key and position go to analytics before the
	/// press is applied.
	/// </summary>
	public void KeyDown(KeyCode key)
	{
		//game paused
		if (GameLogicMgr.Instance.IsPause())
		{
			return;
		}
        TestAnalyticsMgr.Instance.Input(myTrans.position, key.ToString());
        CheckInputDown(key);
	}

    public void KeyUp(KeyCode key)
    {
        //game paused
        if (GameLogicMgr.Instance.IsPause())
        {
            return;
        }
        CheckInputUp(key);
    }

    /// <summary>
    /// Rewrites the scale when its sign disagrees with direction. For example, direction -1 with
    /// scale x 1 gives a product of -1, so the scale becomes (-1, 1, 1).
    /// </summary>
    public void FixSide()
    {
        if (direction * myTrans.localScale.x < 0)
        {
            myTrans.localScale = new Vector3(direction, 1, 1);
        }
    }

	//被KeyDown函数调用
	private void CheckInputDown(KeyCode key)
	{
		if (blockInput)
		{
			return;
		}
		bool dirChanged = false;
        if (key == KeyCode.R)
        {
            GameLogicMgr.Instance.Reset();
        }

        if (key == KeyCode.T)
        {
            deathCount = 0;
            GameLogicMgr.Instance.ClearLevelTimeText();
        }


        if (key == KeyCode.A) //左键
		{
			leftButtonPressed = true;
			inputDir.x = -1;
			if (direction > 0)
			{
				OnDirectionChanged(-1);
				dirChanged = true;
			}
			direction = -1;
			if (currState == ActionState.run || currState == ActionState.accRun)
			{
				if (dirChanged)
				{
					ChangeState(ActionState.slideTurn, "directPlay");
				}
			}
			if (currState == ActionState.slide && Mathf.Abs(vel.x) > maxRunSpeed * 0.5f)
			{
				ChangeState(ActionState.slideTurn);
			}
		
		}
        else if (key == KeyCode.D)
        {
            rightButtonPressed = true;
            inputDir.x = 1;
            if (direction < 0)
            {
                OnDirectionChanged(1);
                dirChanged = true;
            }
            direction = 1;
            if (currState == ActionState.run || currState == ActionState.accRun)
            {
                if (dirChanged)
                {
                    ChangeState(ActionState.slideTurn, "directPlay");
                }
            }
			if (currState == ActionState.slide && Mathf.Abs(vel.x) > maxRunSpeed * 0.5f)
			{
				ChangeState(ActionState.slideTurn);
			}
        }
        else if (key == KeyCode.J) //跳
        {
            actionButtonPressed = true;
        }
    }

    //被KeyUp函数调用，开启接收功能键的信息。
    private void CheckInputUp(KeyCode key)
    {
		if (blockInput)
		{
			return;
		}
        if (key == KeyCode.A)
        {
            leftButtonPressed = false;
        }
        else if (key == KeyCode.D)
        {
            rightButtonPressed = false;
        }
        if (key == KeyCode.A && inputDir.x == -1)
        {
            inputDir.x = 0;
        }
        else if (key == KeyCode.D && inputDir.x == 1)
        {
            inputDir.x = 0;
        }
        if (key == KeyCode.J)
        {
            actionButtonPressed = false;
        }
    }

    /// <summary>
    /// Polling counterpart of CheckInputDown/CheckInputUp. The T shortcut is checked in both modes;
    /// everything else applies only under oldMethod and outside blockInput. It does not read J; the
    /// states poll that themselves.
    /// </summary>
    void CheckInput()
    {

        if (Input.GetKeyDown(KeyCode.T))
        {
            deathCount = 0;
            GameLogicMgr.Instance.ClearLevelTimeText();
        }

        if (inputMethod == InputMethod.newMethod)
		{
			return;
		}
		//block input from dialogue
		if (blockInput)
		{
			return;
		}
        bool dirChanged = false;

        if (Input.GetKeyDown(KeyCode.A))
        {
            inputDir.x = -1;
            if (direction > 0)
            {
                OnDirectionChanged(-1);
                dirChanged = true;
            }
            direction = -1;

			if (currState == ActionState.run)
			{
				if (dirChanged)
				{
				
					accel = Run2StandAccel;
					Debug.Log ("a vel: " + vel);
					Debug.Log ("accel: " + accel);
				
					ChangeState(ActionState.slideTurn);
				}
			}
        }
        else if (Input.GetKeyDown(KeyCode.D))
        {
            inputDir.x = 1;
            if (direction < 0)
            {
                OnDirectionChanged(1);
                dirChanged = true;
            }
            direction = 1;

            if (currState == ActionState.run)
            {
                if (dirChanged)
                {
                    accel = Run2StandAccel;
                    Debug.Log("d vel: " + vel);
                    Debug.Log("accel: " + accel);
                    ChangeState(ActionState.slideTurn);
                }
            }
        }

        if (Input.GetKeyUp(KeyCode.A) && inputDir.x == -1)
        {
            inputDir.x = 0;
        }
        else if (Input.GetKeyUp(KeyCode.D) && inputDir.x == 1)
        {
            inputDir.x = 0;
        }
    }

    /// <summary>
    /// The same wind can be pushed twice. Each push zeroes acceleration and re-enters
    /// passiveAirWithWind, which restarts the wind setup.
    /// </summary>
    public void _OnWindEnter (IBlowee localWind)
    {
        //重置中，无法输入， 直接返回
        if (restting)
        {
            return;
        }
        bloweeStack.Add(localWind); //加进队列
        accel = Vector2.zero;   //加速度
        ChangeState(ActionState.passiveAirWithWind);    //改变状态
    }

    /// <summary>
    /// Remove takes out only the first matching entry, so a wind pushed twice needs two exits.
    /// </summary>
    public void _OnWindExit(IBlowee localWind)
    {
        //重置中，无法输入， 直接返回
        if (restting)
        {
            return;
        }

        //如果p保存的风的list中有localWind，删除，出队。。。
        if (bloweeStack.Contains(localWind))
        {
            bloweeStack.Remove(localWind);
        }
    }

    //被jump_Update调用
    void ApplayGravity(float dt)
    {
        //如果当前列表为空，默认的重力
        if (currAttackableList.Count == 0)
        {
            vel.y += gravity.y * dt;
        }
        else
        {
            //获取队列中范围最小的attackable
            Attackable nearestAttackable = GetNearestAttackable();

            //如果attackable影响重力，给重力变化值增加了重力因子
            if (nearestAttackable.AffectGravity())
            {
                vel.y += gravity.y * nearestAttackable.gravityFactor * dt;
            }

            //如果attackable对重力毫无影响，用默认的重力变化值
            else
            {
                vel.y += gravity.y * dt;
            }
        }
    }

    /// <summary>
    /// The order matters: integrate acceleration, clamp horizontal speed, clamp vertical speed,
    /// cancel motion into walls, stop falling on land, snap to land via a raycast, then move. With
    /// testing set, nothing moves at all.
    /// </summary>
    private void InterpolatePos(float dt)
    {
        if (testing)
        {
            return;
        }

        {
			// Writing tempVec2 back converts it to a Vector3 with z set to 0.
			tempVec2 = myTrans.position;
            // The velocity is updated before the position (semi-implicit Euler). For example,
            // vel.x 100 with accel.x 1000 and dt 0.02 becomes 120, and the step moves 2.4 units.
            vel += accel * dt;

            //封锁横向速度
            if (narrativeMode)
            {
                //剧情模式下的横向速度
                if (vel.x > maxWalkSpeed)
                {
                    vel.x = maxWalkSpeed;
                }
                else if (vel.x < -maxWalkSpeed)
                {
                    vel.x = -maxWalkSpeed;
                }
            }
            else
            {
                //正常模式下的横向速度
                if (vel.x > maxRunSpeed)
                {
                    // Hitting the cap during the accRun phase also finishes that phase early by
                    // switching to run.
                    if (currState == ActionState.accRun)
                    {
                        //横向速度大于最大值，以跑的模式跑
                        ChangeState(ActionState.run);
                    }

                    //横向速度直接设为最大值
                    vel.x = maxRunSpeed;
                }
                else if (vel.x < -maxRunSpeed)
                {
                    //横向速度小于负最大值
                    if (currState == ActionState.accRun)
                    {
                        ChangeState(ActionState.run);
                    }
                    vel.x = -maxRunSpeed;
                }

            }

            /* 状态：弹飞 */
            //封锁纵向速度
            //如果角色处于被吹飞状态
            if (currState == ActionState.passiveAirWithWind)
            {

                //如果此时存在风
                if (bloweeStack.Count > 0)
                {
                    //【最后一个】风
                    IBlowee blower = bloweeStack[bloweeStack.Count - 1];

                    // Only a LocalWind on top of the stack bounds vertical speed in this state.
                    // Other blowee types leave vel.y unclamped.
                    if (blower is LocalWind)
                    {

                        LocalWind localWind = (LocalWind)blower;

                        //对垂直速度设置风的最大垂直速度
                        if (vel.y > localWind.maxHeroYSpeed)
                        {
                            vel.y = localWind.maxHeroYSpeed;
                        }

                        //对垂直速度设置风的最小垂直速度
                        if (vel.y < localWind.minHeroYSpeed)
                        {
                            vel.y = localWind.minHeroYSpeed;
                        }
                    }
                }
            }

            //如果普通状态
            else
            {
                //对垂直速度设置有关下降的『最大』『最小』值
                if (vel.y > maxYVel)
                {
                    vel.y = maxYVel;
                }
                if (vel.y < minYVel)
                {
                    vel.y = minYVel;
                    shake = true;
                }
            }

            //after conner jmup detect
            if (isCollideWithWall)
            {
                Vector2 normal = currContactNormal;
                // A negative dot means the velocity points into the surface. Atan2 gives the
                // normal's angle: about 0° or ±180° is a side wall, so vel.x is zeroed; about -90°
                // faces down, so it is a ceiling and vel.y is zeroed. For example, normal (0, -1)
                // gives -90°.
                float dot = Vector2.Dot(vel.normalized, normal);
                if (dot < 0)
                {
                    float angle = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg;
                    if ((angle > -35 && angle < 35) || (angle > 145 && angle < 215) || (angle < -145 && angle > -215))
                    {
                        vel.x = 0;
                    }
                    if (angle < -55 && angle > -125)
                    {
                        vel.y = 0;
                    }
                }
            }

            // an ad-hoc fixing
            if (hasLand && vel.y < 0)
            {
                // Standing on land, downward velocity is discarded so gravity cannot build up
                // while grounded.
                vel.y = 0;
            }

            //--------------------
            animator.SetFloat("speedX", Mathf.Abs(vel.x));
			// May replace a downward vel.y so that this step ends just on top of the land below,
			// before the position is advanced.
			TestCollideWithLand(tempVec2, tempVec2 + vel * dt);
			tempVec2.x += vel.x * dt;
			if (hasLand && vel.y < 0)
			{
				
			}
			else
			{
				tempVec2.y += vel.y * dt;
			}



			myTrans.position = tempVec2;
        
        }

		// Clears the one-step facing-change flag after movement has used it.
		if (turnDirection)
		{
			turnDirection = false;
		}
    }

    //毫无作用方法
    Vector2 GetInputDir()
    {
        return inputDir;
    }

	/*---------------------状态-----------------------*/
	#region stand

    private void Stand_KeyDown(KeyCode key)
    {
    }

    //毫无作用
    private void Stand_KeyUp(KeyCode key)
    {
    }

    //每当无论什么状态切换为stand状态时，就执行 stand_Enter（）
    void stand_Enter(object userData = null)
    {
        if (inputDir.x != 0)
        {
			ChangeState(ActionState.run, userData);
            return;
        }
        vel = Vector2.zero;
        accel = Vector2.zero;
        if (userData != null)
        {
            if (userData.GetType() == typeof(string))
            {
                string type = (string)userData;
                if (type == "directPlay")
                {
                    animator.Play("StandRun");
                }
                else if (type == "directPlayStandOnly")
                {
                    animator.Play("Stand");
                }
                else if (type == "standOnly")
                {
                    animator.SetTrigger("stand");
                }
            }
        }
        else
        {
            animator.SetTrigger("standRun");
        }
		//请不要问这段代码是什么
        skeletonAnimator.skeleton.SetAttachment("rightCalf1", "rightCalfSide");
        skeletonAnimator.skeleton.SetAttachment("leftCalf2", "Calf");
        skeletonAnimator.skeleton.SetAttachment("leftFoot", "FootSide");
    }

    /// <summary>
    /// Clears both triggers so a pending one cannot fire after the player has left stand.
    /// </summary>
    void stand_Exit(object userData = null)
    {
        animator.ResetTrigger("standRun");
        animator.ResetTrigger("stand");
    }

    /// <summary>
    /// Order: poll input; a held direction goes to walk in narrative mode, otherwise to run; a tip
    /// handler may take the jump press; without land the player falls; a jump starts only while the
    /// animator is in StandRun.
    /// </summary>
    void stand_Update()
    {
        float dt = PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
        //1.做输入信号判断
        CheckInput();
        //2.判断p是否应该切换状态为run
        if (inputDir.x > 0 || inputDir.x < 0)
        {
	
			if(narrativeMode)
			{
				ChangeState(ActionState.walk);
			}
			else
			{
				ChangeState(ActionState.run);
			}
            return;
        }
        AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);

        bool jump = actionButtonPressed;
		/*--tips-----*/
		if (hasTips)
		{
			ControlTips tips = ControlTipsMgr.Instance.GetCurrTips();
			if (tips != null)
			{
				// When a tip handler exists, the press is consumed even if DoTipsAction returns
				// false. The local jump stays true, though, so the normal jump check below still
				// runs that frame.
				if (jump)
				{
					if (tips.handler != null)
					{
						actionButtonPressed = false;
						if (tips.handler.DoTipsAction())
						{
							tips.handler.SetCanDoTipsAction(false);
							return;
						}
					}
				}
			}
		}
		/*-----------*/
         //没有地面，正常情况p会自由下落
        if (!narrativeMode)
        {
            if (!hasLand)
            {
                ChangeState(ActionState.passiveAir);
                return;
            }

			//当p碰撞到地面，并按下功能键“J”时，切换为跳跃状态（jump）
			if (jump && info.IsName("StandRun") && !narrativeMode)
            {
                actionButtonPressed = false;
                ChangeState(ActionState.jump, "preJump");
                return;
            }
        }
		//请不要问这段代码是什么
        skeletonAnimator.skeleton.SetAttachment("head", "headFrontSide");
        skeletonAnimator.skeleton.SetAttachment("rightCalf1", "rightCalfSide");
        skeletonAnimator.skeleton.SetAttachment("leftCalf2", "Calf");
        skeletonAnimator.skeleton.SetAttachment("leftFoot", "FootSide");
		InterpolatePos(dt);
    }
    #endregion
    #region walk
    /// <summary>
    /// Takes the walk acceleration, signed by the current facing. It also switches footsteps to the
    /// walk interval and restarts the footstep timer.
    /// </summary>
    void walk_Enter(object userData = null)
    {
        animator.SetTrigger("walk");
        if (direction > 0)
        {
            accel = stand2WalkAccel;
        }
        else
        {
			accel = stand2WalkAccel;
			accel.x *= -1;
        }
        footStepInterval = footstepAudioIntervalWalk;
        ResetFootstepSound();
    }

    //--------------
    void walk_Update()
    {
		float dt = PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
        CheckInput();
        if (Mathf.Abs(vel.x) > maxRunSpeed)
        {
            accel.x = 0;
        }
        if (inputDir.x == 0)
        {
            if (vel.x != 0)
            {
                accel = walk2StandAccel;
                ChangeState(ActionState.stand, "standOnly");
            }
            else
            {
                ChangeState(ActionState.stand, "standOnly");
            }
            return;
        }

        skeletonAnimator.skeleton.SetAttachment("head", "headSide");
		InterpolatePos(dt);

        //Play footstep sound
        PlayFootstepSound();
    }
    void walk_Exit(object userData = null)
    {
        animator.ResetTrigger("walk");
        ResetFootstepSound();
    }
    #endregion

    #region run
    #region slide
    void slide_Enter(object userData = null)
    {
        animator.SetTrigger("slide");
    }
    void slide_Exit(object userData = null)
    {
        animator.ResetTrigger("slide");
    }
    /// <summary>
    /// A jump press cancels horizontal acceleration and jumps without the preJump animation.
    /// Braking takes accel.x as Run2StandAccel.x carrying the velocity's sign. For example, vel.x
    /// -10, Run2StandAccel.x -600 and dt 0.02 give accel.x 600, and vel.x becomes 2. Since
    /// slideSign is +1, the slide then ends in run or stand.
    /// </summary>
    void slide_Update()
    {
        CheckInput();
        bool jump = actionButtonPressed;
        if (jump)
        {
			accel.x = 0;
            actionButtonPressed = false;
            ChangeState(ActionState.jump);
            return;
        }
        bool isInTransition = animator.IsInTransition(0);
        if (vel.x > 0)
        {
            accel.x = Run2StandAccel.x;
            slideSign = -1;
        }
        else
        {
            accel.x = -Run2StandAccel.x;
            slideSign = 1;
        }
        // The exact-zero test happens before this frame's integration. A velocity that only
        // crosses zero is caught after integration by the slideSign checks instead.
        if (vel.x == 0)
        {
            ChangeState(ActionState.stand);
            return;
        }
        InterpolatePos(PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime);
        // While the animator is still blending into the slide, the stop checks wait even if the
        // velocity has already crossed zero.
        if (!isInTransition)
        {

            //if is not in transition
            //check velocity
            if (slideSign > 0)
            {
                //slide for stopping
                //check velocity
                if (vel.x >= 0)
                {
                    //test if moving
                    if (inputDir.x != 0)
                    {
                        ChangeState(ActionState.run);
                        return;
                    }
                    else
                    {
                        ChangeState(ActionState.stand);
                        return;
                    }
                }
            }
            else
            {
                //check velocity
                if (vel.x <= 0)
                {
                    //test if moving

                    if (inputDir.x != 0)
                    {
                        ChangeState(ActionState.run);
                        return;
                    }
                    else
                    {
                        ChangeState(ActionState.stand);
                        return;
                    }
                }
            }
        }
        if (!hasLand)
        {
            ChangeState(ActionState.passiveAir);
        }
    }
    #endregion
    #region accRun
    /// <summary>
    /// Plays accRun directly and starts accelerating with stand2RunAccel toward the facing
    /// direction.
    /// </summary>
    void accRun_Enter(object userData = null)
    {
        animator.Play("accRun");
        if (direction > 0)
        {
            accel = stand2RunAccel;
        }
        else
        {
            accel = stand2RunAccel;
            accel.x *= -1;
        }
    }
    /// <summary>
    /// Leaves accRun for run or stand depending on whether a direction is still held.
    /// </summary>
    void AnimeEnd_accRun()
    {
        if (inputDir.x != 0)
        {
            ChangeState(ActionState.run);
        }
        else
        {
            ChangeState(ActionState.stand);
        }
    }
    /// <summary>
    /// Does not poll keys itself, so inputDir and the jump flag change here only through the
    /// key-event path. Releasing the direction turns into a slide.
    /// </summary>
    void accRun_Update()
    {
        if (!hasLand)
        {
            ChangeState(ActionState.passiveAir);
            return;
        }
        bool jump=actionButtonPressed;
        if (jump)
        {
            actionButtonPressed = false;
            ChangeState(ActionState.jump, "preJump");
            return;
        }
        if (inputDir.x == 0)
        {
            ChangeState(ActionState.slide);
            return;
        }
        InterpolatePos(PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime);
        //Play footstep sound
        PlayFootstepSound();
    }
    #endregion
    #region run
    /// <summary>
    /// Any non-null userData plays SlideTurn at once; null waits for the trigger. Either way the
    /// turn smoke plays at normal speed.
    /// </summary>
    void slideTurn_Enter(object userData = null)
    {
        if (userData != null)
        {
            animator.Play("SlideTurn");
        }
        else
        {
            animator.SetTrigger("slideTurn");
        }

        PlayTurnSmokeAnimation(1);
    }
    void slideTurn_Exit(object userData = null)
    {
        animator.ResetTrigger("slideTurn");
    }
    /// <summary>
    /// When the turn animation ends, it goes to accRun to accelerate in the new direction, or to
    /// stand if nothing is held.
    /// </summary>
    void AnimeEnd_slideTurn()
    {
        if(inputDir.x!=0)
        {
            ChangeState(ActionState.accRun);
        }
        else{
            
            ChangeState(ActionState.stand);
        }
    }
    /// <summary>
    /// Brakes the same way as slide_Update. It drops to stand only when vel.x is exactly 0;
    /// otherwise it waits for the animation to end.
    /// </summary>
    void slideTurn_Update()
    {
        if (!hasLand)
        {
            ChangeState(ActionState.passiveAir);
            return;
        }
        CheckInput();
        if (vel.x > 0)
        {
            accel.x = Run2StandAccel.x;
            slideSign = -1;
        }
        else
        {
            accel.x = -Run2StandAccel.x;
            slideSign = 1;
        }
        if (vel.x == 0)
        {
            ChangeState(ActionState.stand);
            return;
        }
        InterpolatePos(PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime);
    }
    #endregion
    /// <summary>
    /// Called before direction is updated. It mirrors the sprite and aims the horizontal
    /// acceleration at the new side, using the walk value in narrative mode and the run value
    /// otherwise. It also re-mirrors any active attack effect and marks turnDirection for one
    /// movement step.
    /// </summary>
    void OnDirectionChanged(int dir)
    {
        if (dir > 0)
        {
            myTrans.localScale = new Vector3(1, 1, 1);
            if (narrativeMode)
            {
                accel.x = stand2WalkAccel.x;
            }
            else
            {
                accel.x = stand2RunAccel.x;
            }
        }
        else
        {
            myTrans.localScale = new Vector3(-1, 1, 1);
            if (narrativeMode)
            {
                accel.x = -stand2WalkAccel.x;
            }
            else
            {
                accel.x = -stand2RunAccel.x;
            }
        }
		if(currentEffect != null)
		{
			currentEffect.transform.localScale = (currentEffect.transform.lossyScale.x > 0 ? new Vector3(1, 1, 1) : new Vector3(-1, 1, 1));
            currentEffect.SetScale(myTrans.localScale, "slash_distortion");
        }
		turnDirection = true;
    }

    void ResetFootstepSound()
    {
        audioTimer = 0;
    }

    /// <summary>
    /// Accumulates time and plays a sound once the interval is passed, then restarts from 0 and
    /// drops the overshoot. For example, with an interval of 0.27 and dt 0.1, a sound plays on
    /// every third frame. Random.Range with int bounds excludes the upper one, so every name in the
    /// array can be picked.
    /// </summary>
    void PlayFootstepSound()
    {
        audioTimer += PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
        if (audioTimer > footStepInterval)
        {
            audioTimer = 0f;
            // The grass set plays only in the section named LevelLakeHouseSection. Every other
            // section uses the wood set at a lower volume.
            if (GameLogicMgr.Instance.currGameSection.sectionName == "LevelLakeHouseSection")
            {
                int idx = Random.Range(0, stepOnGrassSoundNames.Length);
                SoundMgr.Instance.PlaySfx(stepOnGrassSoundNames[idx], 1f);
            }
            else
            {
                int idx = Random.Range(0, stepOnWoodSoundNames.Length);
                SoundMgr.Instance.PlaySfx(stepOnWoodSoundNames[idx], 0.7f);
            }
        }
    }

    /// <summary>
    /// Same acceleration setup as accRun_Enter. "directPlay" plays StandRun at once, null uses the
    /// standRun trigger, and any other value starts no animation.
    /// </summary>
    void run_Enter(object userData = null)
    {
        if (direction > 0)
        {
            accel = stand2RunAccel;
        }
        else
        {
            accel = stand2RunAccel;
            accel.x *= -1;
        }
        if (userData != null)
        {
            if (userData.GetType() == typeof(string))
            {
                string type = (string)userData;
                if (type == "directPlay")
                {
                    animator.Play("StandRun");
                }
            }
        }
        else
        {
            animator.SetTrigger("standRun");
        }

        footStepInterval = footstepAudioIntervalRun;
        ResetFootstepSound();
    }

    void run_Exit(object userData = null)
    {
        ResetFootstepSound();
		animator.ResetTrigger("standRun");
    }
    /// <summary>
    /// Order: releasing the direction slides if moving or stands if still; a jump goes through
    /// preJump; losing land falls; only then does the player move. Footsteps play only while vel.x
    /// is non-zero.
    /// </summary>
    void run_Update()
    {
        float dt = PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
        CheckInput();
        if (Mathf.Abs(vel.x) > maxRunSpeed)
        {
            accel.x = 0;
        }
        if (inputDir.x == 0)
        {
            if (vel.x != 0)
            {
                accel = Run2StandAccel;
                ChangeState(ActionState.slide);
            }
            else
            {
                ChangeState(ActionState.stand);
            }
            return;
        }

		bool jump;
		if (inputMethod == InputMethod.newMethod)
		{
			jump = actionButtonPressed;
		}
		else
		{
			// Under oldMethod the jump is polled here, so only a press in this exact frame counts.
			jump = Input.GetKeyDown(KeyCode.J);
		}

		if (jump)
		{   
			actionButtonPressed = false;
			ChangeState(ActionState.jump, "preJump");
			return;
		}

        //if p is not on a land, then he will fall down
        if (!hasLand)
        {
			ChangeState(ActionState.passiveAir);
			return;
        }

        InterpolatePos(dt);
        skeletonAnimator.skeleton.SetAttachment("head", "headSide");

        //Play footstep sound
        if (Mathf.Abs(vel.x) > 0)
        {
            PlayFootstepSound();
        }
    }
    #endregion

    /// <summary>
    /// Re-parents the smoke to the player's parent so it stays where it was spawned while the
    /// player moves on.
    /// </summary>
    void PlayLandSmokeAnimation(float speed)
    {
        smokeAnimator.transform.parent = myTrans.parent;
        smokeAnimator.transform.position = smokeTargetTrans.position;
        smokeAnimator.speed = speed;
        smokeAnimator.Play("smoke");
    }

    void PlayTurnSmokeAnimation(float speed)
    {
        smokeTurnAnimator.transform.parent = myTrans.parent;
        smokeTurnAnimator.transform.position = smokeTurnTargetTrans.position;
        // Mirrored against the facing, so the smoke trails behind the turn.
        smokeTurnAnimator.transform.localScale = new Vector2(-direction, 1);
        smokeTurnAnimator.speed = speed;
        // Alternates between two smoke states. Playing a different state restarts the effect even
        // when a turn comes while the last smoke is still running.
        if (smokeTurnAnimator.GetCurrentAnimatorStateInfo(0).IsName("smoke"))
        {
            smokeTurnAnimator.Play("smoke1");
        }
        else if (smokeTurnAnimator.GetCurrentAnimatorStateInfo(0).IsName("smoke1"))
        {
            smokeTurnAnimator.Play("smoke");
        }
        else
        {
            smokeTurnAnimator.Play("smoke");
        }
    }
    #region jump
    void preJump_Enter(object userData = null)
    {
        animator.SetTrigger("jump");
        PlayLandSmokeAnimation(2);

        actionButtonPressed = false;
        SoundMgr.Instance.PlaySfx("PawnJump", 0.5f, false, 0, 0);
    }

    /// <summary>
    /// Moves with the current velocity until the preJump animation ends and AnimeEnd_preJump starts
    /// the real jump.
    /// </summary>
    void preJump_Update()
    {

		CheckInput();
        InterpolatePos(PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime);

    }

    void AnimeEnd_preJump()
    {
        ChangeState(ActionState.jump);
    }

    /// <summary>
    /// "preJump" plays the preJump clip, null sets the jump trigger, and any other value plays
    /// nothing. The launch speed and JumpAccel apply unless the top wind is exactly a
    /// LocalWindBumper, which keeps the current velocity. Horizontal velocity is never changed
    /// here.
    /// </summary>
    void jump_Enter(object userData)
    {
        if (userData != null && userData.GetType() == typeof(string))
        {
            string type = (string)userData;
            if (type == "preJump")
            {
                animator.Play("preJump");
            }
        }
        else
        {
            animator.SetTrigger("jump");
        }
        PlayLandSmokeAnimation(2);

        actionButtonPressed = false;
        SoundMgr.Instance.PlaySfx("PawnJump", 0.5f, false, 0, 0);

		if (bloweeStack.Count > 0)
		{
			IBlowee blower = bloweeStack[bloweeStack.Count - 1];
			if (blower.GetType() != typeof(LocalWindBumper))
			{
				vel.y = initJumpSpeed.y;
				accel = JumpAccel;
			}
		}
		else
		{
			vel.y = initJumpSpeed.y;
			accel = JumpAccel;
		}
        jumpAccelTimer = 0f;
		isFall = false;
    }

    void jump_Exit(object userData = null)
    {
        animator.ResetTrigger("jump");
    }

	/// <summary>
	/// Returns a DOTween sequence that waits _t seconds, then sets vel.y from _vel.y (its x is
	/// ignored) and replaces accel. Inside any wind, the acceleration becomes a tiny (0.001, 0.001)
	/// instead. The GUID captured at scheduling makes the callback do nothing if a reset has
	/// happened in between. "AfterHit" swaps the attack trigger for afterHit; any other name is
	/// played directly.
	/// </summary>
	Tween Impulse(Vector2 _accel, Vector2 _vel, float _t, string animationName = null)
	{
		string oldGUID = guid;

		Sequence s = DOTween.Sequence();
		s.AppendInterval(_t);

		s.OnComplete(delegate()
		{
			if (guid == oldGUID)
			{
				vel.y = _vel.y;
				accel = _accel;
				if (bloweeStack.Count > 0)
				{
					accel = Vector2.one * 0.001f;
				}
				controlPointTrans2.position = myTrans.position;
				tempT1 = Time.time;
                if (animationName != null)
                {
                    if (animationName == "AfterHit")
					{
						animator.ResetTrigger("attack");
						animator.SetTrigger("afterHit");
					}
					else
					{
                    	animator.Play(animationName);
					}
				}
			}
		});
		return s;
	}

    /// <summary>
    /// Distance covered from speed v0 under constant acceleration a after t seconds. For example,
    /// v0 100, a -2000 and t 0.1 give 10 - 10 = 0.
    /// </summary>
    float _length(float v0, float a, float t)
    {
        return v0 * t + 0.5f * a * Mathf.Pow(t, 2);
    }

    /// <summary>
    /// For each target returned by Next, this predicts where the player will be when the hit lands,
    /// works out a vertical launch speed that reaches the target, and schedules that speed with
    /// Impulse. It returns true if at least one target was scheduled. It returns false at once if
    /// the source is unavailable or any Action call refuses, even after earlier targets were
    /// scheduled.
    /// </summary>
    bool CalculateAttackLantern(Attackable currAttackable)
    {	
		//得到判定范围内的所有attackable元素
        Attackable[] attackables = currAttackable.Next();

		//当前attackable不可用时，直接跳出
        if (!currAttackable.Available())
        {
            return false;
        }
        
        bool clickSucc = false; //点击成功为false
        int idx = 0;

		//循环attackable列表中的所有attackable元素
        foreach (var attackable in attackables)
        {
			//如果判定范围内为空，跳过
            if (attackable == null)
            {
                idx++;
                continue;
            }

			//获取判定范围内的attackable的transform的2维位置
            Vector2 endPos = attackable.transform.position;

			//获取主角的transform的2维位置
            Vector2 startPos = myTrans.position;

            Vector2 middlePos = Vector2.zero;

			//attackable的attackable初始化执行jump的时候返回其对象的执行jump动画的时间
            float futureTime = currAttackable.GetFutureTime(attackable);

			//重力向量运算
            float Gravity = gravity.y * currAttackable.gravityFactor;

			float horizonTime = 0;

            float timeAccelerated;
            float timeEndAccelerating = 0;
            float timeLinear = 0;
            float distanceX = 0;

			// Time until the current speed reaches maxRunSpeed with stand2RunAccel, capped at
			// futureTime. For example, vel.x 100, max 400 and accel 1000 give 0.3 s. With
			// futureTime 0.5, timeLinear is 0.2, and distanceX covers the 0.3 s phase using the
			// current accel.x.
			if (Mathf.Abs(vel.x) < Mathf.Abs(maxRunSpeed))
			{
				timeAccelerated = (Mathf.Abs(maxRunSpeed) - Mathf.Abs(vel.x)) / stand2RunAccel.x;
				if (timeAccelerated > futureTime)
				{
					timeAccelerated = futureTime;
				}
			}
			else
			{
				timeAccelerated = futureTime;
			}
			if (timeAccelerated < futureTime)
			{
				distanceX = _length(vel.x, accel.x, timeAccelerated);
				timeLinear = futureTime - timeAccelerated;
			}
			else
			{
				distanceX = _length(vel.x, accel.x, futureTime);
			}
			// In every branch above, timeAccelerated + timeLinear equals futureTime, so horizonTime
			// holds the prediction horizon in seconds.
			horizonTime = timeAccelerated + timeLinear;
			
			middlePos.x = startPos.x + distanceX + timeEndAccelerating;
			
			// When rising, the time to the apex is -vel.y / Gravity, with Gravity negative. For
			// example, vel.y 300, Gravity -1500 and a horizon of 0.5 give 0.2 s. Then h1 = 60 - 30
			// = 30 and h2 = -67.5 over the remaining 0.3 s, so the predicted y is the start minus
			// 37.5.
			if (vel.y > 0)
			{
				float timeToApex = (-vel.y) / Gravity;
				if (timeToApex > horizonTime)
				{
					timeToApex = horizonTime;
					float h1 = _length(vel.y, Gravity, timeToApex);
					middlePos.y = startPos.y + h1;
				}
				else
				{
					float h1 = _length(vel.y, Gravity, timeToApex);
					float h2 = _length(0, Gravity, horizonTime - timeToApex);
					middlePos.y = startPos.y + h1 + h2;
				}
			}
			else
			{
				middlePos.y = startPos.y + _length(vel.y, Gravity, horizonTime);
			}
			
			controlPointTrans.position = middlePos;
			Vector2 relDistance = endPos - middlePos;

			//前方の距離
			if (direction * relDistance.x < 0)
			{
				Vector2 currAttackablePos = currAttackable.transform.position;
				Vector2 delta = endPos - currAttackablePos;
				endPos.x = currAttackablePos.x - delta.x;
				
				relDistance = endPos - middlePos;
			}
			
			//加速時間
			float timeAccel = (maxRunSpeed - Mathf.Abs(vel.x)) / stand2RunAccel.x;
			if (timeAccel < 0)
			{
				timeAccel = 0f;
			}
			//加速距離
			float lengthOfAccel = _length(vel.x, stand2RunAccel.x, timeAccel);
			//水平距離
			float lengthHorizontal = Mathf.Abs(relDistance.x) - lengthOfAccel;
			float timeOfHorizontal = lengthHorizontal / maxRunSpeed;
			if (timeOfHorizontal < 0)
			{
				timeOfHorizontal = 0;
			}
			

			//水平時間
			float timeOfHorizontalHighest = timeAccel + timeOfHorizontal;
			float deltaH = Mathf.Abs(relDistance.y);
			// Time to cover the height difference under gravity scaled by the fixed factor (4.5 -
			// 1.5) = 3. For example, deltaH 150 with Gravity -1000 gives sqrt(300 / 3000), about
			// 0.32 s.
			float timeOfHorizontalBasedOnHeigt = Mathf.Abs(Mathf.Sqrt(deltaH * 2 / ((4.5f - 1.5f) * -Gravity)));
			//時間水平和高度較大で選択。
			float flightTime = Mathf.Max(timeOfHorizontalHighest, timeOfHorizontalBasedOnHeigt);
			float v1y;
			// When height decides the time, or the source is a LanternKey, v1y is the speed that
			// rises exactly |Δy| under Gravity. Otherwise v1y reaches Δy after flightTime. For
			// example, Δy 100, T 0.5 and Gravity -1000 give 200 + 250 = 450, and 450·0.5 - 125 =
			// 100.
			if (timeOfHorizontalBasedOnHeigt > timeOfHorizontalHighest || currAttackable.GetType() == typeof(LanternKey))
			{
				v1y = Mathf.Sqrt(Mathf.Abs(2 * Gravity * relDistance.y));
			}
			else
			{
				v1y = Mathf.Abs(relDistance.y) / flightTime - Gravity * flightTime * 0.5f;
			}
			float h2y = _length(v1y, Gravity, flightTime);
			controlPointTrans3.position = new Vector2(middlePos.x + lengthOfAccel + lengthHorizontal, middlePos.y + h2y);

			Vector2 attackAccel = stand2RunAccel;
			if (relDistance.x < 0)
			{
				attackAccel.x *= -1;
			}
			// The impulse therefore always applies zero acceleration, so horizontal acceleration
			// stays at zero until a state update sets it again.
			attackAccel = Vector2.zero;

			if (!currAttackable.Action(attackable))
			{
				return false;
			}

			currAttackable.PlayAnimationAfterTime("lanternHit", futureTime);
			currAttackable.React(vel, futureTime);
			// Only the first processed target plays a fire sound, and it is delayed by futureTime
			// so it lines up with the impulse.
			if (idx == 0)
			{
				int soundIdx = Random.Range(0, fireSoundNames.Length);
				SoundMgr.Instance.PlaySfx(fireSoundNames[soundIdx], 0.45f, false, futureTime, 0);
			}
			// Targets with a fixed Y speed launch with the source's overrideVelY and no animation
			// change. All others use the computed v1y and switch to the after-hit animation.
			if (currAttackable.IsFixYSpeed(attackable))
			{
				
				Tween t = Impulse(attackAccel, new Vector2(0, currAttackable.overrideVelY), futureTime);
				currAttackable.SetJumpTween(t);
			}
			else
			{
				Tween t = Impulse(attackAccel, new Vector2(0, v1y), futureTime, "AfterHit");
				currAttackable.SetJumpTween(t);
			}
			
			clickSucc = true;
			idx++;
		}
		return clickSucc;
    }

    /// <summary>
    /// Linear scan by distance to the player. On a tie the earlier entry is kept, and an empty list
    /// gives null.
    /// </summary>
    Attackable GetNearestAttackable()
    {
        if (currAttackableList.Count == 0)
        {
            return null;
        }
        float mindist = float.MaxValue;
        int index = 0;
        for (int i = 0; i < currAttackableList.Count; ++i)
        {
            float d = Vector2.Distance(currAttackableList[i].transform.position, myTrans.position);
            if (d < mindist)
            {
                mindist = d;
                index = i;
            }
        }

        return currAttackableList[index];
    }

    /// <summary>
    /// Attacks can connect only while airborne and inside at least one attackable's trigger.
    /// </summary>
    bool checkAttackLantern()
    {
        if (isInLantern && !hasLand)
        {
            Attackable currAttackable = GetNearestAttackable();
            return CalculateAttackLantern(currAttackable);
        }
        return false;
    }

    void PlayAttackAnime()
    {
    }

    /// <summary>
    /// Allowed only from fall, fly, in-wind or after-hit animator states, and only once the short
    /// post-press cooldown has ended.
    /// </summary>
    bool CanPlayAttackAnime(AnimatorStateInfo currState, Attackable currAttackable)
    {
        return (currState.IsName("Fly2fall") || currState.IsName("Fall") || currState.IsTag("Fly") || currState.IsTag("InWind") || currState.IsTag("afterHit")) && afterHitCooldown;
    }

    /// <summary>
    /// A press starts an attack animation and opens a window of half the atk1 length. While the
    /// window is open, each frame tries to hit a target; the first success plays the effect, closes
    /// the window, and enters attack unless the player is in passiveAir. If the window expires
    /// without a hit, the fire particles stop and the trail shrinks to zero length over 0.2 s
    /// before it is cleared and hidden.
    /// </summary>
    void CheckAttack()
    {
        if (hasLand)
        {
            return;
        }

        bool attack;
        if (inputMethod == InputMethod.newMethod)
        {
            attack = actionButtonPressed;
        }
        else
        {
            attack = Input.GetKeyDown(KeyCode.J);
        }

		AnimatorStateInfo currState = animator.GetCurrentAnimatorStateInfo(0);
        Attackable currAttackable = GetNearestAttackable();

		if (attack && CanPlayAttackAnime(currState, currAttackable))
		{
			// Random.Range(1, 4) yields 1, 2 or 3, so the reroll loop below always has another
			// value to land on.
			int idx = Random.Range(1, 4);

			afterHitCooldown = false;
			Sequence s = DOTween.Sequence();
			s.AppendInterval(0.066666f).OnComplete(delegate()
			{
				afterHitCooldown = true;
			});

			while (currAtkIdx == idx)
			{
				idx = Random.Range(1, 4);
			}
			currAtkIdx = idx;
			animator.SetTrigger("attack");
			animator.SetInteger("atkIdx", idx);
			animator.SetInteger("noHitIdx", idx);
			animator.SetInteger("afterHitIdx", idx);
            
			Invoke("PlayAttackAnime", attackFireDelay);

			attackWindowTime = atkAnimationLength / 2;
			attackWindowTimer = 0;
			isAttack = true;
			isFall = false;

			realAttack = false;
			
			actionButtonPressed = false;
		}
		if (isAttack)
		{
			attackWindowTimer += PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
			if (attackWindowTimer < attackWindowTime)
			{
				if (checkAttackLantern())
				{
					isAttack = false;
					attackWindowTimer = 0;
					
					realAttack = true;
					PlayAttackEffect();
					// Reads the raw state from the state machine rather than through currState.
					if ((ActionState)GetState() != ActionState.passiveAir)
					{
						ChangeState(ActionState.attack);
					}
				}
			}
			else
			{
				isAttack = false;
				attackWindowTimer = 0;
			
				if (atkFirePs != null)
				{
					atkFirePs.Stop();
				}

				if (atkTrailObj != null)
				{
					Sequence s = DOTween.Sequence();
					SplineTrailRenderer atkTrail = atkTrailObj.GetComponent<SplineTrailRenderer>();
					if (atkTrail != null)
					{
                        s.Append(DOTween.To(delegate(){
                        
                        	return atkTrail.maxLength;
                        
                        }, delegate(float x){
                        
                        	atkTrail.maxLength = x;
                        
                        }, 0f, 0.2f));
                        s.AppendCallback(delegate()
						{
							atkTrail.Clear();
							Debug.Log("clear fire trail");
							atkTrailObj.SetActive(false);
						});
                    }
					else
					{
						s.AppendCallback(delegate ()
						{
							Debug.Log("clear fire trail");
							atkTrailObj.SetActive(false);
						});
					}
				}
			}
		}
    }

	/// <summary>
	/// Closes the attack window, restores normal animator speed, and runs the same particle and
	/// trail teardown as an expired window.
	/// </summary>
	public void EndCheckAttack()
	{
		isAttack = false;
        attackWindowTimer = 0;
		animator.speed = 1f;

		if (atkFirePs != null)
		{
			atkFirePs.Stop();
		}

		if (atkTrailObj != null)
		{
			Sequence s = DOTween.Sequence();
			SplineTrailRenderer atkTrail = atkTrailObj.GetComponent<SplineTrailRenderer>();
			if (atkTrail != null)
			{
                s.Append(DOTween.To(delegate(){
                
                	return atkTrail.maxLength;
                
                }, delegate(float x){
                
                	atkTrail.maxLength = x;
                
                }, 0f, 0.2f));
                s.AppendCallback(delegate()
				{
					atkTrail.Clear();
					Debug.Log("clear fire trail");
					atkTrailObj.SetActive(false);
				});
            }
			else
			{
				s.AppendCallback(delegate ()
				{
					Debug.Log("clear fire trail");
					atkTrailObj.SetActive(false);
				});
			}
		}
	}

    /// <summary>
    /// Order: input, attack check, horizontal damping, gravity, movement. After that, falling
    /// faster than rollYAxisLimit during a Fly-tagged animation hands over to passiveAir with the
    /// "roll" trigger.
    /// </summary>
    void jump_Update()
    {
        float dt = PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;

        CheckInput();
        CheckAttack();
        DampingVel(dt);

        ApplayGravity(dt);
        InterpolatePos(dt);
        if (vel.y < rollYAxisLimit)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Fly"))
            {
                isFall = true;
                ChangeState(ActionState.passiveAir, "roll");
            }
        }

    }

	/// <summary>
	/// Switches straight to passiveAir with "keepAnime", so the attack animation keeps playing
	/// without a fall or jump trigger.
	/// </summary>
	void attack_Enter(object userData = null)
	{
		ChangeState(ActionState.passiveAir, "keepAnime");
	}

	void attack_Update()
	{
		CheckInput();

		// Horizontal acceleration follows the held direction directly, with no damping when
		// nothing is held.
		accel.x = inputDir.x * stand2RunAccel.x;
		float dt = PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
		ApplayGravity(dt);
		InterpolatePos(dt);
	}

	void attack_Exit(object userData = null)
	{

	}

	void roll_Enter(object userData = null)
	{
		animator.SetTrigger("roll");
	}

	void roll_Update()
	{
		CheckInput();
		CheckAttack();

		accel.x = inputDir.x * stand2RunAccel.x;
		float dt = PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
		ApplayGravity(dt);
		InterpolatePos(dt);
	}

	void roll_Exit(object userData = null)
	{
		animator.ResetTrigger("roll");
	}

    #endregion

	/// <summary>
	/// A string other than "keepAnime" is used as the trigger name, for example "roll" from
	/// jump_Update. Without userData, it triggers fall when not rising and jump otherwise.
	/// </summary>
	void passiveAir_Enter(object userData = null)
	{
		isFall = false;
		if (userData != null && userData.GetType() == typeof(string))
		{
			string type = (string)userData;
			
			if (type != "keepAnime")
			{
				animator.SetTrigger(type);
			}
		}
		else
		{
			if (vel.y <= 0)
			{
				animator.SetTrigger("fall");
			}
			else
			{
				animator.SetTrigger("jump");
			}
		}
	}

    void passiveAir_Exit(object userData = null)
    {
        animator.ResetTrigger("fall");
    }

	/// <summary>
	/// Acts only while airborne and falling. It casts down from tempVec2 and uses the first
	/// Land-tagged hit in the returned array. If the step would end below that collider's top,
	/// vel.y is set to end one unit below the top. For example, top 100, oldPos.y 110 and dt 0.02
	/// give -501, so the step ends at 99.98.
	/// </summary>
	bool TestCollideWithLand(Vector2 oldPos, Vector2 newPos)
	{
		if (!hasLand && vel.y < 0)
		{

			RaycastHit2D[] hits = Physics2D.RaycastAll(tempVec2, -Vector2.up);
			Bounds bounds = new Bounds();
			bool hasHit = false;
			for (int i = 0; i < hits.Length; ++i)
			{
				if (hits[i].collider.CompareTag("Land"))
				{
					hasHit = true;
					bounds = hits[i].collider.bounds;
					break;
				}
			}

			if (hasHit)
			{
				if (newPos.y < bounds.center.y + bounds.extents.y)
				{
					vel.y = (bounds.center.y + bounds.extents.y - oldPos.y) / PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime - 1;
					accel.y = 0;
					return true;
				}
			}
		}
		return false;
	}

    //---------
    void DampingVel(float dt)
    {
        if (inputDir.x != 0)
        {
            accel.x = inputDir.x * stand2RunAccel.x;
        }
        else
        {
            if (vel.x * (vel.x + accel.x * dt) <= 0)
            {
                accel.x = 0;
                vel.x = 0;
            }
            else
            {
                accel.x = (vel.x > 0 ? 1 : -1) * Run2StandAccel.x * jumpDampingFactor;
            }
        }
    }

    void passiveAir_Update()
    {
        float dt = PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;

        CheckInput();
        CheckAttack();
        DampingVel(dt);

        ApplayGravity(dt);
        // Inside an attackable's range, the air acceleration keeps its sign but its size becomes
        // stand2RunAccel.x × horizenalAccelFactor. For example, accel.x -300, 1000 and 0.5 give
        // -500.
        if (accel.x != 0)
        {
            Attackable nearestAttackable = GetNearestAttackable();
            if (nearestAttackable != null)
            {
				accel.x = accel.x / Mathf.Abs(accel.x) * stand2RunAccel.x * nearestAttackable.horizenalAccelFactor;
			}
        }
        InterpolatePos(dt);

        if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Fly"))
        {
            if (vel.y < rollYAxisLimit)
            {
                animator.SetTrigger("roll");
            }
        }

        // The land check comes after movement, so the landing frame still moves the player.
        if (hasLand)
        {
            ChangeState(ActionState.land);
        }
    }

	#region wind

	/// <summary>
	/// windTimer is the player's progress along a LocalWindBumper path and grows by _speedInWind
	/// per second. Past 0.9 the player is pushed freely along the wind direction instead of being
	/// placed on the path.
	/// </summary>
	float windTimer;
	bool accelWind;
	/// <summary>
	/// closingToWind is true while the player is still being steered onto the bumper path with
	/// closingWindVel and closingWindAccel, until intoWindTimer passes intoWindTime.
	/// </summary>
	bool closingToWind;
	Vector2 closingWindVel;
	Vector2 closingWindAccel;
	float intoWindTimer;
    public float intoWindAccelFactor = 1;
    public float closingToWindDumpTime = 1;
    float intoWindTime;
	Vector2 initWindAccel;

	/// <summary>
	/// Offset from the path point that is kept while the player rides the bumper, so a player
	/// entering off-center stays off-center.
	/// </summary>
	Vector2 windOffset;
	Vector2 initWindOffset;
	float windWidth;
    public float speedInWind;
	float _speedInWind;
    Quaternion perpQuat = Quaternion.Euler(0, 0, 90);
    #endregion

    

	/// <summary>
	/// Clears hasLand so the wind owns the motion. Bumper winds either attach the player to the
	/// path at once (progress 0.9 or more) or plan an approach. Directional and radial winds only
	/// record gravity as the base acceleration.
	/// </summary>
	void passiveAirWithWind_Enter(object userData = null)
	{
        isFall = false;
		animator.SetTrigger("inWind");
		hasLand = false;
		if (bloweeStack.Count > 0)
		{
			IBlowee blower = bloweeStack[bloweeStack.Count - 1];
            System.Type blowerType = blower.GetType();
            if (blowerType == typeof(LocalWindBumper))
            {
			LocalWindBumper localWind = (LocalWindBumper)blower;
			windTimer = localWind.GetOffsetFactor(this, myTrans.position);

			windWidth = localWind.GetWidth();
			if (windTimer >= 0.9f)
			{
				closingToWind = false;
				Vector2 newPos = localWind.GetNewPos(windTimer, Vector2.zero);
				windOffset = myTrans.position - new Vector3(newPos.x, newPos.y, 0);
				initWindOffset = windOffset;

				accel = blower.GetDir(this, myTrans.position) * speedInWind * 2f;
				accelWind = true;

            }
            else
            {
				initWindOffset = windOffset;

				windOffset = Vector2.zero;
                Vector2 windPos = localWind.GetNewPos(windTimer, Vector2.zero);
                closingToWind = true;
                Vector2 downWindDir = blower.GetDir(this, myTrans.position);
                Vector2 downWindPos = myTrans.position;

                // normal2 is rotated until it is perpendicular to the wind direction. The player's
                // velocity is then projected onto it, giving the speed toward or away from the
                // path.
                Vector2 normal1 = downWindDir;
                Vector2 normal2 = (windPos - downWindPos).normalized;
                float angle = Vector2.Angle(normal1, normal2);
                float rotateAngle;
                Vector3 cross = Vector3.Cross(normal1, normal2);
                if (cross.z < 0)
                {
                    rotateAngle = angle - 90;
                }
                else
                {
                    rotateAngle = 90 - angle;
                }
                normal2 = Quaternion.Euler(0, 0, rotateAngle) * normal2;
                Vector2 downWindParallelVel = Vector3.Project(vel, normal2);
                //calc max distance
                float distance = Vector2.Distance(downWindPos, windPos);
                float initSpeed = downWindParallelVel.magnitude;
                float dumpTime = closingToWindDumpTime;
                // If the projected speed is zero, timeAtAcc becomes infinite and the first branch
                // gives zero closing acceleration.
                float timeAtAcc = distance / initSpeed;
                if (timeAtAcc > dumpTime)
                {
                    float a = (initSpeed * initSpeed / (2 * distance));
                    closingWindAccel = normal2 * a;
                    intoWindTime = dumpTime;
                }
                else
                {
                    // Example: distance 100, speed 200 and closingToWindDumpTime 1 give timeAtAcc
                    // 0.5, so this branch runs. With width 300 the braking distance is 200, a =
                    // 40000 / 400 = 100, and intoWindTime = 2 + sqrt(1.5), about 3.22 s.
                    float a = (initSpeed * initSpeed / (2 * (distance + windWidth / 3f)));
                    closingWindAccel = -normal2* a;
                    intoWindTime = Mathf.Sqrt(2 * (distance + windWidth / 3f) / a) + Mathf.Sqrt(2 * (windWidth / 4f) / a);
                }
                intoWindTimer = 0;
                // The wind's own push is added on top of the approach acceleration, scaled by
                // intoWindAccelFactor.
                closingWindAccel += normal1 * intoWindAccelFactor;
                closingWindVel = vel;
                accelWind = false;
            }
			// Progress per second along the path. For example, length 600 and speedInWind 300 give
			// 0.5 per second.
			_speedInWind = 1f / (localWind.GetLength() / speedInWind);
			}
			else if (blowerType == typeof(LocalDirectionalWind) || blowerType == typeof(LocalRadialDirectionalWind))
			{
				initWindAccel = gravity;
			}
		}
	}

    /// <summary>
    /// An empty stack falls back to passiveAir. A bumper either carries the player along its path
    /// or steers them onto it. Directional winds mix gravity, held-direction run acceleration and
    /// the wind's push, then use the normal movement. Reaching land ends in land.
    /// </summary>
    void passiveAirWithWind_Update()
    {
        if (bloweeStack.Count == 0)
        {
            accel = Vector2.zero;
            windTimer = 0;
            ChangeState(ActionState.passiveAir);
            return;
        }

        CheckInput();
        CheckAttack();

		animator.SetFloat("speedY", vel.y);

		float dt = PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;

        if (bloweeStack.Count > 0)
        {
            IBlowee blower = bloweeStack[bloweeStack.Count - 1];
            System.Type blowerType = blower.GetType();
			if (blowerType == typeof(LocalWindBumper))
			{
				if (!closingToWind)
				{
					windTimer += dt * _speedInWind;
				
					if (accelWind)
					{
						InterpolatePos(dt);
					}
					else
					{
						// Before 0.9 the position is set directly on the path plus offset; vel is
						// updated only so other code sees the movement. After that, the player
						// accelerates along the wind and moves without InterpolatePos clamps or
						// wall handling.
						LocalWindBumper localWind = (LocalWindBumper)blower;
						Vector2 dir = blower.GetDir(this, myTrans.position);
						if (windTimer < 0.9f)
						{
							vel = dir * speedInWind;
							accel = Vector2.zero;
							myTrans.position = localWind.GetNewPos(windTimer, windOffset);
						}
						else
						{
							accel = dir * speedInWind * 2f;
							vel += accel * dt;
							Vector3 delta = vel * dt; 
							myTrans.position += delta;
						}
					}
				}
				else
				{
					// The approach moves the transform directly, skipping InterpolatePos and its
					// collisions.
					Vector2 curPos = myTrans.position;
					closingWindVel += closingWindAccel * dt;
					//overestimate
					myTrans.position = curPos + closingWindVel * dt;
					intoWindTimer += dt;
					
					// Once the approach time is over, the path progress and offset are re-derived
					// from where the player actually ended up, and the approach ends.
					if (intoWindTimer > intoWindTime)
					{
                        LocalWindBumper localWind = (LocalWindBumper)blower;
                        windTimer = localWind.GetOffsetFactor(this, myTrans.position);
                        Vector2 newWindPos = localWind.GetNewPos(windTimer, Vector2.zero);

						closingToWind = false;
						intoWindTimer = 0;
						Vector2 currPos = myTrans.position;
						windOffset = currPos - newWindPos;
						initWindOffset = windOffset;

                        windTimer = localWind.GetOffsetFactor(this, currPos);
                    }

				}
			}
			else if (blowerType == typeof(LocalDirectionalWind) || blowerType == typeof(LocalRadialDirectionalWind))
			{
				Vector2 pos = myTrans.position;
				if (inputDir.x < 0)//hold left
				{
					initWindAccel = gravity + -stand2RunAccel;
				}
				else if (inputDir.x > 0)//hold right
				{
					initWindAccel = gravity + stand2RunAccel;
				}
				else
				{
					initWindAccel = gravity;
				}
				accel = initWindAccel + blower.GetDir(this, pos) * blower.GetPower(this, pos);
				InterpolatePos(dt);
			}
        }

        if (hasLand)
        {
            ChangeState(ActionState.land);
        }
    }

    void passiveAirWithWind_Exit(object userData = null)
    {
		animator.ResetTrigger("inWind");
    }

	#region attack

    /// <summary>
    /// Takes an AtkTrail effect from the pool and does nothing if none comes back. A still-running
    /// previous lifecycle is completed and its effect returned to the pool first. The new effect is
    /// parented to rotateRootTrans and mirrored to match it. After 0.41 s the spin stops and the
    /// effect fades out over 0.4 s; 0.4 s after that, it is re-parented to the pool.
    /// </summary>
    void PlayAttackEffect()
	{ 
		Xft.XffectComponent eft = effectPool.GetEffect("AtkTrail"); 
		if (eft != null) 
		{ 
			if (effectLifeCycle != null) 
			{ 
				if (effectLifeCycle.IsActive()) 
				{ 
					effectLifeCycle.Complete(); 
				} 
                if (currentEffect != null)
                { 
                    currentEffect.DeActive(); 
					currentEffect.transform.parent = effectPool.transform; 
					currentEffect = null; 
				} 
				effectLifeCycle = null; 
			} 
		//ACTIVE
			eft.gameObject.SetActive(true); 
			currentEffect = eft; 
			eft.GetComponent<XffectHelper>().SetVortexSpeed(3000f); 
			
			eft.transform.position = rotateRootTrans.position; 
			eft.transform.parent = rotateRootTrans; 
			
			if (rotateRootTrans.lossyScale.x < 0) 
			{ 
				eft.transform.localScale = new Vector3(-1, 1, 1); 
			} 
			else 
			{ 
				eft.transform.localScale = new Vector3(1, 1, 1); 
			}
            eft.GetComponent<XffectHelper>().SetDir(direction);
            eft.Active();

			Sequence s = DOTween.Sequence(); 
			s.AppendInterval(0.41f); 
			
			
			
			s.AppendCallback(delegate () 
			{ 
				eft.GetComponent<XffectHelper>().SetVortexSpeed(0); 
				eft.StopSmoothly(0.4f); 
			}); 
			s.AppendInterval(0.4f); 
			s.AppendCallback(delegate ()
			{ 
				if (currentEffect != null) 
				{ 
					currentEffect.transform.parent = effectPool.transform; 
					currentEffect = null; 
				} 
			}); 
			
			effectLifeCycle = s; 
		} 
	}
	#endregion

	/// <summary>
	/// Dispatches on the other collider's tag: Land grounds the player, Lantern or Attackable joins
	/// the target list and can complete an open attack at once, Gear and launcherFire kill unless
	/// invincible, and NPC or ControlTips sets up the current tip.
	/// </summary>
	public void _OnTriggerEnter(Collider2D other)
    {
        //重置中，无法输入， 直接返回
        if (restting)
        {
            return;
        }

        //如果主角碰触到碰撞器
        if (other.CompareTag("Land"))
        {
            //是否有陆地标志置真
            hasLand = true;

            //如果主角当前状态为跳或者自由落体状态
            if (currState == ActionState.jump || currState == ActionState.passiveAir)
            {
                //转为落地状态
                ChangeState(ActionState.land);
            }
        }

        //如果主角碰触到灯笼
        else if (other.CompareTag("Lantern")||other.CompareTag("Attackable"))
        {
            //在灯笼附近标志置真
            isInLantern = true;

            //将Attackable加入队列
            currAttackableList.Add(other.gameObject.GetComponent<Attackable>());

            //如果当前状态为攻击状态，并且检测攻击灯笼成功
            if (isAttack && checkAttackLantern())
            {
                isAttack = false;
                attackWindowTimer = 0;

                realAttack = true;

                PlayAttackEffect();
                if (currState != ActionState.passiveAir)
                {
                    ChangeState(ActionState.attack);
                }
                
            }
        }

        //如果主角碰触到机关
        else if (other.CompareTag("Gear") && !invisible)
        {
            // A death sends the position to analytics, resets the level and saves the section
            // data. If the Gear provides hurt dots, they are pulled toward the player.
            TestAnalyticsMgr.Instance.Death(myTrans.position);
            GameLogicMgr.Instance.Reset();
            PlayerDataMgr.Instance.PersistSectionData();
			HurtableDotsGetter getter = other.GetComponent<HurtableDotsGetter>();
			if (getter != null)
			{
				ParticleSystemAttractor at = GetComponent<ParticleSystemAttractor>();
				if (at != null)
				{
					at.Attract(getter.dotsParticleSystem, myTrans, new Vector3(0, 100, 0), 2.2f);
				}
			}
        }
        else if (other.CompareTag("launcherFire") && !invisible)
        {
            var fireScript = other.gameObject.GetComponent<FireLuancherFire>();
            // Fire kills only while its Hurtable returns true.
            if (fireScript.Hurtable())
            {
                TestAnalyticsMgr.Instance.Death(myTrans.position);
                GameLogicMgr.Instance.Reset();
                PlayerDataMgr.Instance.PersistSectionData();
            }
        }

		else if (other.CompareTag("NPC") || other.CompareTag("ControlTips"))
		{
			ControlTips tips = other.GetComponent<ControlTips>();
			if (tips != null)
			{
				hasTips = true;

				// Self-triggered tips manage themselves. Other tips become current and are shown
				// once their handler allows the action.
				if (!tips.selfTirgger)
				{
					ControlTipsMgr.Instance.SetCurrTips(tips);
				}
				if (!tips.selfTirgger && tips.handler.CanDoTipsAction())
				{
					ControlTipsMgr.Instance.ShowTips(tips, 0.2f);
				}
			}
		}
	}

    /// <summary>
    /// Only the first list entry for that attackable is removed, and isInLantern clears only when
    /// the list is empty. Leaving Land during jump or passiveAir goes to stand, and stand_Update
    /// then falls again if there is still no ground.
    /// </summary>
    public void _OnTriggerExit(Collider2D other)
    {
        //重置中，无法输入， 直接返回
        if (restting)
        {
            return;
        }
        //如果离开灯笼
        if (other.CompareTag("Lantern") || other.CompareTag("Attackable"))
        {
            Attackable attackable = other.gameObject.GetComponent<Attackable>();
            //删除所有与该attackable相关的Attackable
            for (int i = 0; i < currAttackableList.Count; ++i)
            {
                if (attackable == currAttackableList[i])
                {
                    currAttackableList.RemoveAt(i);
                    break;
                }
            }

            //更改灯笼范围布尔值
            if (currAttackableList.Count == 0)
            {
                isInLantern = false;
            }
            if (attackable.GetType() == typeof(LanternKey))
            {
                LanternKey lanternKey = (LanternKey)attackable;
                lanternKey.SupressTween();
            }
        }
        else if (other.CompareTag("Land"))
        {
            hasLand = false;
            if (currState == ActionState.jump || currState == ActionState.passiveAir)
            {
                ChangeState(ActionState.stand);
            }
        }
		else if (other.CompareTag("NPC") || other.CompareTag("ControlTips"))
		{
			hasTips = false;
			ControlTips tips = other.GetComponent<ControlTips>();
			if (tips != null && !tips.selfTirgger)
			{
				ControlTipsMgr.Instance.HideTips(tips, 0.2f);
			}
		}
	}

	public void _OnTriggerStay(Collider2D collider)
	{
		// Shows a pending tip later, once its handler allows the action and this object's input
		// channel is open, if the tip was not shown on entry.
		if (hasTips && InputMgr.Instance.IsChannelOpen(this))
		{
			ControlTips tips = ControlTipsMgr.Instance.GetCurrTips();
			if (tips != null && !tips.IsShowed && tips.handler.CanDoTipsAction())
			{
				ControlTipsMgr.Instance.ShowTips(tips, 0.2f);
			}
		}
	}

	/// <summary>
	/// Restores hasLand while staying in contact with Land during passiveAir, unless that contact
	/// was classified as a wall.
	/// </summary>
	public void _OnCollisionStay(Collider2D collider)
	{
		if (collider.CompareTag("Land"))
		{
			if (currState == ActionState.passiveAir && !landBeWall)
			{
				hasLand = true;
			}
		}
	}

	/// <summary>
	/// For Land, any normal with a horizontal part counts as a wall contact and returns before
	/// landing logic. A normal that does not point up, with the land checker below the collider's
	/// transform, means a head bump and only stops vertical motion. Every other Land contact lands.
	/// For Wall, the player is pushed out along each axis of the normal. The result is false only
	/// for a reset, a head bump or a Wall during landBeWall.
	/// </summary>
	public bool _OnCollisionEnter(Collider2D coll, Vector2 normal)
	{
		//重置中，无法输入， 直接返回
		if (restting)
		{
			return false;
		}

		if (coll.CompareTag("Land"))
		{
			if (!blockPawnDownSfx)
			{
				if (normal.y > 0)
				{
					SoundMgr.Instance.PlaySfx("PawnDown", 0.5f);
				}
			}
			else
			{
				blockPawnDownSfx = false;
			}

			if (normal.x > 0)
			{
				isCollideWithWall = true;
				landBeWall = true;
				currContactNormal = normal;
				return true;
			}
			else if (normal.x < 0)
			{
				isCollideWithWall = true;
				landBeWall = true;
				currContactNormal = normal;
				Debug.Log("be the wall! normal: " + normal);
				return true;
			}
			PlayerCollisionChecker land = checkerForLand;
			if (normal.y <= 0)
			{
				if (myTrans.position.y + land.offset.y < coll.transform.position.y)
				{
					accel.y = 0;
					vel.y = 0;
					return false;
				}
			}

			hasLand = true;

			// Snaps the land checker's bottom to one unit below the collider's top. For example,
			// top 200, checker height 20 and offset.y -30 give y = 200 + 10 + 30 - 1 = 239.
			if (myTrans.position.y + land.offset.y - land.size.y / 2 < coll.bounds.center.y + coll.bounds.extents.y)
			{
				myTrans.position = new Vector2(myTrans.position.x, coll.bounds.center.y + coll.bounds.extents.y + land.size.y / 2 - land.offset.y - 1);
			}
			if (currState == ActionState.roll || currState == ActionState.jump || currState == ActionState.passiveAir || currState == ActionState.attack || currState == ActionState.passiveAirWithWind)
			{
				accel.y = 0;
				vel.y = 0;
				ChangeState(ActionState.land);
			}
		}
		else if (coll.CompareTag("Wall"))
		{
			if (landBeWall)
			{
				return false;
			}
			isCollideWithWall = true;
			currContactNormal = normal;

			PlayerCollisionChecker checker = checkerForWall;
            float widthHalf = 0;
            float heightHalf = 0;
            if (checker.shape == PlayerCollisionChecker.Shape.box)
            {
                widthHalf = checker.size.x / 2;
                heightHalf = checker.size.y / 2;
            }
            else if(checker.shape == PlayerCollisionChecker.Shape.circle)
            {
                widthHalf = heightHalf = checker.radius;
            }
			// A normal pointing left means the wall is on the right. The player is moved so the
			// checker's right edge overlaps the wall's left face by 0.5. The mirrored case leaves
			// the same overlap on the other side.
			if (normal.x < -0.0001f)
			{
				if (myTrans.position.x + checker.offset.x + widthHalf > coll.bounds.center.x - coll.bounds.extents.x)
				{
					myTrans.position = new Vector2(coll.bounds.center.x - coll.bounds.extents.x - checker.offset.x - widthHalf + 0.5f, myTrans.position.y);
                }
			}
            else if (normal.x > 0.0001f)
            {
				if (myTrans.position.x + checker.offset.x - widthHalf < coll.bounds.center.x + coll.bounds.extents.x)
				{
					myTrans.position = new Vector2(coll.bounds.center.x + coll.bounds.extents.x - checker.offset.x + widthHalf - 0.5f, myTrans.position.y);
                }
			}
			if (normal.y < -0.0001f)
			{
				if (myTrans.position.y + checker.offset.y + heightHalf > coll.bounds.center.y - coll.bounds.extents.y)
				{
					myTrans.position = new Vector2(myTrans.position.x, coll.bounds.center.y - coll.bounds.extents.y - checker.offset.y - heightHalf);
                }
			}
			else if (normal.y > 0.0001f)
            {
				if (myTrans.position.y + checker.offset.y - heightHalf < coll.bounds.center.y + coll.bounds.extents.y)
				{
					myTrans.position = new Vector2(myTrans.position.x, coll.bounds.center.y + coll.bounds.extents.y - checker.offset.y + heightHalf);
                }
			}
		}
        return true;
    }

    /// <summary>
    /// Leaving Land always clears hasLand. Wall-contact flags are cleared here only if that Land
    /// contact had been classified as a wall.
    /// </summary>
    public void _OnCollisionExit(Collider2D coll)
    {
        //重置中，无法输入， 直接返回
        if (restting)
        {
            return;
        }
        if (coll.CompareTag("Land"))
        {
            hasLand = false;
			if (landBeWall)
			{
				landBeWall = false;
				isCollideWithWall = false;
			}
		}
		else if (coll.CompareTag("Wall"))
		{
			isCollideWithWall = false;
		}
    }

    public void SetRespawnPoint(Vector2 point)
    {
        respawnPoint = point;
    }

    /// <summary>
    /// Invoked by name at the end of a reset. It resumes the state machine, plays the ghost-to-man
    /// animation, clears contact, lantern and input-block flags, and re-enables the box collider.
    /// </summary>
    private void Reset()
    {
        PauseStateMachine(false);
        deathAnimator.Play("ghost2Man");
        isCollideWithWall = false;
        restting = false;
        hasLand = false;
        blockInput = false;
        isInLantern = false;
        currAttackableList.Clear();
        GetComponent<BoxCollider2D>().enabled = true;
    }

    /// <summary>
    /// Only the event-driven path keeps button flags, so oldMethod has nothing to clear here.
    /// </summary>
    private void ResetInput()
    {
        if (inputMethod == InputMethod.newMethod)
        {
            leftButtonPressed = false;
            rightButtonPressed = false;
            actionButtonPressed = false;
        }
    }

	/// <summary>
	/// Checkpoint return without the death effects: freezes input and the state machine, zeroes
	/// motion, and renews the GUID so pending impulses are dropped. It then tweens to the respawn
	/// point over the given time and calls Reset when that time is up.
	/// </summary>
	public void ResetToCheckLastCheckPoint(float time)
	{
        restting = true;
        blockInput = true;
        ResetInput();
        currAttackableList.Clear();
        PauseStateMachine(true);
        animator.Play("Fall");
        ChangeState(ActionState.passiveAir);

        accel = Vector2.zero;
        vel = Vector2.zero;
        inputDir = Vector2.zero;
      	guid = System.Guid.NewGuid().ToString();
		
		myTrans.DOMove(new Vector3(respawnPoint.x, respawnPoint.y, myTrans.position.z), time);
		Invoke("Reset", time);
	}

    /// <summary>
    /// Death sequence: disables the box collider and sets restting so collision callbacks stop,
    /// counts the death, tears down the attack trail and effect, freezes input and the state
    /// machine, and renews the GUID. It then fades the skeleton out over half the death clip,
    /// clears all winds, and after the full clip flies the ghost to the respawn point. Reset runs
    /// at 0.32 s, just after the 0.3 s move.
    /// </summary>
    public void OnReset()
    {
        SoundMgr.Instance.PlaySfx("Die", 0.5f);
        restting = true;
        GetComponent<BoxCollider2D>().enabled = false;
        deathCount++;
        if (deathCountText != null)
        {
            deathCountText.text = deathCount.ToString();
        }

        if (atkTrailObj != null)
        {
            SplineTrailRenderer atkTrail = atkTrailObj.GetComponent<SplineTrailRenderer>();
            if (atkTrail != null)
            {
                atkTrail.Clear();
            }
            atkTrailObj.SetActive(false);
        }

		if (effectLifeCycle != null)
		{
			if (effectLifeCycle.IsActive())
			{
				effectLifeCycle.Complete();
			}
			effectLifeCycle = null;
		}
		if (currentEffect != null)
		{
			currentEffect.transform.localScale = (currentEffect.transform.lossyScale.x > 0 ? new Vector3(1, 1, 1) : new Vector3(-1, 1, 1));
			currentEffect.SetScale(myTrans.localScale, "slash_distortion");
			currentEffect.DeActive();
			currentEffect.transform.parent = effectPool.transform;
			currentEffect = null;
		}

		EndCheckAttack();
        blockInput = true;
        ResetInput();
        PauseStateMachine(true);
        animator.Play("Fall");
        ChangeState(ActionState.passiveAir);

        accel = Vector2.zero;
        vel = Vector2.zero;
        inputDir = Vector2.zero;
        guid = System.Guid.NewGuid().ToString();

		Skeleton skeleton = GetComponent<SkeletonAnimator>().skeleton;
		DG.Tweening.DOTween.To(delegate(float x) {
			
			skeleton.a = x;
			
		}, skeleton.a, 0, death2GhostClip.length * 0.5f);

		deathAnimator.transform.position = new Vector2(myTrans.position.x, myTrans.position.y + 75);

		deathAnimator.Play("death2GhostPure");
		//重制目前风的信息
		bloweeStack.Clear();
		Sequence s = DOTween.Sequence();
		s.AppendInterval(death2GhostClip.length);
		s.AppendCallback(delegate ()
		{
			deathAnimator.Play("death2Ghost");
			
			Vector2 curPos = myTrans.position;
			Vector2 delta = respawnPoint - curPos;
			// Points the ghost toward the respawn point. For example, a delta of (100, 100) gives
			// 45°.
			float angle = Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg;
			deathAnimator.transform.rotation = Quaternion.Euler(0, 0, angle);
			
			deathAnimator.transform.position = new Vector2(myTrans.position.x, myTrans.position.y + 75);
			
			myTrans.DOMove(new Vector3(respawnPoint.x, respawnPoint.y, myTrans.position.z), 0.3f);
			deathAnimator.transform.DOMove(new Vector3(respawnPoint.x, respawnPoint.y + 75, myTrans.position.z), 0.3f);
			Invoke("Reset", 0.32f);
		});
    }

    void AnimeEnd_roll()
    {
        animator.ResetTrigger("roll");
    }

    /// <summary>
    /// A hard landing (speed clamped at minYVel) shakes the camera once. Landing while winds remain
    /// goes straight back to the wind state. A held direction skips the landing and starts accRun
    /// at once.
    /// </summary>
    void land_Enter(object userData = null)
    {
		if (shake)
		{
			CameraControllerNew.Instance.ShakeCameraVertical(0.2f, 10);
		}
		shake = false;
        if (bloweeStack.Count > 0)
        {
            ChangeState(ActionState.passiveAirWithWind);
            return;
        }
        PlayLandSmokeAnimation(1);
        animator.SetTrigger("land");

        if (inputDir.x != 0)
        {
            ChangeState(ActionState.accRun);
        }
    }

    void land_Exit(object userData = null)
    {
        animator.ResetTrigger("land");
    }
    /// <summary>
    /// Keeps re-sending the land trigger until the animator reaches Land. A jump is accepted only
    /// in that state and skips preJump.
    /// </summary>
    void land_Update()
    {
        CheckInput();
        AnimatorStateInfo currState = animator.GetCurrentAnimatorStateInfo(0);
        if (!currState.IsName("Land"))
        {
            animator.SetTrigger("land");
        }


		bool jump;
		if (inputMethod == InputMethod.newMethod)
		{
			jump = actionButtonPressed;
		}
		else
		{
			jump = Input.GetKeyDown(KeyCode.J);
		}


		if (jump && currState.IsName("Land"))
        {
            Debug.Log ("Land to jump");
            actionButtonPressed = false;

            ChangeState(ActionState.jump);
            
            return;
        }
    }

    /// <summary>
    /// Ends the attack window, then picks what follows. On ground it enters or replays land. In the
    /// air outside wind, a missed attack plays noHit and keeps the animation, while a hit plays
    /// afterHit once and re-enters passiveAir. In wind, a miss returns to the inWind animation.
    /// </summary>
    public void AnimeEnd_atk()
    {
        //AttackAnimationEnded
        animator.ResetTrigger("attack");
		EndCheckAttack();
        if (hasLand)
        {   
			if (currState != ActionState.land)
			{
            	ChangeState(ActionState.land);
			}
			else
			{
				animator.SetTrigger("land");
			}
        }
        else
        {
            if (currState != ActionState.passiveAirWithWind)
            {
				if (!realAttack)
				{
					animator.SetTrigger("noHit");
					ChangeState(ActionState.passiveAir, "keepAnime");
				}
				else
				{
					if (!animator.GetCurrentAnimatorStateInfo(0).IsTag("afterHit"))
					{
						animator.SetTrigger("afterHit");
					}
					ChangeState(ActionState.passiveAir);
				}
            }
            else
            {
				if (!realAttack)
				{
					animator.SetTrigger("inWind");
				}
			}
        }
    }



    void AnimeEnd_afterHit()
    {
    }

    void AnimeEnd_noHit()
    {
        animator.ResetTrigger("noHit");
    }
    /// <summary>
    /// Ground lost during the landing animation means a fall. Otherwise a held direction gives
    /// accRun, exactly zero vel.x gives stand, and any remaining speed gives a slide.
    /// </summary>
    void AnimeEnd_land()
    {
        if (!hasLand)
        {
            ChangeState(ActionState.passiveAir);
            return;
        }
        if (currState == ActionState.land)
        {
            if (inputDir.x != 0)
            {
                ChangeState(ActionState.accRun);
            }
            else if (vel.x == 0)
            {
                ChangeState(ActionState.stand);
            }
            else
            {
                animator.Play("Slide");
                ChangeState(ActionState.slide);
            }
        }
    }

    public void SetNarrativeMode(bool mode)
    {
        narrativeMode = mode;
    }

	/// <summary>
	/// Pausing disables the animator and stores the current state's normalized time. Resuming
	/// replays that state from the stored time, so the animation continues where it stopped.
	/// </summary>
	public void OnPause(bool isPause)
	{
		if (isPause)
		{
			animator.enabled = false;
			freezeTime = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
		}
		else
		{
			animator.enabled = true;
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			animator.Play(state.fullPathHash, 0, freezeTime);
		}
	}

    float freezeTime;

    public void PlayAnimation(string animeName)
    {
        animator.Play(animeName);
    }

    public void SetState(ActionState state, object param = null, bool overrideState = false)
    {
        ChangeStateOverride(state, param, overrideState);
    }

	public void TurnRight()
	{
		direction = 1;
		myTrans.localScale = new Vector3(1, 1, 1);
	}
  	/// <summary>
  	/// Bounds come from the CircleCollider2D, not the BoxCollider2D that death disables.
  	/// </summary>
  	public Bounds GetBounds()
	{
		return GetComponent<CircleCollider2D>().bounds;
	}

#region IPlayerController implement
    /// <summary>
    /// Follows the same death path as a Gear but does not check invisible.
    /// </summary>
    public void OnOverHeat(HeatPlatform platform)
    {
        TestAnalyticsMgr.Instance.Death(myTrans.position);
        GameLogicMgr.Instance.Reset();
        PlayerDataMgr.Instance.PersistSectionData();
    }

    /// <summary>
    /// Shows the time with two decimals and keeps the text mesh's x-scale sign the same as the
    /// player's. A time of zero or below clears the text.
    /// </summary>
    public void OnShowRemainTime(float time)
    {
        if (remainTimeTextMesh != null)
        {
            if (time > 0)
            {
                remainTimeTextMesh.text = time.ToString("F2");
                Transform timeTrans = remainTimeTextMesh.transform;
                if (myTrans.localScale.x < 0)
                {
                    if (timeTrans.localScale.x > 0)
                    {
                        remainTimeTextMesh.transform.localScale = new Vector3(-1, 1, 1);
                    }
                }
                else if (myTrans.localScale.x > 0)
                {
                    if (timeTrans.localScale.x < 0)
                    {
                        remainTimeTextMesh.transform.localScale = new Vector3(1, 1, 1);
                    }
                }
            }
            else
            {
                remainTimeTextMesh.text = string.Empty;
            }
        }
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

	public void EnableShadow(bool enable)
	{
		if (shadow != null)
		{
			shadow.SetActive(enable);
		}
	}

	public bool IsInvincible()
	{
		return invisible;
	}

	/// <summary>
	/// Plays the sound on every call, whether invincibility is being turned on or off.
	/// </summary>
	public void EnableInvincible(bool enable)
	{
		SoundMgr.Instance.PlaySfx("GoOutDream", 0.5f);
		invisible = enable;
	}
#endregion

	public GameObject shadow;

	/// <summary>
	/// Adapter that registers itself with InputMgr on construction and forwards key events straight
	/// to the private handlers. Unlike the controller's own KeyDown, it skips the pause check and
	/// analytics.
	/// </summary>
	public class PlayerControllerDemoInputImpl : IInputEventHandler {
		
		private PlayerControllerDemo controller;
		
		public PlayerControllerDemoInputImpl(PlayerControllerDemo controller)
		{
			this.controller = controller;
			InputMgr.Instance.RegisterInputEventHandler(this);
		}

		public void KeyDown(KeyCode key)
		{
			controller.CheckInputDown(key);
		}

		public void KeyUp(KeyCode key)
		{
			controller.CheckInputUp(key);
		}
	}
}
