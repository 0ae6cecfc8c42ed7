/*
 * Holds one section's logic events and level items. Awake gathers every LogicEvent under this
 * object, and TransitEvent moves between them by leaving the current event before entering the
 * next. SetCheckpoint, the camera border helpers and player registration all go through logicMgr,
 * which must be assigned before they are called. The border lookup and camera limit code works the
 * same way as in the game section.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LogicSection:MonoBehaviour
{
	/// <summary>
	/// Passed to each event's OnEnter and OnLeave, always together with 0.
	/// </summary>
	protected LogicScene sceneType = null;
	public GameLogicMgr logicMgr = null;

	public string sectionName = null;

	public Transform cameraUpLimitTrans = null;
	public Transform cameraDownLimitTrans = null;
	public Transform cameraRightLimitTrans = null;
	public Transform cameraLeftLimitTrans = null;

	public MultiScroller scroller = null;

	/// <summary>
	/// The event most recently entered through TransitEvent.
	/// </summary>
	protected LogicEvent currentEvent = null;

	public List<ILevelItem> levelItems = new List<ILevelItem>();

	public List<LogicEvent> events = new List<LogicEvent>();
	
	public static string upBorderName = "upBorder";
	public static string downBorderName = "downBorder";
	public static string leftBorderName = "leftBorder";
	public static string rightBorderName = "rightBorder";
	
	public virtual void OnSectionLeave(LogicSection section)
	{
	}

	public virtual void OnSectionReset()
	{
	}
	
	public virtual void OnSectionEnter(LogicSection section)
	{
	}
	
	public virtual void OnSectionSkip()
	{
	}

	void Awake()
	{
		// The search includes this GameObject and inactive children, and the results are appended
		// to events.
		Component[] coms = GetComponentsInChildren(typeof(LogicEvent), true);
		foreach(LogicEvent com in coms)
		{
			events.Add(com);
		}
	}

	/// <summary>
	/// The old event is left before the new one is entered; with a null argument only the leave
	/// step runs.
	/// </summary>
	public void TransitEvent(LogicEvent next)
	{
		if(currentEvent != null)
		{
			currentEvent.OnLeave(this.sceneType, 0);
		}
		if(next != null)
		{
			this.currentEvent = next;
			next.OnEnter(sceneType, 0);
		}
	}

	public void AddLevelItem(ILevelItem item)
	{
		levelItems.Add(item);
	}

	public void RemoveLevelItem(ILevelItem item)
	{
		for(int i=0;i < levelItems.Count; i++)
		{
			if(levelItems[i] == item)
			{
				levelItems.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// Only the first checkpoint found with index 1 is used; if none has that index, nothing is
	/// moved.
	/// </summary>
	public void SetCheckpoint()
	{
		CheckPoint[] checkPoints = gameObject.GetComponentsInChildren<CheckPoint>();
		if(checkPoints == null || checkPoints.Length == 0)
		{
			Debug.LogError("no checkpoint found! Please attach it into the children of this gameobject!");
		}

		var player = logicMgr.playerController;
		var playerPawnGO = logicMgr.playerControllerGo;
		var camera = logicMgr.cameraController;
		var cameraPawnGO = logicMgr.cameraControllerGo;

		foreach(var checkpoint in checkPoints)
		{
			if(checkpoint.index == 1)
			{
				player.SetRespawnPoint(checkpoint.transform.position);
				playerPawnGO.transform.position = checkpoint.transform.position;
				// The camera keeps its z: a checkpoint at (10, 5) with the camera at z -10 puts
				// the camera at (10, 5, -10).
				float cameraZ = cameraPawnGO.transform.position.z;
				cameraPawnGO.transform.position = new Vector3(checkpoint.transform.position.x,checkpoint.transform.position.y, cameraZ);
				camera.SetCurrentPos(checkpoint.transform.position.x, checkpoint.transform.position.y);
				break;
			}
		}

	}

	/// <summary>
	/// Reads only direct children of resourceNode by the names above.
	/// </summary>
	public void FindCameraBoderByDefinedName(GameObject resourceNode)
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

	public void SetCameraBoundary()
	{
		ICameraController camera = logicMgr.cameraController;
		if(cameraUpLimitTrans == null || cameraDownLimitTrans == null
		   || cameraRightLimitTrans == null || cameraLeftLimitTrans == null)
		{
			Debug.LogError("camera boundaries can not be null!");
		}
		if(camera ==null)
		{
			Debug.LogError("camera controller new not found please attatch it to your camera node");
		}
		camera.ReloadLimitBorder(cameraUpLimitTrans,cameraDownLimitTrans,cameraLeftLimitTrans,cameraRightLimitTrans);
	}

	/// <summary>
	/// The player's ILevelItem is taken from its GameObject and registered with logicMgr under this
	/// section.
	/// </summary>
	public void RegisterPlayer()
	{
		var playerLevelItem = logicMgr.playerControllerGo.GetComponent(typeof(ILevelItem)) as ILevelItem;
		logicMgr.RegisterLevelItem(this, playerLevelItem);
	}

	public void UnRegisterPlayer()
	{
		var playerLevelItem = logicMgr.playerControllerGo.GetComponent(typeof(ILevelItem)) as ILevelItem;
		logicMgr.UnRegisterLevelItem(this, playerLevelItem);
	}
}
