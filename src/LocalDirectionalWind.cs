using UnityEngine;
using PELTARO;
/// <summary>
/// Pushes blowable objects in one fixed direction and, while the player is inside, drives an audio
/// wind effect from the player's vertical speed.
/// </summary>
public class LocalDirectionalWind : LocalWind {

	public Vector2 direction = new Vector2(0,1);
    private bool isEnter;

    MeshRenderer[] windRenderers;

	// Use this for initialization
	void Awake () {
        windRenderers = transform.GetComponentsInChildren<MeshRenderer>();
    }
    void Update() {
        if(isEnter)
        {
            var pc = GameLogicMgr.Instance.playerController;
            var velocityY = pc.GetVelocityY();
            // Maps vertical speed onto 0 to 1 across 0 to maxHeroYSpeed: with a maximum of 600, a
            // speed of 300 gives 0.5, and downward speeds give 0.
            var lerp = Mathf.Clamp(Mathf.InverseLerp(0, maxHeroYSpeed, velocityY), 0, 1);
            AudioMixerMgr.instance.FastWindEffect(lerp);
        }
    }

    public override Vector2 GetDir (IBlowable blowable, Vector2 pos)
	{
		// Only the orientation of the field matters; the push strength comes from GetPower.
		return direction.normalized;
	}

	public override void OnReset ()
	{

	}
	
	public override void OnPause (bool isPause)
	{

	}

	public override void OnEnter(Collider2D other)
	{
		base.OnEnter(other);
		if(other.CompareTag("Player"))
        {
            isEnter = true;
        }
	}
	public override void OnExit(Collider2D other)
	{
		base.OnExit(other);
		if(other.CompareTag("Player"))
        {
            isEnter = false;
            // The effect is reset to zero so it does not stay at the last level after the player
            // leaves.
            AudioMixerMgr.instance.FastWindEffect(0);
		}
	}
}
