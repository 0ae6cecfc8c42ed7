using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using PELTARO;

/// <summary>
/// This is the boss attack action EP1 
/// </summary>
public class BossBehaviourEP1PillarAttack : MonoBehaviour, IBossBehaviour {

    public float attackInterval; // the total time of this interval may larger than this value
    public float beamFromSunTime;
    public float trackingTime; 
    public float warningTime;
    public float dropPillarTime;

    public float delayTime;

    // res
    public GameObject sunBeamPrefab;
    public GameObject notificationPrefab;
    public GameObject pillarPrefab;

    private Transform myTrans;
    private Transform bossRoomTrans;
    private Transform cameraTrans;
    private Transform prepareRootTrans;

    // spawned objects
    private Transform currBeamTrans;
    private Transform currNotificationTrans;
    private Transform currPillarTrans;

    private ObjectPool pool;

    // player transform
    private Transform playerTrans;

    private Vector2 oldPos;

    // about timer
    private float delayTimer; 
    private float generalTimer;

    private bool startWarning;

    // various parameters of boss behaviour
    private int phase;

    void Awake() {
        myTrans = transform;
    }

    public string GetName() {
        return string.Empty;
    }

    public GameObject GetGO() {
        return gameObject;
    }

    public void OnEnter(IBossBehaviour prev = null, Dictionary<string, object> parameters = null) {
        Debug.Log("[Pillar On Enter]");
        // The parameters dictionary must contain these four keys; a null dictionary or a missing
        // key throws here.
        playerTrans = (Transform)parameters["playerTrans"];
        bossRoomTrans = (Transform)parameters["bossRoomTrans"];
        prepareRootTrans = (Transform)parameters["prepareRootTrans"];
        cameraTrans = (Transform)parameters["cameraTrans"];
        pool = ObjectPool.instance;

        // Each instance can wait delayTime before starting, which lets concurrent copies fire one
        // after another.
        delayTimer = delayTime;

        phase = 0;
        startWarning = false;
    }

    /// <summary>
    /// this will let notification follow player from top,but not move below bossroom 
    /// </summary>
     void GenerateNotification() {
        Debug.Log("[GenerateNotification]");
        GameObject obj = GameObject.Instantiate(notificationPrefab);
        obj.transform.parent = cameraTrans;
        Vector2 playerPosInCamera = (Vector2)cameraTrans.InverseTransformPoint(playerTrans.position);        
        Debug.Log("playerPosInCamera" + playerPosInCamera);

        // 540 is the vertical offset from the camera centre used as the top edge, so the marker
        // hangs from there.
        playerPosInCamera.y = 540f;
        obj.transform.localPosition = playerPosInCamera;
        currNotificationTrans = obj.transform;

        // tween
        obj.transform.localScale = new Vector2(0,0);

        // The Y scale of -1000 stretches the marker downward from the top edge.
        obj.transform.DOScale(new Vector2(1, -1000), trackingTime * 0.5f);
    }

    void DropPillar() {
        GameObject pillar = GameObject.Instantiate(pillarPrefab);
        // The pillar is parented only to set its position, then detached so it does not move with
        // the camera.
        pillar.transform.parent = cameraTrans;
        Vector3 pos = oldPos;
        pillar.transform.position = pos;
        pillar.transform.parent = null;

        // tween
        Sequence mySequence = DOTween.Sequence();

        mySequence.Append(pillar.transform.DOScaleY(300, 0.5f).OnUpdate(() =>
        {
            Vector2 cameraPos = cameraTrans.position;
            // While it grows, the pillar stays pinned 540 above the camera so it reaches down from
            // the top of the view.
            pillar.transform.position = new Vector2(pillar.transform.position.x, cameraPos.y + 540f);
        }));

        mySequence.AppendCallback(() =>  {
            // The collider is turned off before the fade, so the faded pillar cannot hit anything.
            pillar.GetComponent<BoxCollider2D>().enabled = false;
        });
        mySequence.Append(pillar.GetComponent<SpriteRenderer>().DOFade(0, 0.1f));

        mySequence.AppendInterval(dropPillarTime);

        mySequence.AppendCallback(()=>
        {
            if (pillar != null)
                Destroy(pillar);
        });

        currPillarTrans = pillar.transform;
    }

