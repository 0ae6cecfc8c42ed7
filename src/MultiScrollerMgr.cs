/*
 * Scrolls layered background sprites in parallax with a camera, tiling each layer sideways so it
 * wraps without end. AssemblePages builds each group's tiles, and Update moves every tile each
 * frame, either by camera movement scaled by the group's speed or by time for auto-scrolling
 * groups. When a screen edge would be exposed, Update moves the tile at one end of the group's
 * pageSnake list to the other end. Absolute-position groups compare the camera with initCameraX/Y,
 * set by ReCalInitPos or LoadAnchor, and place pages from their initPos, which GenerateAnchor
 * snapshots into a ScrollerAnchor.
 */
using System;
using System.Collections.Generic;
using PELTARO;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Makes Update run in the editor as well, so layers follow the camera while a scene is edited.
/// </summary>
[ExecuteInEditMode]
public class MultiScrollerMgr : MonoBehaviour, ILevelItem
{
	/// <summary>
	/// Lazily found with FindObjectOfType on first access and cached; it stays null if no manager
	/// exists in the scene.
	/// </summary>
	public static MultiScrollerMgr Instance
	{
		get
		{
			if (MultiScrollerMgr._instance == null)
			{
				MultiScrollerMgr._instance = UnityEngine.Object.FindObjectOfType<MultiScrollerMgr>();
			}
			return MultiScrollerMgr._instance;
		}
	}

	/// <summary>
	/// Snapshots every page of the current scroller into currAnchor, keeping group and page order
	/// so LoadAnchor can map entries back by index. initPos here is the page's world offset from
	/// this manager's transform, and originalPos is its local position.
	/// </summary>
	public void GenerateAnchor()
	{
		MultiScroller multiScroller = this.currScroller;
		List<ScrollGroup> anchorGroups = new List<ScrollGroup>();
		for (int i = 0; i < multiScroller.groups.Count; i++)
		{
			ScrollGroup scrollGroup = multiScroller.groups[i];
			ScrollGroup anchorGroup = new ScrollGroup();
			for (int j = 0; j < scrollGroup.pages.Count; j++)
			{
				ScrollPage scrollPage = scrollGroup.pages[j];
				ScrollPage anchorPage = new ScrollPage();
				anchorPage.initPos = scrollPage.trans.position;
				anchorPage.initPos.y = anchorPage.initPos.y - base.transform.position.y;
				anchorPage.initPos.x = anchorPage.initPos.x - base.transform.position.x;
				anchorPage.originalPos = scrollPage.trans.localPosition;
				anchorGroup.pages.Add(anchorPage);
			}
			anchorGroups.Add(anchorGroup);
		}
		this.currAnchor.groups = anchorGroups;
	}

	/// <summary>
	/// Restores pages and the camera baseline from currAnchor without moving anything else.
	/// </summary>
	public void LoadCurrAnchor()
	{
		this.LoadAnchor(this.currAnchor);
	}

	public void ResetCameraToCurrAnchor()
	{
		// Moves this object's parent to the anchor's x and y and keeps the parent's own z, before
		// applying the anchor's page data.
		base.transform.parent.position = new Vector3(this.currAnchor.transform.position.x, this.currAnchor.transform.position.y, base.transform.parent.position.z);
		this.LoadAnchor(this.currAnchor);
	}

	/// <summary>
	/// Copies anchor pages onto currScroller pages with the same group and page index, so the
	/// anchor must not have more groups or pages than the scroller. Each page is snapped back to
	/// its stored local position, and the anchor's own position becomes the baseline for the
	/// absolute formulas.
	/// </summary>
	public void LoadAnchor(ScrollerAnchor anchor)
	{
		for (int i = 0; i < anchor.groups.Count; i++)
		{
			ScrollGroup anchorGroup = anchor.groups[i];
			for (int j = 0; j < anchorGroup.pages.Count; j++)
			{
				ScrollPage anchorPage = anchorGroup.pages[j];
				ScrollPage scrollPage = this.currScroller.groups[i].pages[j];
				scrollPage.initPos.y = anchorPage.initPos.y;
				scrollPage.initPos.x = anchorPage.initPos.x;
				scrollPage.originalPos = anchorPage.originalPos;
				scrollPage.trans.localPosition = scrollPage.originalPos;
			}
		}
		this.initCameraY = anchor.transform.position.y;
		this.initCameraX = anchor.transform.position.x;
	}

