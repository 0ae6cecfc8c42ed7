/*
 * A breakable object. A collider tagged "launcherFire" activates each animateObjs piece, moves it
 * to this object's parent and plays "thronDoorDestroy" on it. Each piece is turned off 0.33 s
 * later, and this object turns off at once. OnReset reactivates only this object.
 */
using UnityEngine;
using DG.Tweening;

public class FireAttackable : MonoBehaviour,ILevelItem {
	public GameObject[] animateObjs;

	public void Attacked() {
	}

	// Use this for initialization
	void Start () {
	
	}

	public void OnReset() {
		gameObject.SetActive(true);
	}

	public void OnPause(bool isPause) {

	}

	/// <summary>
	/// Returns a separate callback per object, so each delayed step turns off its own piece.
	/// </summary>
	DG.Tweening.TweenCallback GenerateDisableCallback(GameObject go) {
		return delegate() {
			go.SetActive(false);
		};
	}

   	void OnTriggerEnter2D(Collider2D other)
    {
		string tag = other.gameObject.tag;
		if(tag == "launcherFire") {
			foreach(GameObject go in animateObjs) {
				go.SetActive(true);
		        go.transform.parent = this.transform.parent;
				go.GetComponent<Animator>().Play("thronDoorDestroy");
				Sequence s = DOTween.Sequence();
				s.AppendInterval(0.33f);
				s.AppendCallback(GenerateDisableCallback(go));
			}
			gameObject.SetActive(false);
		}
    }

	public void OnEntertBlock (ILevelBlock block)
	{

	}

	public void OnLeaveBlock (ILevelBlock block)
	{

	}

	public void OnPickingTime (float time)
	{

	}
}
