/*
 * Ends the game through GameLogicMgr when a collider tagged Player enters.
 */
using UnityEngine;

public class GameEnd : MonoBehaviour {

    void OnTriggerEnter2D(Collider2D other) {
        string tag = other.gameObject.tag;
        if (tag == "Player") {
            GameLogicMgr.Instance.GameEnd();
        }
    }
}
