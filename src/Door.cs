/*
 * Moves an object toward a target when a door trigger activates it or when a collider with a
 * listed tag enters its area, and tweens it back on reset. World mode reads moveTarget's live
 * world position. Local mode uses the target's local position cached in Awake. phase records
 * whether the object has been sent out, and it gates the trigger sound.
 */
using UnityEngine;
using DG.Tweening;
using PELTARO;

public class Door : MonoBehaviour, IDoorTriggerable, IArearTriggerable, ILevelItem {
	public enum MoveSpace {
		World = 0,
		Local
	}
	public Transform moveTarget;
	public float needTime;

	int phase = 0;

	public MoveSpace space = MoveSpace.World;

	public string[] targetTags = new string[]{"Player"};

	public float volume;

	Transform myTrans;
	Vector2 originalPos, originalTargetPos;

	public string triggerSfxName = string.Empty;

	void Awake() {
		myTrans = transform;
		// Local mode caches both positions; World mode caches only its own, since the target is
		// read at move time.
		if (space == MoveSpace.World) {
			originalPos = myTrans.position;
		} else if (space == MoveSpace.Local) {
			originalPos = myTrans.localPosition;
			originalTargetPos = moveTarget.localPosition;
		}
	}

	// Use this for initialization
	void Start () {
	}
	public void OnActive(int index){
		// The sound plays only from phase 0, so repeated activations before a completed reset are
		// silent.
		if (phase == 0 && triggerSfxName != string.Empty) {
			SoundMgr.Instance.PlaySfx(triggerSfxName, volume, false);
		}
		phase = 1;
		if (space == MoveSpace.World) {
			myTrans.transform.DOMove(moveTarget.position, needTime);
		} else if (space == MoveSpace.Local) {
			myTrans.transform.DOLocalMove(originalTargetPos, needTime);
		}
	}

	void _Reset () {
		if (space == MoveSpace.World) {
			myTrans.transform.DOMove(originalPos, 0.1f).OnComplete(() => {
				phase = 0;
			});
		} else if (space == MoveSpace.Local) {
			Debug.Log("move to original local!");
			myTrans.transform.DOLocalMove(originalPos, 0.1f).OnComplete(() => {
				phase = 0;
			});
		}
	}

	public void OnReset(){
		// The return starts after 0.5 s, and phase drops to 0 only when that 0.1 s tween finishes,
		// so an activation in between still sees phase 1.
		Invoke("_Reset", 0.5f);
	}


	public void OnPause(bool pasue){
	}

	public void OnEntertBlock(ILevelBlock block){

	}

	public void OnLeaveBlock(ILevelBlock block){

	}

	public void OnPickingTime(float time){

	}

	public void OnAreaTriggerEnter(Collider2D coll) {
		bool canEnter = false;
		// Any single tag match is enough, and an empty targetTags means the area never moves the
		// door.
		foreach (string tag in targetTags) {
			if (coll.CompareTag(tag)) {
				canEnter = true;
			}
		}

		if (canEnter) {
			if (space == MoveSpace.World) {
				// Here phase becomes 1 only when the tween completes, whereas OnActive sets it at
				// once.
				myTrans.transform.DOMove(moveTarget.position, needTime).OnComplete(() => {
					phase = 1;
				});
			} else if (space == MoveSpace.Local) {
				myTrans.transform.DOLocalMove(originalTargetPos, needTime).OnComplete(() => {
					phase = 1;
				});
			}
		}
	}

	public void OnAreaTriggerExit(Collider2D coll) {

	}
}
