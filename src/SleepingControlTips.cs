/*
 * Drives a wake-up scene as a series of key presses. Entering the block registers for input and
 * shows tips after tipsDelay. Each press moves state from 0 toward 3 and locks input until its
 * delay or fade finishes. The third press hides this object, reveals the player, fades text and
 * mask out, hands input to the player and starts play. end then keeps later entries from
 * restarting it.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 睡著時的tips
/// </summary>
public class SleepingControlTips : ControlTips ,IInputEventHandler,ILevelItem{
	
	public float tipsDelay;
	public string overyLayTextID;
	private string overyLayText;

	private bool inputAvailable;
	private bool end;
	//0 = sleeping
	//1 = overlay texting,
	private int state;

	private Animator animator;

	void Awake()
	{
		animator= GetComponent<Animator>();
	}

	// Use this for initialization
	void Start () {
		overyLayText = SmartLocalization.LanguageManager.Instance.GetTextValue(overyLayTextID);
	}

	public void KeyDown(KeyCode key)
	{
		// Any key advances the scene; the key value is never read.
		if(!inputAvailable)
			return;
		else
		{
			if(state == 0)
			{		
				//change control tips anim
				ControlTipsMgr.Instance.HideTips(this,0.1f);			
				//change animation state
				animator.SetTrigger("wakeup");
				//set state
				state = 1;
				inputAvailable = false;

				Sequence seq = DOTween.Sequence();
				seq.AppendInterval(tipsDelay);
				seq.AppendCallback(()=>{
					// Clearing the trigger keeps an unconsumed wakeup from firing a later
					// transition.
					animator.ResetTrigger("wakeup");					

					inputAvailable = true;
					ControlTipsMgr.Instance.ShowTips(this,0.2f);
				});
				
			}else if(state == 1)
			{
				inputAvailable = false;
				//change state
				state = 2;		

				//change animation state
				animator.SetTrigger("wakeup");
				//change control anim		
				ControlTipsMgr.Instance.HideTips(this,0.2f);
				
				//fade in mask and print sleeping text		
				CameraControllerNew.Instance.FadeInMask(1,1,()=>{
					
					animator.ResetTrigger("wakeup");
			
					// Input returns only after the mask fade-in and then the text fade-in have
					// both completed.
					CameraControllerNew.Instance.FadeText(overyLayText,0,1,1,()=>{
						//enable input after overlay
						inputAvailable = true;
					});
				});

			}else if(state == 2)
			{		
				inputAvailable = false;
				//change state
				state = 3;

				// The player reappears with its pawn-down sound blocked; the block is lifted only
				// after the final mask fade-out.
				SoundMgr.Instance.PlaySfx("GetUp",0.5f,false,0,0);

				//show up player
				GameLogicMgr.Instance.playerController.GetGO().SetActive(true);
				((PlayerControllerDemo)GameLogicMgr.Instance.playerController).blockPawnDownSfx = true;

				//set zoom in focus object to null
				base.gameObject.SetActive(false);
				Sequence seq = DOTween.Sequence();
				CameraControllerNew.Instance.SetTargetTrans(null);
				CameraControllerNew.Instance.EnableFollowPlayer(true);
				//假裝角色起床
				seq.AppendInterval(2);

				seq.AppendCallback(()=>{
					//Gameplay fade out tips
					CameraControllerNew.Instance.FadeText(overyLayText,1,0,0.3f,()=>{
						CameraControllerNew.Instance.overlayText.gameObject.SetActive(false);
						
						CameraControllerNew.Instance.FadeOutMask(1,0,()=>{
							// Unregistered here as well as in OnLeaveBlock; state 3 has no branch,
							// so a press before this point does nothing.
							InputMgr.Instance.UnRegisterInputEventHandler(this);	
							//enable player input
							InputMgr.Instance.EnableInput(GameLogicMgr.Instance.playerController,true);
							((PlayerControllerDemo)GameLogicMgr.Instance.playerController).blockPawnDownSfx = false;
							GameLogicMgr.Instance.StartPlay();
							end = true;
						});
					});
				});

			}
		}
	}
	
	public void KeyUp(KeyCode key)
	{

	}

	public void OnReset()
	{

	}
	
	public void OnPause(bool isPause)
	{

	}

	public void OnEntertBlock(ILevelBlock block)
	{
		// Leaving and re-entering the block restarts from state 0 unless the sequence has
		// finished.
		if(end)
			return;

		//set state
		state = 0;
		InputMgr.Instance.RegisterInputEventHandler(this);

		Sequence seq = DOTween.Sequence();
		seq.AppendInterval(tipsDelay);
		seq.AppendCallback(()=>{
			inputAvailable = true;	
			ControlTipsMgr.Instance.ShowTips(this,0.5f);
		});
	}
	
	public void OnLeaveBlock(ILevelBlock block)
	{
		InputMgr.Instance.UnRegisterInputEventHandler(this);
	}

	//extra
	public void OnPickingTime(float time)
	{}



}
