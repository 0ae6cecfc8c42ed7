using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PELTARO;

/// <summary>
/// Boss that runs the front of its behaviour queue each frame after the player enters its area; a
/// TransitTrigger moves it to the next entry.
/// </summary>
public class BossEP1 : MonoBehaviour, ITransitable, IArearTriggerable, ILevelItem {

    public Transform bossRoomTrans;
    public Transform prepareRootTrans;
    public float actionInterval;

    private bool active;

    private int phase;
    private float actionTimer; // timer for adding next action
    private Queue<IBossBehaviour> behaviourQueue = new Queue<IBossBehaviour>();
    private bool needGenerateAction = true;

    private Dictionary<string, object> parameters = new Dictionary<string, object>();

    // behaviour cache map
    private Dictionary<string, IBossBehaviour> behaviourMap = new Dictionary<string, IBossBehaviour>();
    void Start() {
        parameters.Add("playerTrans", GameLogicMgr.Instance.playerControllerGo.transform);
        parameters.Add("bossRoomTrans", bossRoomTrans);
        parameters.Add("cameraTrans", CameraControllerNew.Instance.transform);
        parameters.Add("prepareRootTrans", prepareRootTrans);

        foreach(IBossBehaviour behaviour in transform.GetComponentsInChildren(typeof(IBossBehaviour))) {
            // Behaviours are keyed by GameObject name; GenerateAction expects one named after the
            // pillar class, and a duplicate name throws.
            behaviourMap.Add(behaviour.GetGO().name, behaviour);
        }

        GenerateAction();
    }

    public void OnReset() {
        // if has no behaviours, means the fight is over
        if(behaviourQueue.Count == 0) {
            return;
        }

        IBossBehaviour behaviour = behaviourQueue.Dequeue();
        // Every queued behaviour is exited before a fresh set is built.
        while(behaviour != null) {
            behaviour.OnExit();
            if(behaviourQueue.Count > 0)
                behaviour = behaviourQueue.Dequeue();
            else
                break;
        }
        // The exited clones are destroyed; only the templates in behaviourMap stay.
        foreach(Component clone in transform.GetComponentsInChildren(typeof(IBossBehaviour))) {
            if(!behaviourMap.ContainsValue((IBossBehaviour)clone))
                Destroy(clone.gameObject);
        }
        actionTimer = 0;
        GenerateAction();
    }

    public void OnPause(bool pasue) { }

    /// <summary>
    /// pop out current action, exit it and enter the next one
    /// </summary>
    public void TransitAction() {
        // Only the front entry is updated; after Dequeue the new front is entered, and when
        // nothing is left the queue ends empty.
        if(behaviourQueue.Count > 0) {
            IBossBehaviour prev = behaviourQueue.Dequeue();
            IBossBehaviour next = null; 
            if(behaviourQueue.Count > 0) {
                next = behaviourQueue.Peek();
            }
            prev.OnExit(next);
            // if thats is a end transition 
            if(next != null)
                next.OnEnter(prev, parameters);
        }
    }

    private void ProcessAction() {
        if(behaviourQueue.Count > 0) {
            IBossBehaviour nextBehaviour = behaviourQueue.Peek();
            nextBehaviour.OnUpdate(TimeMgr.instance.deltaTime);
        }
    }

    /// <summary>
    /// the boss will produce 3 different elements. e.g: the pillar, the hand,
    /// </summary>
    private void GenerateAction() {
        // The child behaviour is used as a template and cloned; the template itself never runs.
        IBossBehaviour pillar = behaviourMap[typeof(BossBehaviourEP1PillarAttack).Name];
        IBossBehaviour behaviour = null;

        // create first indepandent behaviour
        behaviour = (IBossBehaviour)GameObject.Instantiate(pillar.GetGO()).GetComponent(typeof(IBossBehaviour));
        behaviour.GetGO().transform.parent = transform;
        behaviourQueue.Enqueue(behaviour);
        // Only the first entry is entered now; the concurrent entry is entered on its transition.
        behaviour.OnEnter(null, parameters);

        List<IBossBehaviour> pillarList = new List<IBossBehaviour>();
        // a concurrent behaviour
        for (int i = 0; i < 3; ++i) {// 3 shots with 1s delay
            behaviour = (IBossBehaviour)GameObject.Instantiate(pillar.GetGO()).GetComponent(typeof(IBossBehaviour));
            behaviour.GetGO().transform.parent = transform;
            // Delays of 0s, 1s and 2s with no interval make three pillars fall one second apart.
            behaviour.SetParameter("delayTime", i * 1f);
            behaviour.SetParameter("attackInterval", 0f);
            pillarList.Add(behaviour);
        }
        ConcurrentBehaviour concurrentPillar = new ConcurrentBehaviour(pillarList);
        behaviourQueue.Enqueue(concurrentPillar);
    }    

    void Update() {
        if (!active) return;

        // update action logic
        ProcessAction();    
    }

    /// <summary>
    /// Trigger battle once player enters the boss area
    /// </summary>
    public void OnAreaTriggerEnter(Collider2D coll) {
        // Only the Player tag starts the fight, and nothing here ever sets active back to false.
        if (coll.CompareTag("Player")) {
            active = true;
        }
    }
    public void OnAreaTriggerExit(Collider2D coll) { }

    public void OnEntertBlock(ILevelBlock block) { }
    public void OnLeaveBlock(ILevelBlock block) { }

    public void OnPickingTime(float time) { }
 
}
