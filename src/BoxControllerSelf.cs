/*
 * Runs the player's choice box. Start renders every sentence of the current sequence at once as
 * options, and the player moves between them with A and D and confirms with J. An option's focus
 * events run whenever it gains focus; for the first option they run once the box has faded in.
 * Confirming, either in CheckInput or through OnSkip, reads a target id from the chosen option's
 * first end event. It then clears both boxes and starts a new talk in the other box with that id,
 * turning the player controller's input back on when that talk ends. needInput is set true for
 * every sentence, so each one waits for a key.
 */
using UnityEngine;
using PELTARO;
using DG.Tweening;

public class BoxControllerSelf : TalkBoxController, IInputEventHandler
{
    private string[] choices;

    /// <summary>
    /// Set by KeyDown and cleared by KeyUp or by CheckInput after one step, so each set flag moves
    /// the focus by one option.
    /// </summary>
    bool leftPressed;
    bool rightPressed;

    public BoxControllerSelf(): base(TalkBox.TalkboxType.Self)
    {
        InputMgr.Instance.RegisterInputEventHandler(this);
        InputMgr.Instance.EnableInput(this, false);
        box = talkr.selfBox;
    }

    public override void Start(MessageStream ms = null, System.Action doneCallback = null, GameObject target = null, bool enableLocalized = false)
    {
        base.Start(ms, doneCallback, target, enableLocalized);

        this.state = BoxControlState.TRANSITING;
        // currSentence is the first option; it supplies the wait and fade times and the events
        // fired after fade-in.
        this.currSentence = ms.Next();

        // One string per option, in list order, so option i in the box matches contents[i], which
        // ProcessFocusEvent and the confirm path read.
        string[] strs = new string[ms.CurrSeq.contents.Count];
        for(int i = 0; i < strs.Length; i ++)
        {
            if(localized)
            {
                strs[i] = ms.CurrSeq.contents[i].LocalizedContent;
            }
            else
            {
                strs[i] = ms.CurrSeq.contents[i].content;
            }
        }
        box.RenderChars(strs);
        this.waitTime = currSentence.showTime;
        this.needInput = true;
        this.fadeoutTime = currSentence.fadeoutTime;
        // The EnableInput(false) after ShowBox runs immediately, so input stays off during the
        // fade until this callback turns it on.
        box.ShowBox(currSentence.fadeinTime, () => {
            InputMgr.Instance.EnableInput(this, true);
            this.state = BoxControlState.WAITING;
            ProcessSentenceEvent(ms.CurrSeq, currSentence, currSentence.sentenceStartEvent);
            ProcessSentenceEvent(ms.CurrSeq, currSentence, currSentence.sentenceFocusEvent);
        });
        InputMgr.Instance.EnableInput(this, false);
    }

    protected override bool ShowNextPage()
    {
        base.ShowNextPage();
        // Later pages show a single sentence, unlike Start, which lists all options.
        currSentence = ms.Next();
        if (currSentence != null)
        {
            if(localized)
            {
                box.RenderChars(new string[] { currSentence.LocalizedContent });
            }
            else
            {
                box.RenderChars(new string[] { currSentence.content });
            }
            
            this.waitTime = this.currSentence.showTime;
            this.needInput = true;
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
        if (key == KeyCode.J)
        {
            actionButtonPressed = true;
        }
        else if(key == KeyCode.A)
        {
            leftPressed = true;
        }
        else if(key == KeyCode.D)
        {
            rightPressed = true;
        }
    }

    public void KeyUp(KeyCode key)
    {
        if (key == KeyCode.J)
        {
            actionButtonPressed = false;
        }
        else if (key == KeyCode.A)
        {
            leftPressed = false;
        }
        else if (key == KeyCode.D)
        {
            rightPressed = false;
        }
    }

    private void ProcessFocusEvent()
    {
        // Looks up the newly focused option by the box's OptionIndex; the local shadows the field,
        // so a focus move leaves the field currSentence unchanged.
        Sentence currSentence = ms.CurrSeq.contents[this.box.OptionIndex];
        if(currSentence.sentenceFocusEvent != null)
        {
            ProcessSentenceEvent(ms.CurrSeq, currSentence, currSentence.sentenceFocusEvent);
        }
    }

    /// <summary>
    /// Same confirm path as J in CheckInput, reached from the base OnUpdate when J is pressed while
    /// the box is still in WAITING.
    /// </summary>
    protected override void OnSkip()
    {
        base.OnSkip();
        int index = box.OptionIndex;
        ConversationSeq seq = ms.CurrSeq;
        Sentence sentence = seq.contents[index];
        // The chosen option must have at least one end event whose target parameter is a string.
        string target = (string)sentence.sentenceEndEvent[0].parameters["target"];
        // Both boxes fade over 0.1 seconds; the new talk starts only from the Self box's clear
        // callback.
        this.talkr.Clear(TalkBox.TalkboxType.Other, 0.1f, () =>
        {
            InputMgr.Instance.EnableInput(PlayerControllerDemo.Instance, false);
        });
        this.talkr.Clear(TalkBox.TalkboxType.Self, 0.1f, () =>
        {
            InputMgr.Instance.EnableInput(PlayerControllerDemo.Instance, false);
            talkr.StartTalk(TalkBox.TalkboxType.Other, target, () =>
            {
                InputMgr.Instance.EnableInput(PlayerControllerDemo.Instance, true);
            }, targetGo);
        });
        // Input stops at once, so no further move or confirm is read during the fades.
        this.StopInput();
    }

    protected override void CheckInput()
    {
        // Right is checked before left and J, so only one key is handled per frame; any other set
        // flag waits for a later frame.
        if(rightPressed)
        {
            rightPressed = false;
            this.box.MoveToNextText();
            ProcessFocusEvent();
        }
        else if(leftPressed)
        {
            leftPressed = false;
            this.box.MoveToPreviousText();
            ProcessFocusEvent();
        }
        else if (actionButtonPressed)
        {
            actionButtonPressed = false;
            int index = box.OptionIndex;
            ConversationSeq seq = ms.CurrSeq;
            Sentence sentence = seq.contents[index];
            string target = (string)sentence.sentenceEndEvent[0].parameters["target"];
            // Identical to OnSkip's sequence; a change to one should be matched in the other.
            this.talkr.Clear(TalkBox.TalkboxType.Other, 0.1f, () => {
                InputMgr.Instance.EnableInput(PlayerControllerDemo.Instance, false);
            });
            this.talkr.Clear(TalkBox.TalkboxType.Self, 0.1f, () => {
                InputMgr.Instance.EnableInput(PlayerControllerDemo.Instance, false);
                talkr.StartTalk(TalkBox.TalkboxType.Other, target, () =>
                {
                    InputMgr.Instance.EnableInput(PlayerControllerDemo.Instance, true);
                }, targetGo);
            });
            this.StopInput();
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
