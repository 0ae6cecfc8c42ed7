/*
 * Base for objects linked into a chain of targets, where each object points to a next one. Its
 * overridable hooks default to doing nothing or to fixed answers: true for Action and Available,
 * false for the Y-speed and gravity checks, and futureTime. Each unpaused frame it turns an
 * optional notification sprite toward the next target.
 */
using UnityEngine;
using DG.Tweening;

[SerializeField]
public class Attackable : MonoBehaviour {
	public Attackable next;
	public float futureTime = 0.13333334F;
	public int index;
	public float overrideVelY = 0.0f;
	public float gravityFactor = 1;
	public float horizenalAccelFactor = 1;

    public bool needNextNotification = false;
    public SpriteRenderer nextNotificationSprite;
    public float nextNotificationRadius;

    protected Tween attackerJumpTween = null;
	protected Attackable[] _next;

	protected virtual void Start() {
		// Next() returns this one-element array built at Start, so a later change to next is not
		// reflected, and a null next gives an array holding null.
		_next = new Attackable[] {next};
	}

	virtual public bool IsFixYSpeed(Attackable next) {
		return false;
	}

	virtual public float GetFutureTime(Attackable next) {
		return futureTime;
	}

	virtual public void PlayAnimationAfterTime(string name, float time) {

	}

	virtual public void SetJumpTween(Tween tween) {
		attackerJumpTween = tween;
	}
	
	virtual public bool Action(Attackable next) {
		return true;
	}

	virtual public bool Available() {
		return true;
	}

	virtual public void React(Vector2 dir, float delay = 0) {

	}

	virtual public Attackable[] Next() {
		return _next;
	}

	virtual public bool AffectGravity() {
		return false;
	}

    virtual public void Update()
    {
        if (GameLogicMgr.Instance.IsPause())
        {
            return;
        }

        if (next != null && nextNotificationSprite != null)
        {
            // The sprite is reset to the object's centre and rotated so its x axis faces the next
            // target. Translate then moves it along that rotated axis by twice the radius, so a
            // radius of 1 puts it 2 units toward the target.
            Vector2 dir = next.transform.position - this.transform.position;
            nextNotificationSprite.transform.localPosition = Vector2.zero;
            nextNotificationSprite.transform.rotation = Quaternion.FromToRotation(Vector2.right, dir);
            nextNotificationSprite.transform.Translate(nextNotificationRadius * 2, 0, 0);
        }
    }

	public virtual void OnPickingTime(float time){
		
	}
}
