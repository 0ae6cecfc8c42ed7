/*
 * Control-tip handler that starts a talk on its object's ITalkable when the tip action succeeds.
 * It is allowed only while the Other talk box is empty. The id picks the talk and can be set
 * through ITalkrIdSettable.
 */
using UnityEngine;
using PELTARO;


public interface ITalkrIdSettable
{
	void SetTalkrId(string id);
}

public class TalkrContrlTipsHandler : ControlTipsActionHandler, ITalkrIdSettable
{
	public string id;
	public TalkableType type;

	private ITalkable talkable;

	protected override void Awake() {
		base.Awake();
		talkable = this.GetComponent(typeof(ITalkable)) as ITalkable;
	}

	public override bool CanDoTipsAction()
	{
		bool ret = base.CanDoTipsAction();
		bool canTalk;

		canTalk = Talkr.instance.CanTalk(TalkBox.TalkboxType.Other);
		return (ret && canTalk);
	}

	public override bool DoTipsAction()
	{
		if (base.DoTipsAction())
		{
			// A type other than these two still returns true without starting a talk.
			if (type == TalkableType.StoryTalk)
			{
				talkable.StoryTalk(id);
			}
			else if (type == TalkableType.Talk) {
				talkable.Talk(id);
			}

			return true;
		}

		return false;
    }

	public void SetTalkrId(string id) {
		this.id = id;
	}
}
