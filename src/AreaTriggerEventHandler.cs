/*
 * Invokes the inspector-assigned UnityEvent when a "Player"-tagged collider enters the area,
 * unless disabled; exits do nothing.
 */
using UnityEngine;

public class AreaTriggerEventHandler : MonoBehaviour, IArearTriggerable
{
    public UnityEngine.Events.UnityEvent evt;
    public bool enable = true;

    public void OnAreaTriggerEnter(Collider2D coll)
    {
        // Checked on each entry, so Enable(false) suppresses later entries.
        if (!enable)
            return;

        if (coll.CompareTag("Player"))
        {
            this.evt.Invoke();
        }
    }
      
    public void OnAreaTriggerExit(Collider2D coll)
    {
    }

    public void Enable(bool enable)
    {
        this.enable = enable;
    }
}