	/// <summary>
	/// Records the current camera position so the next Update sees a zero camera delta and
	/// relative-mode pages do not jump.
	/// </summary>
	public void Reset()
	{
		this.reseting = false;
		this.lastCamPosX = this.camTrans.position.x;
		this.lastCamPosY = this.camTrans.position.y;
	}

	/// <summary>
	/// Copies each field of pages[i] onto the pageSnake entry in the same slot, making the snake's
	/// slot order line up with the pages list again.
	/// </summary>
	public void ResetScrollerPos()
	{
		foreach (ScrollGroup scrollGroup in this.currScroller.groups)
		{
			for (int i = 0; i < scrollGroup.pages.Count; i++)
			{
				ScrollPage scrollPage = scrollGroup.pages[i];
				scrollGroup.pageSnake[i].id = scrollPage.id;
				scrollGroup.pageSnake[i].index = scrollPage.index;
				scrollGroup.pageSnake[i].initPos = scrollPage.initPos;
				scrollGroup.pageSnake[i].originalPos = scrollPage.originalPos;
				scrollGroup.pageSnake[i].trans = scrollPage.trans;
			}
		}
	}

	/// <summary>
	/// Uses the current camera as the new baseline and stores each page's world offset from it.
	/// Example: a page at x 300 with the camera at 100 gets initPos.x 200.
	/// </summary>
	public void ReCalInitPos()
	{
		if (this.currScroller == null)
		{
			return;
		}
		this.initCameraY = this.camTrans.position.y;
		this.initCameraX = this.camTrans.position.x;
		foreach (ScrollGroup scrollGroup in this.currScroller.groups)
		{
			foreach (ScrollPage scrollPage in scrollGroup.pages)
			{
				scrollPage.initPos.y = scrollPage.trans.position.y - this.initCameraY;
				scrollPage.initPos.x = scrollPage.trans.position.x - this.initCameraX;
			}
		}
	}

	public void OnReset()
	{
		// Goes through Reset, which clears the flag again and re-reads the camera position.
		this.reseting = true;
		this.Reset();
	}

	public void OnPause(bool isPause)
	{
	}

	public void EnableScroller(bool enable)
	{
		this.isEnable = enable;
	}

	private void Awake()
	{
	}

	public void StartPin()
	{
	}

	/// <summary>
	/// Rebuilds each group's tiles from its sprite, laid side by side and starting one sprite width
	/// beyond the left screen edge.
	/// </summary>
	public void AssemblePages()
	{
		float halfScreenWidth = this.ScreenWidth / 2f;
		foreach (ScrollGroup scrollGroup in this.currScroller.groups)
		{
			// The count is taken first and child 0 is destroyed each time, because
			// DestroyImmediate removes the child at once and shifts the remaining ones down.
			int childCount = scrollGroup.trans.childCount;
			for (int i = 0; i < childCount; i++)
			{
				UnityEngine.Object.DestroyImmediate(scrollGroup.trans.GetChild(0).gameObject);
			}
			scrollGroup.pages.Clear();
			scrollGroup.pageSnake.Clear();
			float spriteWidth = scrollGroup.sprite.bounds.size.x;
			scrollGroup.width = spriteWidth;
			float halfSpriteWidth = spriteWidth / 2f;
			float widthRatio = this.ScreenWidth / spriteWidth;
			// Example: ScreenWidth 1920 and a sprite 1000 wide give a ratio of 1.92, ceiling 2,
			// plus one because 0.92 > 0.01, so 3 pages at x -1460, -460 and 540. A ratio of 1 or
			// less gives a single page.
			int pageCount = (int)Mathf.Ceil(widthRatio);
			if (widthRatio - 1f > 0.01f)
			{
				pageCount++;
			}
			float pageX = -halfScreenWidth - spriteWidth + halfSpriteWidth;
			for (int j = 0; j < pageCount; j++)
			{
				GameObject gameObject = new GameObject("page" + (j + 1));
				gameObject.transform.parent = scrollGroup.trans;
				SpriteRenderer spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
				spriteRenderer.sprite = scrollGroup.sprite;
				spriteRenderer.sortingOrder = scrollGroup.order;
				ScrollPage scrollPage = new ScrollPage();
				// The id marks a page when Update compares it with the snake's ends.
				scrollPage.id = UnityEngine.Random.Range(-1000000, 1000000);
				scrollPage.trans = gameObject.transform;
				scrollGroup.pages.Add(scrollPage);
				// The same ScrollPage instance goes into both lists, so pages keeps the creation
				// order while pageSnake is reordered by wrapping.
				scrollGroup.pageSnake.Add(scrollPage);
				gameObject.transform.localPosition = new Vector2(pageX, 0f);
				pageX += spriteWidth;
			}
		}
	}

