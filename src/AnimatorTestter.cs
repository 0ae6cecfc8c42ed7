/*
 * Drives the Animator each frame: it feeds the inspector speed into "speedX" and fires the "jump"
 * trigger when J is pressed.
 */
using UnityEngine;

public class AnimatorTestter : MonoBehaviour
{
    public float speed;
    private Animator animator;
	
	void Awake ()
    {
        animator = GetComponent<Animator>();
	}
	
	void Start ()
    {
	
	}
	
	void Update ()
    {
        animator.SetFloat("speedX", speed);

        if (Input.GetKeyDown(KeyCode.J))
        {
            int type = Random.Range(1, 5);
            animator.SetTrigger("jump");
        }
	}
}
