/*
 * Shows lines spoken by others, one sentence at a time from a MessageStream. Start and
 * ShowNextPage render the current sentence and copy its wait and fade times. The base OnUpdate
 * then counts the wait and either fades straight on, or enters WAITING_FOR_INPUT, where CheckInput
 * here advances on the J key. When the shown sentence is the last of a sequence that has choices,
 * triggerInput is armed and the box also advances by itself after about one second. Key handling
 * is turned on with InputMgr in StartInput and off in StopInput and in the constructor.
 */
using UnityEngine;
using PELTARO;
using DG.Tweening;

public class BoxControllerOther : TalkBoxController, IInputEventHandler
{
    /// <summary>
    /// Set when the shown sentence is the last of a sequence with choices; while set, CheckInput
    /// advances on its own once tirggerInputTimer passes one second.
    /// </summary>
    private bool triggerInput;
    private float tirggerInputTimer;
    /// <summary>
    /// Registers with InputMgr but leaves itself disabled, so keys are not read until StartInput;
    /// box comes from talkr, which the base constructor sets first.
    /// </summary>
    public BoxControllerOther() : base(TalkBox.TalkboxType.Other)
    {
        InputMgr.Instance.RegisterInputEventHandler(this);
        InputMgr.Instance.EnableInput(this, false);
        box = talkr.otherBox;
    }

    public override void Start(MessageStream ms, System.Action doneCallback = null, GameObject target = null, bool enableLocalized = false)
    {
        base.Start(ms,doneCallback,target, enableLocalized);
        this.state = BoxControlState.TRANSITING;
        // Start uses currSentence without a null check, so the stream must hold at least one
        // sentence.
        this.currSentence = ms.Next();
        if(localized)
        {
            box.RenderChars(new string[] { currSentence.LocalizedContent });
        }
        else
        {
            box.RenderChars(new string[] { currSentence.content });
        }
        this.waitTime = currSentence.showTime;
        this.needInput = currSentence.needInput;
        // A sentence that needs input keeps only a short wait, so the base OnUpdate moves it to
        // WAITING_FOR_INPUT almost at once.
        if (needInput)
        {
            this.waitTime = 0.15f;
        }
        this.fadeoutTime = currSentence.fadeoutTime;
        // The state becomes WAITING only in this callback, so the wait is not counted while the
        // box fades in; start events fire at the same point.
        box.ShowBox(currSentence.fadeinTime, () => {
            this.state = BoxControlState.WAITING;
            ProcessSentenceEvent(ms.CurrSeq, currSentence, currSentence.sentenceStartEvent);
        });
        // The first line may already be the last one before a choice.
        triggerInput = ms.CurrSeq.choices != null && ms.CurrSeq.contents[ms.CurrSeq.contents.Count - 1] == currSentence;
        this.tirggerInputTimer = 0;
    }

    protected override bool ShowNextPage()
    {
        base.ShowNextPage();
        currSentence = ms.Next();
        // A null sentence means the stream is exhausted; returning false tells FadeOutToContinue
        // not to fade text back in.
        if (currSentence != null)
        {
            
            if (localized)
            {
                box.RenderChars(new string[] { currSentence.LocalizedContent });
            }
            else
            {
                box.RenderChars(new string[] { currSentence.content });
            }
            this.waitTime = currSentence.showTime;
            this.needInput = currSentence.needInput;
            if(needInput)
            {
                this.waitTime = 0.1f;
            }
            ConversationSeq seq = ms.CurrSeq;
            // Worked out again for every sentence, so the flag from the previous line does not
            // carry over.
            if(seq.choices != null && seq.contents[seq.contents.Count - 1] == currSentence)
            {
                triggerInput = true;
            }
            else
            {
                triggerInput = false;
            }
            this.fadeoutTime = currSentence.fadeoutTime;
            this.state = BoxControlState.WAITING;
            return true;
        }
        else
        {
            OnAllMessageFinished();
            return false;
        }
    }

    public void KeyDown(KeyCode key)
    {
        // Only J is read; the flag is consumed by CheckInput or by the base OnUpdate.
        if (key == KeyCode.J)
        {
            actionButtonPressed = true;
        }
    }

    public void KeyUp(KeyCode key)
    {
        if (key == KeyCode.J)
        {
            actionButtonPressed = false;
        }
    }

    /// <summary>
    /// Reached from the base OnUpdate when J is down during WAITING on a sentence that needs input;
    /// it drops the rest of the wait and advances.
    /// </summary>
    protected override void OnSkip()
    {
        base.OnSkip();
        FadeOutToContinue();
    }
    protected override void CheckInput()
    {
        // Example: with deltaTime 0.02 the timer passes 1 after about 50 frames in
        // WAITING_FOR_INPUT, and the sentence then fades out as if J were pressed.
        if (triggerInput)
        {
            this.tirggerInputTimer += TimeMgr.instance.deltaTime;
            if(this.tirggerInputTimer > 1)
            {
                this.tirggerInputTimer = 0;
                triggerInput = false;
                FadeOutToContinue();
            }
        }
        if (actionButtonPressed)
        {
            actionButtonPressed = false;
            // Disarms the auto-advance so it cannot start a second FadeOutToContinue for the same
            // sentence.
            if (triggerInput)
            {
                this.tirggerInputTimer = 0;
                triggerInput = false;
            }
            FadeOutToContinue();
        }
    }

    protected override void StartInput()
    {
        base.StartInput();
        InputMgr.Instance.EnableInput(this, true);
    }

    protected override void StopInput()
    {
        base.StopInput();
        InputMgr.Instance.EnableInput(this, false);
    }
}
