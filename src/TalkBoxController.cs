/*
 * Shared engine for talk boxes, advanced by OnUpdate(dt). Subclasses fill in Start and
 * ShowNextPage. The state goes from EMPTY to TRANSITING while text fades, to WAITING while
 * waitTimer counts up to waitTime, and to WAITING_FOR_INPUT, where the subclass's CheckInput runs.
 * FadeOutToContinue takes it round again for each sentence. When the stream runs out,
 * OnAllMessageFinished either hands the sequence's choices to a Self box through talkr or closes
 * the box and calls done. ProcessSentenceEvent runs the scripted events attached to sentences at
 * start, end and focus.
 */
using UnityEngine;
using PELTARO;
using System.Collections.Generic;
using DG.Tweening;

public class TalkBoxController : ITalkBoxController
{
    protected Talkr talkr;
    protected MessageStream ms;
    protected TalkBox box;
    protected Sentence currSentence;
    protected TalkBox.TalkboxType talkboxType;
    protected GameObject targetGo;
    protected float waitTimer;
    protected float fadeoutTime;


    protected BoxControlState state;
    protected float waitTime = 2f;
    /// <summary>
    /// Callback for the current talk; Start runs any one left over before replacing it, and the
    /// close and clear paths null it after the call so it runs once.
    /// </summary>
    protected System.Action done;
    protected bool actionButtonPressed;
    protected bool needInput;
    protected bool localized;
    private bool isLast;

    public TalkBoxController(TalkBox.TalkboxType type)
    {
        talkr = Talkr.instance;
        talkboxType = type;
        this.state = BoxControlState.EMPTY;
    }

    public BoxControlState GetState()
    {
        return this.state;
    }

    public virtual void Start(MessageStream ms, System.Action doneCallback = null, GameObject target = null, bool enableLocalized = false)
    {
        // A previous talk that never finished still gets its done callback before the new stream
        // replaces it.
        if(done != null)
        {
            done();
        }
        this.ms = ms;
        this.done = doneCallback;
        this.targetGo = target;
        this.localized = enableLocalized;
    }

    protected virtual bool ShowNextPage()
    {
        return true;
    }

    public void SetWaitTime(float time)
    {
        this.waitTime = time;
    }

    /// <summary>
    /// Returns false once the stream is exhausted, which tells FadeOutToContinue not to fade text
    /// back in.
    /// </summary>
    public bool OnPerMessageFinished()
    {
        return ShowNextPage();
    }

    public void OnAllMessageFinished()
    {
        
        this.state = BoxControlState.FINISHED;
        ConversationSeq seq = ms.CurrSeq;
        // With choices this box stays open in FINISHED; only the no-choice path closes it and
        // returns to EMPTY after the fade.
        if(seq.choices != null)
        {
            talkr.StartTalk(TalkBox.TalkboxType.Self, seq.choices, null, targetGo);
        }
        else
        {
            box.CloseBox(this.fadeoutTime, () => {
                if(done != null)
                {
                    done();
                    done = null;
                }
                StopInput();
                this.state = BoxControlState.EMPTY;
            });
        }
        
        needInput = false;
         
    }

    protected virtual void StartInput()
    {

    }
    protected virtual void StopInput()
    {

    }