	private void Start()
	{
		// Overrides any inspector values, so page counts and wrap thresholds use a 1920 by 1080
		// area.
		this.ScreenWidth = 1920f;
		this.ScreenHeight = 1080f;
		this.lastCamPosX = this.camTrans.position.x;
		this.lastCamPosY = this.camTrans.position.y;
		if (GameLogicMgr.Instance != null)
		{
		}
	}

	public void SetupScrollerResourceRefer()
	{
		// Includes inactive children because of the true argument.
		foreach (SectionResourceRefer sectionResourceRefer in base.GetComponentsInChildren<SectionResourceRefer>(true))
		{
			sectionResourceRefer.DoReverseRefer();
		}
	}

	private void Update()
	{
		if (!this.isEnable)
		{
			return;
		}
		// Stays 0 in edit mode. Auto-scroll then does not move, while the delta and absolute
		// formulas still follow the camera.
		float deltaTime = 0f;
		if (!Application.isPlaying)
		{
		}
		else
		{
			deltaTime = SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime;
		}
		// Negated so pages move against the camera. Example: the camera moves +10 and speedX is
		// 0.3, so the page moves by -3.
		float camDeltaX = -(this.camTrans.position.x - this.lastCamPosX);
		float camDeltaY = -(this.camTrans.position.y - this.lastCamPosY);
		List<ScrollGroup> scrollGroups;
		// Falls back to this manager's own groups list when no scroller is assigned.
		if (this.currScroller == null)
		{
			scrollGroups = this.groups;
		}
		else
		{
			scrollGroups = this.currScroller.groups;
		}
		foreach (ScrollGroup scrollGroup in scrollGroups)
		{
			int count = scrollGroup.pageSnake.Count;
			for (int i = 0; i < scrollGroup.pages.Count; i++)
			{
				ScrollPage scrollPage = scrollGroup.pages[i];
				ScrollPage rightmostPage = scrollGroup.pageSnake[count - 1];
				ScrollPage leftmostPage = scrollGroup.pageSnake[0];
				Transform trans = scrollPage.trans;
				this.tempPosVec3 = trans.localPosition;
				// The wrap test uses the position from before this frame's move. Example:
				// ScreenWidth 1920, width 1000, 3 pages give a threshold of 460; once the
				// rightmost page's right edge is inside the screen, the leftmost page jumps 3000
				// right and goes to the snake's end.
				if (scrollPage.id == scrollGroup.pageSnake[count - 1].id && this.tempPosVec3.x < this.ScreenWidth / 2f - scrollGroup.width / 2f)
				{
					ScrollPage wrappedPage = scrollGroup.pageSnake[0];
					wrappedPage.trans.localPosition = wrappedPage.trans.localPosition + new Vector3(scrollGroup.width * count, 0f, 0f);
					if (scrollGroup.newXCalMethod)
					{
						// Shifts the wrapped page's initPos too, so the absolute formula keeps it
						// at its new place; index is used as its slot in pages.
						scrollGroup.pages[leftmostPage.index].initPos.x = scrollGroup.pages[leftmostPage.index].initPos.x + scrollGroup.width * count;
					}
					scrollGroup.pageSnake.RemoveAt(0);
					scrollGroup.pageSnake.Add(wrappedPage);
				}
				else if (scrollPage.id == scrollGroup.pageSnake[0].id && this.tempPosVec3.x > -this.ScreenWidth / 2f + scrollGroup.width / 2f)
				{
					ScrollPage wrappedPage = scrollGroup.pageSnake[count - 1];
					wrappedPage.trans.localPosition = wrappedPage.trans.localPosition - new Vector3(scrollGroup.width * count, 0f, 0f);
					if (scrollGroup.newXCalMethod)
					{
						scrollGroup.pages[rightmostPage.index].initPos.x = scrollGroup.pages[rightmostPage.index].initPos.x - scrollGroup.width * count;
					}
					scrollGroup.pageSnake.RemoveAt(count - 1);
					scrollGroup.pageSnake.Insert(0, wrappedPage);
				}
				if (scrollGroup.autoScroll)
				{
					this.tempPosVec3.x = this.tempPosVec3.x + deltaTime * scrollGroup.speedX;
					this.tempPosVec3.y = this.tempPosVec3.y + deltaTime * scrollGroup.speedY;
				}
				else
				{
					if (scrollGroup.newXCalMethod)
					{
						float camOffsetX = this.camTrans.position.x - this.initCameraX;
						// Absolute mode: example, initPos.x 100, camera 50 right of initCameraX
						// and speedX 0.5 give x 75.
						this.tempPosVec3.x = scrollPage.initPos.x - camOffsetX * scrollGroup.speedX;
					}
					else
					{
						this.tempPosVec3.x = this.tempPosVec3.x + camDeltaX * scrollGroup.speedX;
					}
					if (scrollGroup.newYCalMethod)
					{
						float camOffsetY = this.camTrans.position.y - this.initCameraY;
						this.tempPosVec3.y = scrollPage.initPos.y - camOffsetY * scrollGroup.speedY;
					}
					else
					{
						this.tempPosVec3.y = this.tempPosVec3.y + camDeltaY * scrollGroup.speedY;
					}
				}
				// Vertical clamping applies only when both limit transforms are set, and uses
				// their local y values.
				if (scrollGroup.UpLimitTrans != null && scrollGroup.DownLimitTrnas != null)
				{
					if (this.tempPosVec3.y > scrollGroup.UpLimitTrans.localPosition.y)
					{
						this.tempPosVec3.y = scrollGroup.UpLimitTrans.localPosition.y;
					}
					if (this.tempPosVec3.y < scrollGroup.DownLimitTrnas.localPosition.y)
					{
						this.tempPosVec3.y = scrollGroup.DownLimitTrnas.localPosition.y;
					}
				}
				trans.localPosition = this.tempPosVec3;
			}
		}
		// Stored last so the next frame's delta measures only the movement since this frame.
		this.lastCamPosX = this.camTrans.position.x;
		this.lastCamPosY = this.camTrans.position.y;
	}

	public void OnEntertBlock(ILevelBlock block)
	{
	}

	public void OnLeaveBlock(ILevelBlock block)
	{
	}

	public virtual void OnPickingTime(float time)
	{
	}

	public List<ScrollPage> pageList;

	public float ScreenWidth;

	public float ScreenHeight;

	public List<ScrollGroup> groups;

	public MultiScroller currScroller;

	public ScrollerAnchor currAnchor;

	public Transform camTrans;

	public bool scrollInEditor;

	[HideInInspector]
	public int selGameSection;

	private bool isEnable = true;

	private static MultiScrollerMgr _instance;

	private bool reseting;

	/// <summary>
	/// Camera baseline for the absolute x and y formulas, set by ReCalInitPos and LoadAnchor.
	/// </summary>
	private float initCameraX;

	private float initCameraY;

	/// <summary>
	/// Scratch vector reused for each page's position in Update.
	/// </summary>
	private Vector3 tempPosVec3;

	private float lastCamPosX;

	private float lastCamPosY;
}
