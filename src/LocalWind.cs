/*
 * Base wind zone that, on trigger enter and exit, notifies any IBlowable component on the other
 * collider and then calls the OnEnter or OnExit hook. Subclasses override GetDir and the hooks; by
 * default the direction is zero, the power is fixed and the max acceleration is zero.
 */
using UnityEngine;

public class LocalWind : MonoBehaviour,IBlowee,ILevelItem {

	public float power;
	/// <summary>
	/// Colliders with any of these tags are ignored entirely, and neither the blowable nor the hook
	/// is notified.
	/// </summary>
	public string[] filteredTags;
	public float maxHeroYSpeed;
	public float minHeroYSpeed;

	protected virtual void Start () {
	}
	
	public virtual Vector2 GetDir(IBlowable blowable,Vector2 pos) {
		return Vector2.zero;
	}
	
	public virtual float GetPower(IBlowable blowable,Vector2 pos) {
		return power;
	}

	public virtual float GetMaxAccelSqr() {
		return 0;
	}
	
	public virtual void ParserIntegrator(Integrator integrator) {}

	public virtual GameObject GetGO() {
		return gameObject;
	}

	/// <summary>
	/// When a subclass returns true, enter and exit events are ignored.
	/// </summary>
	public virtual bool SelfFilter() {
		return false;
	}

	void OnTriggerEnter2D (Collider2D other) {

		if(SelfFilter())
			return;

		if(filteredTags.Length > 0) {
			foreach(var tag in filteredTags) {
				if(other.CompareTag(tag))
					return;
			}
		}

		var _blowable = other.GetComponent (typeof(IBlowable));
		if (_blowable != null) {
			IBlowable blowable = (IBlowable)_blowable;
			blowable._OnWindEnter(this);
		}

		// The hook runs for every collider that passes the filters, whether or not it is blowable.
		OnEnter(other);
	}

	void OnTriggerExit2D (Collider2D other) {

		if(SelfFilter())
			return;

		if(filteredTags.Length > 0) {
			foreach(var tag in filteredTags) {
				if(other.CompareTag(tag))
					return;
			}
		}

		var _blowable = other.GetComponent (typeof(IBlowable));
		if (_blowable != null) {
			IBlowable blowable = (IBlowable)_blowable;
			blowable._OnWindExit(this);
		}

		OnExit(other);
	}

	public virtual void OnReset() {

	}

	public virtual void OnPause(bool isPause) {
		
	}
	
	public virtual void OnEntertBlock(ILevelBlock block) {
		
	}
	
	public virtual void OnLeaveBlock(ILevelBlock block) {
		
	}
	
	public virtual void OnPickingTime(float time) {
		
	}

	public virtual void OnEnter(Collider2D other) {

	}
	
	public virtual void OnExit(Collider2D other) {
		
	}
}
