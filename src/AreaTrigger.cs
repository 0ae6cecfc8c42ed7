/*
 * Forwards 2D trigger enter and exit events on this object's collider to each target object that
 * has an IArearTriggerable component.
 */
using UnityEngine;

// can trigger IArearTriggerable 
public class AreaTrigger : MonoBehaviour {

    public GameObject[] targets; 

    void OnTriggerEnter2D(Collider2D other) {
        if (targets.Length > 0) {
            foreach (GameObject go in targets) {
                // Targets without an IArearTriggerable component are skipped, and the entering
                // collider is passed on unchanged.
                IArearTriggerable to = (IArearTriggerable)go.GetComponent(typeof(IArearTriggerable));
                if (to != null)
                    to.OnAreaTriggerEnter(other);
            }
        }
    }

    void OnTriggerExit2D(Collider2D other) {
        if (targets.Length > 0) {
            foreach (GameObject go in targets) {
                IArearTriggerable to = (IArearTriggerable)go.GetComponent(typeof(IArearTriggerable));
                if (to != null)
                    to.OnAreaTriggerExit(other);
            }
        }
    }
}
