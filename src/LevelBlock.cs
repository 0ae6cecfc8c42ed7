/*
 * Represents one block of a level section: activation gathers the ILevelItem and LevelCheckPoint
 * components under it, and later enter, leave, reset and pause calls are passed on to the gathered
 * items. OnActive must run before those calls, since the item dictionary and checkpoint list are
 * filled only there; OnDeactive empties them and hides the block and its extra resources. Entering
 * and leaving also start and end an analytics section, and SetupFirtBlock places the player and
 * camera on the block's first checkpoint.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
public class LevelBlock : MonoBehaviour , ILevelBlock
{
    public int index;
    public List<GameObject> resources;
    public LevelBlock previous;
    public LevelBlock next;
    public GameSection section;

    private bool onlyResetPlayer;

    /// <summary>
    /// Keyed by the item itself, so the dictionary works as a set; Dictionary.Add throws on an item
    /// already present, so OnActive can only run again after OnDeactive has cleared it.
    /// </summary>
    protected Dictionary<ILevelItem, ILevelItem> items = new Dictionary<ILevelItem, ILevelItem>();
    protected List<LevelCheckPoint> checkpoints = new List<LevelCheckPoint>();

    private bool isActive;
    private bool isEntered;

    public void SetOnlyResetPlayer(bool enable)
    {
        onlyResetPlayer = enable;
    }

    public virtual void OnActive()
    {
        gameObject.SetActive(true);
        // The search covers this GameObject and its active children, which is why the object is
        // activated first.
        Component[] levelItems = this.gameObject.GetComponentsInChildren(typeof(ILevelItem));
        foreach (var levelItem in levelItems)
        {
            items.Add((ILevelItem)levelItem, (ILevelItem)levelItem);
        }

        checkpoints = new List<LevelCheckPoint>(gameObject.GetComponentsInChildren<LevelCheckPoint>());
        foreach (var checkpoint in checkpoints)
        {
            // Each checkpoint gets a back-reference so its trigger can make this block the current
            // one.
            checkpoint.levelBlock = this;
        }

        // Sorted by index, so indices 2, 0, 1 become 0, 1, 2 and checkpoints[0] is the lowest one,
        // used by SetupFirtBlock.
        checkpoints = checkpoints.OrderBy(x => x.index).ToList<LevelCheckPoint>();

        isActive = true;

        foreach (GameObject resource in resources) 
        {
            if(resource!=null)
            {
                resource.SetActive(true);
            }
        }
    }
    public virtual void OnDeactive()
    {
        items.Clear();
        checkpoints.Clear();
        gameObject.SetActive(false);

        isActive = false;

        foreach (GameObject resource in resources) 
        {
            if(resource!=null)
            {
                resource.SetActive(false);
            }
        }

        Stalkr st = GetComponentInChildren<Stalkr>();
        if(st!=null)
        {
            st.gameObject.SetActive(false);
        }
    }
    public virtual void OnEnter()
    {
        Debug.Log("[Block OnEnter] index: " + index);
        isEntered = true;

        foreach (KeyValuePair<ILevelItem, ILevelItem> pair in items)
        {
            ILevelItem item = pair.Value;
            item.OnEntertBlock(this);
        }

        // The section name is built as sectionName_index, for example "Forest_3"; the block left
        // before this one has already ended its own section.
        TestAnalyticsMgr.Instance.SectionStart(section.sectionName + "_" + index);
    }
    public virtual void OnLeave()
    {
        Debug.Log("[Block OnLeave]");
        isEntered = false;

        foreach (KeyValuePair<ILevelItem, ILevelItem> pair in items)
        {
            ILevelItem item = pair.Value;
            item.OnLeaveBlock(this);
        }

        TestAnalyticsMgr.Instance.SectionEnd();
    }

    public virtual void OnReset()
    {
        foreach (KeyValuePair<ILevelItem, ILevelItem> pair in items)
        {
            ILevelItem item = pair.Value;
            if (onlyResetPlayer)
            {
                // The player controller and the item are different interface types, so the match
                // is made by object reference.
                if ((object)item == (object)GameLogicMgr.Instance.playerController)
                {
                    item.OnReset();
                }
            }
            else item.OnReset();
        }
    }

    public virtual void OnPause(bool isPause)
    {
        foreach (KeyValuePair<ILevelItem, ILevelItem> pair in items)
        {
            ILevelItem item = pair.Value;
            item.OnPause(isPause);
        }
    }

    public virtual void RegisterPlayer(IPlayerController playerController)
    {
        ILevelItem item = (ILevelItem)playerController.GetGO().GetComponent(typeof(ILevelItem));
        // The check makes registering the same player twice harmless.
        if (!items.ContainsKey(item))
        {
            items.Add(item, item);
        }
    }
    public virtual void UnRegisterPlayer(IPlayerController playerController)
    {
        ILevelItem item = (ILevelItem)playerController.GetGO().GetComponent(typeof(ILevelItem));
        if (items.ContainsKey(item))
        {
            items.Remove(item);
        }
    }

    public virtual void SetupFirtBlock()
    {
        // Checkpoints are filled only by OnActive, so this must be called after the block has been
        // activated.
        if (checkpoints.Count == 0)
        {
            Debug.LogError("Checkpoint not found!");
            return;
        }

        IPlayerController pc = GameLogicMgr.Instance.playerController;

        LevelCheckPoint cp = checkpoints[0];
        pc.SetRespawnPoint(cp.transform.position);
        pc.GetGO().transform.position = cp.transform.position;

        // The camera keeps its own z while its x and y jump to the checkpoint.
        float cameraZ = GameLogicMgr.Instance.cameraController.GetGO().transform.position.z;
        GameLogicMgr.Instance.cameraController.GetGO().transform.position = new Vector3(cp.transform.position.x, cp.transform.position.y, cameraZ);
        GameLogicMgr.Instance.cameraController.SetCurrentPos(cp.transform.position.x, cp.transform.position.y);
    }

    public virtual GameObject GetGo() 
    {
        return this.gameObject;
    }

    public virtual void OnPickingTime(float time)
    {

    }
	public bool IsActive() {
		return isActive;
	}
	public bool IsEntered() {
		return isEntered;
	}
}
