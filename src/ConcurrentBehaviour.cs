using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// this class encapsulate a list of boss behaviours which will be executed concurrenlty 
/// </summary>
public class ConcurrentBehaviour : IBossBehaviour {
    /// <summary>
    /// Runs several boss behaviours as one queue entry, passing every call on to each child in list
    /// order.
    /// </summary>
    private List<IBossBehaviour> behaviours;

    public ConcurrentBehaviour(List<IBossBehaviour> list) {
        behaviours = list;
    }

    public void OnEnter(IBossBehaviour prev = null, Dictionary<string, object> parameters = null) {
        foreach(IBossBehaviour behaviour in behaviours) {
            behaviour.OnEnter(prev, parameters);
        }
    }

    public void OnUpdate(float dt) {
        // here we should call update on all child behaviours
        foreach(IBossBehaviour behaviour in behaviours) {
            behaviour.OnUpdate(dt);
        }
    }

    /// <summary>
    /// All children get the same next behaviour on exit.
    /// </summary>
    public void OnExit(IBossBehaviour next = null) {
        foreach (IBossBehaviour behaviour in behaviours) {
            behaviour.OnExit(next);
        }
    }

    /// <summary>
    /// Has no name or GameObject of its own, so callers must handle null from GetGO.
    /// </summary>
    public string GetName() {
        return string.Empty;
    }

    public GameObject GetGO() {
        return null;
    }

    public void SetParameter(string key, object value) { }
    public UnityEngine.Object GetParameter(string key) { return null; }
}
