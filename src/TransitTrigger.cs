/*
 * Calls the parent's ITransitable.TransitAction when the player enters, then stays off until
 * OnReset re-enables its collider.
 */
using UnityEngine;

/// <summary>
/// on trigger a transitable object
/// </summary>
public class TransitTrigger : MonoBehaviour, ILevelItem
{
    private BoxCollider2D collider;
    private ITransitable transitable;

    private void Awake() {
        collider = GetComponent<BoxCollider2D>();
    }
    void Start () {
        // If the parent has no ITransitable component, transitable stays null and a player
        // entering only disables the collider.
        transitable = (ITransitable)transform.parent.GetComponent(typeof(ITransitable));
    }

    void OnTriggerEnter2D(Collider2D coll) {
        if (coll.CompareTag("Player")) {
            // Disabling the collider first keeps repeated contacts from advancing the parent more
            // than once.
            collider.enabled = false;
            if(transitable != null)
                transitable.TransitAction();
        }
    }

    public void OnReset() {
        collider.enabled = true;
    }

    public void OnPause(bool pause) { }
    public void OnEntertBlock(ILevelBlock block) {}
    public void OnLeaveBlock(ILevelBlock block) {}

    public void OnPickingTime(float time) {}
}
