/*
 * On touching a collider tagged Land, disables its box collider so it stops triggering, fades out
 * over 0.2 s, then destroys itself.
 */
using PELTARO;
using DG.Tweening;
using UnityEngine;

public class Pillar : MonoBehaviour {

    void OnTriggerEnter2D(Collider2D other) {
        if (other.CompareTag("Land")) {
            Debug.Log("pillar destroy on land!");
            // fade out then destroy
            GetComponent<BoxCollider2D>().enabled = false;
            GetComponent<SpriteRenderer>().DOFade(0, 0.2f).OnComplete(()=> { Destroy(gameObject); });
        }
    }
}
