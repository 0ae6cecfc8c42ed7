/*
 * Drives a figure that rises from behind a curtain when the player comes near along x and pulls
 * back when the player moves away. Update runs a state machine. In the hide state it watches the x
 * distance. In the show state it turns the left or right head toward the player. In the moving
 * state it waits while a DOTween move or the ChangeState coroutine sets the next state. The first
 * rise also triggers the curtain animation and sound, shows the hand and enables control tips.
 * Hide takes the figure out of play, and OnReset restores its starting state.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class Stalkr : MonoBehaviour, ILevelItem
{
    public Transform targetTrans;
    public Transform offsetTrans;
    public Transform hideTransform;
    public Transform showPosTransform;
    public float tirggerThreshold;
    public GameObject hand;
    public GameObject leftHead;
    public GameObject rightHead;
    public Animator curtainAnimator;

    bool firstShow = false;

    float offset;
    IPlayerController player;

    //火柴人的物体和transform
    Transform myTrans;

    Transform playerTrans;

    int state = STATE_HIDE;

    const int STATE_HIDE = 1; //还没有升起，做好升起准备
    const int STATE_SHOW = 2; //升起
    const int STATE_MOVING = 0; //移动中

    float orignalXPos; //出生时的坐标位置
    float maxDistance; //到达showpos的最大距离，用来算速度用

    int leftHeadOrder; // left head's order in layer

    bool on = false;

    void Awake()
    {
        myTrans = transform;
        orignalXPos = myTrans.position.x;
        maxDistance = Mathf.Abs(showPosTransform.position.x - targetTrans.position.x);
        offset = Mathf.Abs(showPosTransform.position.x - offsetTrans.position.x);

        // Saved so OnReset can put the left head back to this order after the first rise lifts it
        // to the right head's order.
        leftHeadOrder = leftHead.GetComponent<SpriteRenderer>().sortingOrder;
    }

    void Start()
    {
        // GameLogicMgr must already hold the player controller when Start runs.
        player = GameLogicMgr.Instance.playerController;
        playerTrans = player.GetGO().transform;
        on = true;
        state = STATE_HIDE;
        // Tips stay off until the first rise completes.
        GetComponent<ControlTipsActionHandler>().SetCanDoTipsAction(false);
    }

    IEnumerator ChangeState(int value, float delay)
    {
        yield return new WaitForSeconds(delay);
        state = value;
    }   

	// Update is called once per frame
	void Update () 
    {
        if (on)
        {
            // No case handles STATE_MOVING, so nothing happens here until a move callback or
            // ChangeState sets the next state.
            switch (state)
            {
                case STATE_HIDE:
                     Vector2 offset = playerTrans.position - myTrans.position;
                     float xDistance = Mathf.Abs(offset.x);
                     // Example: with tirggerThreshold 3, the player at x 5 and this object at x 3,
                     // the distance is 2, which is under 3, so it triggers.
                     if (xDistance < tirggerThreshold)
                     {
                         // Switching at once keeps later frames from starting the same move again.
                         state = STATE_MOVING;
                        //上升
                         if (!firstShow)
                         {
                             if (curtainAnimator != null)
                             {
                                 curtainAnimator.SetTrigger("out");
                                 SoundMgr.Instance.PlaySfx("BambooCurtain", 0.5f, false);
                             }
                             myTrans.DOMoveX(showPosTransform.position.x, 0.5f).OnComplete(() =>
                             {
                                 //手出来
                                 hand.gameObject.SetActive(true);
                                 //从curtain下升起
                                 leftHead.GetComponent<SpriteRenderer>().sortingOrder = rightHead.GetComponent<SpriteRenderer>().sortingOrder;
                                 state = STATE_SHOW;
                                 GetComponent<ControlTipsActionHandler>().SetCanDoTipsAction(true);
                                 firstShow = true;
                                 // This offset was captured when the trigger fired, so it is not
                                 // recomputed after the half-second move.
                                 if (offset.x >= 0)
                                 {
                                     leftHead.SetActive(false);
                                     rightHead.SetActive(true);
                                 }
                                 else
                                 {
                                     leftHead.SetActive(true);
                                     rightHead.SetActive(false);
                                 }
                             });
                         }
                         else
                         {
                             if (offset.x >= 0)
                             {
                                 if (!rightHead.activeSelf)
                                 {
                                     leftHead.SetActive(false);
                                     rightHead.SetActive(true);
                                 }
                             }
                             else
                             {
                                 if (!leftHead.activeSelf)
                                 {
                                     leftHead.SetActive(true);
                                     rightHead.SetActive(false);
                                 }
                             }
                             // The value is offsetTrans's x position, not a distance; the figure
                             // moves there over one second.
                             float distance = offsetTrans.position.x;

                             //追逐玩家
                             myTrans.DOMoveX(distance, 1).OnComplete(() =>
                             {

                                 state = STATE_SHOW;
                             });
                         }
                     }
                     break;
                case STATE_SHOW:
                     // Faces the player every frame while shown, and sets both heads each time.
                     Vector2 tempoffset = playerTrans.position - myTrans.position;
                     if (tempoffset.x >= 0)
                     {
                         leftHead.SetActive(false);
                         rightHead.SetActive(true);   
                     }
                     else
                     {
                         leftHead.SetActive(true);
                         rightHead.SetActive(false);
                     }

                     // Reuses xDistance from the hide case, since switch sections share one scope.
                     // It is assigned here before use.
                     xDistance = Mathf.Abs(playerTrans.position.x - myTrans.position.x);
                     if (xDistance >= tirggerThreshold)
                     {
                         state = STATE_MOVING;

                         myTrans.DOMoveX(showPosTransform.position.x, 1);
                         // The one-second delay matches the one-second move, so the hide state
                         // returns once the figure is back at showPos x.
                         StartCoroutine(ChangeState(STATE_HIDE, 1));
                     }
                     break;
            }
        }
	}

    public void Hide()
    {
        // Clearing on stops Update until OnReset. The left head drops to this object's own sorting
        // order.
        on = false;
        GetComponent<ControlTipsActionHandler>().SetCanDoTipsAction(false);
        ControlTipsMgr.Instance.HideTips(GetComponent<ControlTips>(), 0);
        leftHead.GetComponent<SpriteRenderer>().sortingOrder = GetComponent<SpriteRenderer>().sortingOrder;
        rightHead.SetActive(false);
        leftHead.SetActive(false);
        hand.SetActive(false);
        if (curtainAnimator != null)
        {
            curtainAnimator.SetTrigger("hide");
            SoundMgr.Instance.PlaySfx("BambooCurtain_2", 0.5f, false);
        }
        // Moves on both axes to hideTransform, unlike the x-only moves in Update. A move still
        // running is ended first, so its callback cannot show it again.
        myTrans.DOKill();
        myTrans.DOMove(hideTransform.position, 1);

    }

    public void OnReset()
    {
        // A move or state change still pending is ended, so it cannot undo the reset.
        myTrans.DOKill();
        StopAllCoroutines();
        // Only x is restored. Y keeps its current value, including any y change from Hide's move.
        myTrans.position = new Vector2(orignalXPos, myTrans.position.y);
        leftHead.GetComponent<SpriteRenderer>().sortingOrder = leftHeadOrder;
        rightHead.SetActive(false);
        leftHead.SetActive(false);
        if (curtainAnimator != null)
        {
            curtainAnimator.Play("static");
        }
        on = true;
        firstShow = false;
        state = STATE_HIDE;
        hand.SetActive(false);
        GetComponent<ControlTipsActionHandler>().SetCanDoTipsAction(false);
    }
    #region ILevelItem implementation
    /// <summary>
    /// These ILevelItem callbacks do nothing for this object.
    /// </summary>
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
    #endregion
}