    /// <summary>
    /// Runs scripted events in list order; the parameter keys each type reads must be present and
    /// of the cast type (numbers of any numeric type), or the cast throws.
    /// </summary>
    protected void ProcessSentenceEvent(ConversationSeq seq,Sentence sentence,List<SentenceEvent> events)
    {
        if (events != null && events.Count > 0)
        {
            foreach (SentenceEvent sentenceEvent in events)
            {
                Dictionary<string, object> param = sentenceEvent.parameters;
                switch (sentenceEvent.eventType)
                {
                    case SentenceEvent.SentenceEventType.PLAYSFX:
                        SoundMgr.Instance.PlaySfx((string)param["name"], System.Convert.ToSingle(param["volume"]), (bool)param["loop"], System.Convert.ToSingle(param["fadeinTime"]), 0);
                        break;
                    case SentenceEvent.SentenceEventType.PLAYMUSIC:
                        SoundMgr.Instance.PlayBgm((string)param["name"], System.Convert.ToSingle(param["volume"]), (bool)param["loop"], 0,0);
                        break;
                    case SentenceEvent.SentenceEventType.ENABLEINPUT:
                        // Input is toggled on the player's GameObject component that implements
                        // IInputEventHandler, not on this box.
                        IInputEventHandler inputHandler = (IInputEventHandler)GameLogicMgr.Instance.playerController.GetGO().GetComponent(typeof(IInputEventHandler));
                        InputMgr.Instance.EnableInput(inputHandler, true);
                        break;
                    case SentenceEvent.SentenceEventType.STOPINPUT:
                        IInputEventHandler inputHandler1 = (IInputEventHandler)GameLogicMgr.Instance.playerController.GetGO().GetComponent(typeof(IInputEventHandler));
                        InputMgr.Instance.EnableInput(inputHandler1, false);
                        break;
                    case SentenceEvent.SentenceEventType.SETNEXT:
                        // Without a target the event does nothing; otherwise the target parameter
                        // goes to SetTalkrId on the target's ITalkrIdSettable component.
                        if(targetGo != null)
                        {
                            ITalkrIdSettable setter = (ITalkrIdSettable)targetGo.GetComponent(typeof(ITalkrIdSettable));
                            string target = (string)param["target"];
                            setter.SetTalkrId(target);
                        }
                        break;
                    case SentenceEvent.SentenceEventType.CHANGEOPTION:
                        // Swaps this sentence's text and end events for those of
                        // contents[targetIndex]. Example: with targetIndex 1, option 0 takes
                        // option 1's text, and confirming it then leads to option 1's target.
                        int index = System.Convert.ToInt32(param["targetIndex"]);
                        bool isDifferent;
                        if(localized)
                        {
                            // In localized mode the comparison uses the localized text; when the
                            // texts match, the swap and the sound are skipped.
                            isDifferent = sentence.content != seq.contents[index].LocalizedContent;
                        }
                        else
                        {
                            isDifferent = sentence.content != seq.contents[index].content;
                        }
                        if (isDifferent)
                        {
                            if (localized)
                            {
                                sentence.content = seq.contents[index].LocalizedContent;
                                sentence.localizedID = seq.contents[index].localizedID;
                                // In localized mode the target entry's content is also overwritten
                                // with the localized text, so both entries hold the same string
                                // afterwards.
                                seq.contents[index].content = sentence.content;
                            }
                            else
                            {
                                sentence.content = seq.contents[index].content;
                            }
                            sentence.sentenceEndEvent = seq.contents[index].sentenceEndEvent;
                            SoundMgr.Instance.PlaySfx("TextChange", 0.5f, false, 0, 0);
                            // The focused slot shrinks to zero over 0.2 seconds while only options
                            // 0 and 1 are re-rendered, then after 0.2 seconds it grows to 1.2; box
                            // must be a SelfTalkbox here.
                            var seqTactic = DOTween.Sequence();
                            seqTactic.AppendCallback(() => {
                                ((SelfTalkbox)box).ScaleSlot(this.box.OptionIndex, new Vector2(0, 0), 0.2f, null);
                                if (localized)
                                {
                                    box.RenderChars(new string[] { seq.contents[0].LocalizedContent, seq.contents[1].LocalizedContent });
                                }
                                else
                                {
                                    box.RenderChars(new string[] { seq.contents[0].content, seq.contents[1].content });
                                }
                                
                            });
                            seqTactic.AppendInterval(0.2f);
                            seqTactic.AppendCallback(() => {
                                ((SelfTalkbox)box).ScaleSlot(this.box.OptionIndex, new Vector2(1.2f, 1.2f), 0.2f, null);
                            });
                        }
                        break;
                    case SentenceEvent.SentenceEventType.ENABLETIPS:
                        bool enableTips = (bool)param["enable"];
                        // A talk without a target has no handler to set.
                        TalkrContrlTipsHandler tipsHandler = targetGo != null ? targetGo.GetComponent<TalkrContrlTipsHandler>() : null;
                        if (tipsHandler != null)
                        {
                            tipsHandler.SetCanDoTipsAction(enableTips);
                        }
                        break;
                    case SentenceEvent.SentenceEventType.SENDMESSAGE:
                        string methodName = (string)param["methodName"];
                        object obj = param["parameters"];
                        if(targetGo != null)
                        {
                            // Unity's SendMessage calls the named method on the target's scripts
                            // with the parameters value.
                            targetGo.SendMessage(methodName, obj);
                        }
                        break;
                    case SentenceEvent.SentenceEventType.CHANGESTATE:
                        string state = (string)param["state"];
                        if(targetGo != null)
                        {
                            // A fixed SendMessage to ChangeActionState carrying the state string.
                            targetGo.SendMessage("ChangeActionState", state);
                        }
                        break;
                    default:
                        break;


                }
            }
        }
    }

