/*
 * Door-trigger target that invokes its assigned UnityEvent on every activation, whatever the
 * index.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.Events;

public class TriggerableEvent : MonoBehaviour, IDoorTriggerable {
	public UnityEvent events;

	public void OnActive(int index)
	{
		events.Invoke();
	}
}