    /// <summary>
    /// the attack is against position of player at this moment//give some random correction 
    /// </summary>
    void ShootSunBeam() {
        Debug.Log("[ShootSunBeam]");
        GameObject obj = GameObject.Instantiate(sunBeamPrefab);
        obj.transform.parent = cameraTrans;
        Vector2 sunTransPos = prepareRootTrans.position;
        obj.transform.position = sunTransPos;

        // tween
        Vector2 dir = playerTrans.position - prepareRootTrans.position;
        // A random horizontal jitter of ±10 makes the aim less exact.
        dir.x += UnityEngine.Random.Range(-10f, 10f);

        // The beam travels a fixed 1000 units along the direction, whatever the distance to the
        // player.
        Vector2 dest = sunTransPos + 1000f * dir.normalized;
        obj.transform.DOMove(dest, beamFromSunTime).OnComplete(()=> { 
            Destroy(obj);
        });
        // should direction be the target divide by height? wont it change when bean is moving
        currBeamTrans = obj.transform;
    }

    /// <summary>
    /// we may consider make generateaction a coroutine: IEnumerator, doing so we can use yield to write anything
    /// </summary>
    public void OnUpdate(float dt) {

        // The delay counts down only once per OnEnter; later cycles start straight at phase 0.
        if(delayTimer > 0) {
            delayTimer -= TimeMgr.instance.deltaTime;
            return;
        }

        // Cycle: interval, beam, tracking, warning, drop, wait; then back to phase 0.
        switch (phase) {
            case 0:// this is the interval between 2 continuous pillar drop
                generalTimer += TimeMgr.instance.deltaTime;
                if (generalTimer > attackInterval) {
                    generalTimer = 0;
                    phase = 1;
                    ShootSunBeam();
                }
                break;
            case 1:// this is the time between sunbeam glides from the sun to the player
                generalTimer += TimeMgr.instance.deltaTime;
                if (generalTimer > beamFromSunTime) {
                    generalTimer = 0;
                    phase = 2;
                    GenerateNotification();
                }
                break;
            case 2:// calculate the target position (a horizontal line) and keep player away from it in this period
                generalTimer += TimeMgr.instance.deltaTime;
                // just after start draw notification, begin do shake shake, 0.5s warning time 1 time
                if (generalTimer > trackingTime * 0.5 && !startWarning) {
                    startWarning = true;
                    // The shake runs for the second half of tracking plus the warning plus 0.5s,
                    // so it outlasts the pillar drop by about 0.5s before the marker is destroyed.
                    currNotificationTrans.DOShakeScale(trackingTime * 0.5f + warningTime + 0.5f, 4f, 20, 90).OnUpdate(
                        ()=>
                        {
                            Vector2 cameraPos = cameraTrans.position;
                            currNotificationTrans.position = new Vector2(currNotificationTrans.position.x, cameraPos.y + 540f);
                        }
                    ).OnComplete(()=> {
                        GameObject.Destroy(currNotificationTrans.gameObject);
                        this.startWarning = false;
                    });
                }

                if (generalTimer > trackingTime) {
                    generalTimer = 0;
                    phase = 3;
                    // stop in the final position for warning time, after that pillar drops
                    currNotificationTrans.parent = null;
                    oldPos = currNotificationTrans.position;
                }
                else {
                    Vector2 pos = playerTrans.position;
                    // While tracking, only the X position follows the player.
                    pos.y = currNotificationTrans.position.y;// hold the notification

                    currNotificationTrans.position = pos;
                }
                break;
            case 3:// drop pillar, after drop pillar the notification should destroy                
                generalTimer += TimeMgr.instance.deltaTime;
                if (generalTimer > warningTime) {
                    phase = 4;
                    generalTimer = 0;
                    DropPillar();
                }
                break;
            case 4:// wait to repeat
                generalTimer += TimeMgr.instance.deltaTime;
                if(generalTimer > dropPillarTime + 0.5f) {
                    phase = 0;
                    generalTimer = 0;
                }
                break;
            default:
                break;
        }        
    }

    public void OnExit(IBossBehaviour next = null) {
        Debug.Log("[Pillar On Exit]");
        phase = 0;
        if (currNotificationTrans != null)
            Destroy(currNotificationTrans.gameObject);
        if (currBeamTrans != null)
            Destroy(currBeamTrans.gameObject);
        if (currPillarTrans != null)
            Destroy(currPillarTrans.gameObject);
    }

    /// <summary>
    /// Values are unboxed as float, so passing a double or an int throws an invalid cast.
    /// </summary>
    public void SetParameter(string key, object value) {
        if(key == "attackInterval") {
            attackInterval = (float)value;
        }
        else if(key == "delayTime") {
            delayTime = (float)value;
        }
    }

    public UnityEngine.Object GetParameter(string key) { return null; }
}
