/*
 * Runs one level section: Awake reads the camera border transforms, links the LevelBlock children
 * into an index-ordered chain and resolves the resource refers under resourceNode. OnSectionEnter
 * then shows the section, pushes the camera limits, makes the first block current and configures
 * the player, camera and music, while OnSectionLeave hides it again. SetCurrentBlock keeps a
 * sliding window around currBlock: the player is registered in it, the block behind it is left and
 * unregistered, the one two behind is deactivated, and the two ahead are activated. Reset, pause
 * and first-block setup all forward to currBlock.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class GameSection : MonoBehaviour
{
	protected GameLogicMgr logicMgr = null;

	/// <summary>
	/// Filled by FindCameraBoderByDefinedName during Awake; an entry is null when resourceNode has
	/// no direct child with the matching name.
	/// </summary>
	protected Transform cameraUpLimitTrans = null;
	protected Transform cameraDownLimitTrans = null;
	protected Transform cameraRightLimitTrans = null;
	protected Transform cameraLeftLimitTrans = null;

	[HideInInspector]
	public string sectionName = null;

	//场景循环视点转换顶点
	public MultiScroller scroller = null;
	//场景资源根物体
	public GameObject resourceNode = null;

	public bool isEnd = false;
	public bool isFirst = false;
	/// <summary>
	/// A null or empty name makes enter and leave skip starting or stopping the section music.
	/// </summary>
	public string bgmName;
	public float bgmVolume = 1f;
	public float bgmDelay = 0f;
	public float bgmFadeinTime = 1f;
	public float bgmFadeoutTime = 1f;
	public bool fadeoutCamera = false;
	
	/// <summary>
	/// Copied into the camera controller's offset each time the section is entered.
	/// </summary>
	public Vector2 cameraOffset = new Vector2(0f,200f);
	
	public bool enableSubCamera = false;
	
	public bool isNarrativeMode = false;
	
	public bool enableShadow = false;
	
	/// <summary>
	/// Applied to the player on enter together with the two fields below; an empty parameter string
	/// is passed on as null.
	/// </summary>
	public ActionState defaultPlayerState = ActionState.stand;
	public string defaultPlayerStateParam = string.Empty;
	public bool overrideState = false;

	//每个场景片段下有一组区域划分集合，用于分块加载和唤醒
	protected List<LevelBlock> levelBlocks = new List<LevelBlock>();

	/// <summary>
	/// The block the player is in, set only by SetCurrentBlock; until a block is set, reset, pause
	/// and first-block setup do nothing.
	/// </summary>
	protected LevelBlock currBlock = null;

	/// <summary>
	/// Child names under resourceNode that FindCameraBoderByDefinedName looks up for the four
	/// camera borders.
	/// </summary>
	public static string upBorderName = "upBorder";
	public static string downBorderName = "downBorder";
	public static string leftBorderName = "leftBorder";
	public static string rightBorderName = "rightBorder";

	#region -- unity messages --
	/// <summary>
	/// resourceNode must be assigned before Awake, since all three setup steps search it; blocks
	/// and refers are also found on inactive children.
	/// </summary>
	protected void Awake()
	{
		FindCameraBoderByDefinedName(resourceNode);
		SetupBlocks(resourceNode);
		SetupRefer(resourceNode);
		MultiScrollerMgr.Instance.SetupScrollerResourceRefer();
	}

	protected void Start()
	{
		logicMgr = GameLogicMgr.Instance;
	}

	protected void Update()
	{
	}
	#endregion

	#region -- action --
	protected void SetupBlocks(GameObject target)
	{
		var groups = target.GetComponentsInChildren<LevelBlock>(true);
		levelBlocks = new List<LevelBlock>(groups);
		// Chain order follows each block's index, not hierarchy order: indices 2, 0, 1 in the
		// hierarchy link as 0 to 1 to 2.
		levelBlocks = levelBlocks.OrderBy(x=>x.index).ToList();
		// The first block gets no previous and the last no next; with a single block the first
		// branch runs and leaves both links null.
		for(int i=0; i< levelBlocks.Count; i++)
		{
			levelBlocks[i].section = this;
			if(i == 0)
			{
				levelBlocks[i].next = levelBlocks.Count > 1 ? levelBlocks[1] : null;
				levelBlocks[i].previous = null;
			}
			else if(i == levelBlocks.Count -1)
			{
				levelBlocks[i].next = null;
				levelBlocks[i].previous = levelBlocks[i-1];
			}
			else
			{
				levelBlocks[i].next = levelBlocks[i+1];
				levelBlocks[i].previous = levelBlocks[i-1];
			}
		}
	}

	protected void SetupRefer(GameObject target)
	{
		var refers = target.GetComponentsInChildren<SectionResourceRefer>(true);
		foreach(var refer in refers)
		{
			// Each refer found, including those on inactive objects, runs its reverse refer once
			// here.
			refer.DoReverseRefer();
		}
	}

	public virtual void SetupFirtBlock()
	{
		if(currBlock != null)
		{
			currBlock.SetupFirtBlock();
		}
	}

	public virtual void OnSectionLeave(GameSection section)
	{
		if(scroller != null)
			scroller.gameObject.SetActive(false);
		// Leaves the entered block and deactivates every block in the list.
		SetCurrentBlock(null);

		resourceNode.SetActive(false);
		if(bgmName != null && bgmName != string.Empty)
		{
			SoundMgr.Instance.StopBgm(bgmName, bgmFadeoutTime);
		}


	}

	/// <summary>
	/// Matches on the block's index field, not its list position; negative or unmatched indices
	/// give null.
	/// </summary>
	public virtual LevelBlock GetBlock(int index)
	{
		if(index < 0)
			return null;
		for(int i=0; i< levelBlocks.Count; i++)
		{
			if(levelBlocks[i].index == index)
			{
				return levelBlocks[i];
			}
		}
		return null;
	}

	public virtual void OnSectionReset()
	{
		Debug.Log("[OnSectionReset]");
		if(currBlock != null)
		{
			Debug.Log("Currblock: " + currBlock.name);
			currBlock.OnReset();
		}
	}

	public virtual void OnSectionPause(bool pause)
	{
		if(currBlock != null)
		{
			currBlock.OnPause(pause);	
		}
	}
	
	public virtual void OnSectionEnter(GameSection section)
	{
		//激活资源根节点
		resourceNode.SetActive(true);
		if(scroller != null)
			scroller.gameObject.SetActive(true);

		// Set even when scroller is null, so the manager never keeps the previous section's
		// scroller.
		MultiScrollerMgr.Instance.currScroller = scroller;
		var anchor = resourceNode.GetComponentInChildren<ScrollerAnchor>();
		if(anchor != null)
			MultiScrollerMgr.Instance.LoadAnchor(anchor);
		//启动相机限制
		SetCameraBoundary();
		//初始化区块
		if(levelBlocks.Count > 0)
			SetCurrentBlock(levelBlocks[0]);

		//初始化角色
		GameLogicMgr.Instance.playerController.GetGO().SetActive(true);
		CameraControllerNew.Instance.ChangeTargetPlayer(GameLogicMgr.Instance.playerController.GetGO());
		// The empty string stands for no parameter and is converted to null.
		GameLogicMgr.Instance.playerController.SetState(defaultPlayerState, defaultPlayerStateParam != string.Empty ? defaultPlayerStateParam : null, overrideState);
		GameLogicMgr.Instance.playerController.SetNarrativeMode(isNarrativeMode);
		((PlayerControllerDemo)GameLogicMgr.Instance.playerController).blockPawnDownSfx = true;
		
		CameraControllerNew.Instance.offset = cameraOffset;
		CameraControllerNew.Instance.EnableSubCam(enableSubCamera);
		if(bgmName != null && bgmName != string.Empty)
		{
			SoundMgr.Instance.PlayBgm(bgmName, bgmVolume, true, bgmDelay, bgmFadeinTime);
		}
		if(fadeoutCamera)
		{
			InputMgr.Instance.EnableInput(GameLogicMgr.Instance.playerController, false);
			// Player input stays off until the fade callback runs, so the player cannot move
			// during the fade.
			CameraControllerNew.Instance.FadeOutMask(2f,0, new System.Action( ()=>
			                                                                 {
				InputMgr.Instance.EnableInput(GameLogicMgr.Instance.playerController, true);
			}));
		}
		// The wind track plays only in these two named sections and is stopped in every other one;
		// the tracks below start on every entry.
		if(sectionName == "LevelBossSection" || sectionName == "LevelDesignSection")
		{
			SoundMgr.Instance.PlayBgm("EnvironmentWind", 0, true, 0);
		}
		else
			SoundMgr.Instance.StopBgm("EnvironmentWind", 0);
		// Arguments are name, volume, loop, delay and fade-in, as in the section music call above,
		// so several tracks start at volume 0 and gearSound2 waits 5 before a 5 fade-in.
		SoundMgr.Instance.PlayBgm("Leaves", 0.7f, true, 0);
		SoundMgr.Instance.PlayBgm("GentleWind", 1f, true, 0, 5f);
		SoundMgr.Instance.PlayBgm("FastWind", 0, true, 0, 5f);
		SoundMgr.Instance.PlayBgm("instruments", 0, true, 0);
		SoundMgr.Instance.PlayBgm("gearSound1", 0, true, 0, 5f);
		SoundMgr.Instance.PlayBgm("gearSound2", 0, true, 5f, 5f);
	}

	
	/// <summary>
	/// Example with the chain 0-1-2-3-4, moving forward to block 2: block 1 is left and
	/// unregistered, 0 is deactivated, 2 is entered and registered, and 3 and 4 are activated. With
	/// reverse, block 3 is left, 4 is deactivated, and 1 and 0 are activated. A null block leaves
	/// the current one and deactivates all.
	/// </summary>
	public virtual void SetCurrentBlock(LevelBlock block, bool reverse = false)
	{
		if(block != null)
		{
			currBlock = block;
			// A block is activated before it can be entered.
			if(block.IsActive() == false)
				block.OnActive();

			// Moving forward, the player leaves the previous block before entering this one;
			// reverse mirrors this with the next block.
			if(reverse == false)
			{
				if(block.previous != null)
				{
					if(block.previous.IsEntered())
						block.previous.OnLeave();
					block.previous.UnRegisterPlayer(GameLogicMgr.Instance.playerController);
					if(block.previous.previous != null && block.previous.previous.IsActive() == true)
					{
						block.previous.previous.OnDeactive();
					}
				}
			}
			else
			{
				if(block.next != null)
				{						
					if(block.next.IsEntered())
						block.next.OnLeave();
					block.next.UnRegisterPlayer(GameLogicMgr.Instance.playerController);
					if(block.next.next != null && block.next.next.IsActive() == true)
					{
						block.next.next.OnDeactive();
					}
				}
			}

			// The guard keeps a block that is already entered from being entered a second time
			// when it is set again.
			if(block.IsEntered() == false)
				block.OnEnter();

			block.RegisterPlayer(GameLogicMgr.Instance.playerController);
			if(reverse == false)
			{
				if(block.next != null)
				{
					if(block.next.IsActive() == false)
					{
						block.next.OnActive();
					}
					if(block.next.next != null && block.next.next.IsActive() == false)
					{
						block.next.next.OnActive();
					}
				}
			}
			else
			{
				if(block.previous != null)
				{
					if(block.previous.IsActive() == false)
					{
						block.previous.OnActive();
					}
					if(block.previous.previous != null && block.previous.previous.IsActive() == false)
					{
						block.previous.previous.OnActive();
					}
				}
			}
		}
		else
		{
			if(currBlock != null)
			{
				if(currBlock.IsEntered())
					currBlock.OnLeave();
				foreach(LevelBlock b in levelBlocks)
					b.OnDeactive();
			}

		}

	}
	#endregion


	public virtual void OnSectionSkip()
	{
	}

	#region -- tool function --
	/// <summary>
	/// Only direct children of resourceNode are searched, so the border objects must sit at the top
	/// level under it.
	/// </summary>
	protected void FindCameraBoderByDefinedName(GameObject resourceNode)
	{
		cameraUpLimitTrans = resourceNode.transform.FindChild(upBorderName);
		cameraDownLimitTrans = resourceNode.transform.FindChild(downBorderName);
		cameraRightLimitTrans = resourceNode.transform.FindChild(rightBorderName);
		cameraLeftLimitTrans = resourceNode.transform.FindChild(leftBorderName);
		if(cameraUpLimitTrans == null || cameraDownLimitTrans == null
		   || cameraRightLimitTrans == null || cameraLeftLimitTrans == null)
		{
			Debug.LogError("camera boundaries can not be null!");
		}
	}

	protected void SetCameraBoundary()
	{
		ICameraController camera = GameLogicMgr.Instance.cameraController;
		if(cameraUpLimitTrans == null || cameraDownLimitTrans == null
		   || cameraRightLimitTrans == null || cameraLeftLimitTrans == null)
		{
			Debug.LogError("camera boundaries can not be null!");
		}
		if(camera ==null)
		{
			Debug.LogError("camera controller new not found please attatch it to your camera node");
		}
		// The limits are passed in up, down, left, right order.
		camera.ReloadLimitBorder(cameraUpLimitTrans,cameraDownLimitTrans,cameraLeftLimitTrans,cameraRightLimitTrans);
	}
	#endregion


	/// <summary>
	/// Appends without re-sorting or setting next and previous, so the block stays outside the
	/// chain built in Awake.
	/// </summary>
	public void AddBlock(LevelBlock block)
	{
		levelBlocks.Add(block);
	}

	/// <summary>
	/// Removes only the first matching entry.
	/// </summary>
	public void RemoveLevelBlock(LevelBlock block)
	{
		for(int i=0; i< levelBlocks.Count; i++)
		{
			if(levelBlocks[i] == block)
			{
				levelBlocks.RemoveAt(i);
				break;
			}
		}
	}
}
