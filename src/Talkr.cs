/*
 * Singleton that routes talk requests to two box controllers keyed by box type, Other and Self.
 * StartTalk gets a message stream, points it at the named section and hands it to that type's
 * controller. Update ticks every controller with TimeMgr's delta time. The controllers exist only
 * after Start, and indexing a type that is not registered throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Talkr : PELTARO.SingletonMonoBehaviourClassSimple<Talkr> {
	public TalkBox otherBox;
	public TalkBox selfBox;
	public bool localized = false;

	private MessageStreamMgr msMgr;
	private Dictionary<TalkBox.TalkboxType, ITalkBoxController> controllers = new Dictionary<TalkBox.TalkboxType, ITalkBoxController>();

	private void Start () {
		msMgr = MessageStreamMgr.Instance;

		ITalkBoxController controller = new BoxControllerOther();
		controllers.Add(TalkBox.TalkboxType.Other, controller);
		controller = new BoxControllerSelf();
		controllers.Add(TalkBox.TalkboxType.Self, controller);
	}


	public void SetWaitTime(TalkBox.TalkboxType type, float time) {
		controllers[type].SetWaitTime(time);
	}

	public void Reset(TalkBox.TalkboxType type) {
		controllers[type].OnAllMessageFinished();
	}

	public void Clear(TalkBox.TalkboxType type, float duration, Action callback) {
		controllers[type].OnClear(duration, callback);
	}

	public bool CanTalk(TalkBox.TalkboxType type) {
		BoxControlState state = controllers[type].GetState();
		// A box accepts a new talk only when its controller reports EMPTY.
		return state == BoxControlState.EMPTY;
	}

	public bool InTalking() {
		// Talking counts as ongoing while either box is in any state other than EMPTY.
		BoxControlState otherState = controllers[TalkBox.TalkboxType.Other].GetState();
		BoxControlState selfState = controllers[TalkBox.TalkboxType.Self].GetState();
		bool ret = (otherState != BoxControlState.EMPTY || selfState != BoxControlState.EMPTY);

		Debug.Log("[InTalking] ret: " + ret);
		return (otherState != BoxControlState.EMPTY || selfState != BoxControlState.EMPTY);
	}

	public void StartTalk(TalkBox.TalkboxType type, string name, Action doneCallback = null, GameObject target = null) {
		ITalkBoxController controller = controllers[type];
		MessageStream stream = msMgr.GetMessageStream();
		stream.SetSection(name);
		// The localized flag is passed through to the controller for every talk.
		controller.Start(stream, doneCallback, target, localized);
	}

	private void Update() {
		foreach (var c in controllers) {
			// Controllers advance on TimeMgr's delta time, the same clock Lantern uses for its
			// motion.
			c.Value.OnUpdate(PELTARO.SingletonMonoBehaviourClass<TimeMgr>.instance.deltaTime);
		}
	}
}