    /// <summary>
    /// Common advance step: input stops and the state goes TRANSITING, so OnUpdate pauses while the
    /// text fades to fadeoutEndValue. ShowNextPage then loads the next sentence and sets WAITING,
    /// or ends the talk. Because WAITING is set before the fade-in, the wait is counted during it,
    /// unlike Start, which waits for ShowBox.
    /// </summary>
    protected void FadeOutToContinue()
    {
        StopInput();
        this.state = BoxControlState.TRANSITING;
        box.FadeOutText(currSentence.fadeoutEndValue, this.fadeoutTime, () => {
            if (OnPerMessageFinished())
            {
                StopInput();
                // currSentence is already the new sentence here, so its own fade-in time and start
                // events are used.
                box.FadeInText(currSentence.fadeinTime, () =>
                {
                    ProcessSentenceEvent(ms.CurrSeq, currSentence, currSentence.sentenceStartEvent);
                });
            }
            else
            {
                StopInput();
            }
        });

    }



    protected virtual void CheckInput()
    {
        
    }

    protected virtual void OnSkip()
    {

    }

    public void OnUpdate(float dt)
    {
        if (state == BoxControlState.WAITING)
        {
            this.waitTimer += dt;
            // The action key during WAITING on a sentence that needs input goes to OnSkip, and the
            // end events are not run.
            if (needInput && actionButtonPressed)
            {
                actionButtonPressed = false;
                this.waitTimer = 0;
                OnSkip();
                return;
            }
            // Example: with waitTime 2 and dt 0.5, the timer reaches 2.5 on the fifth frame; end
            // events run, then the box either waits for input or fades on.
            if (waitTimer > waitTime)
            {
                this.waitTimer = 0;
                ProcessSentenceEvent(ms.CurrSeq, currSentence, currSentence.sentenceEndEvent);
                if (needInput)
                {
                    this.state = BoxControlState.WAITING_FOR_INPUT;
                    StartInput();
                }
                else
                {
                    FadeOutToContinue();
                }
            }
        }
        else if (state == BoxControlState.WAITING_FOR_INPUT)
        {
            CheckInput();
        }
    }

    /// <summary>
    /// done runs once, then the caller's callback; then the state returns to EMPTY with no current
    /// sentence and input stops.
    /// </summary>
    public virtual void OnClear(float duration, System.Action callback)
    {
        box.Clear(duration, () => {
            if (done != null)
            {
                done();
                done = null;
            }
            if (callback != null)
            {
                callback();
            }
            this.state = BoxControlState.EMPTY;
            currSentence = null;
            StopInput();
        });
    }
}
