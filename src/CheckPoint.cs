/*
 * When a collider tagged Player enters, sets the player's respawn point to this object's position.
 */
using UnityEngine;

public class CheckPoint : MonoBehaviour {

    public int index;

    void OnTriggerEnter2D(Collider2D other) {
        string tag = other.gameObject.tag;
        if (tag == "Player") {
            GameLogicMgr.Instance.playerController.SetRespawnPoint(transform.position);
        }
    }
}
