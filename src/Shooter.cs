/*
 * Calls Shoot on the sibling Shootable component about numPerSecond times per second of game time.
 */
using UnityEngine;

public class Shooter : MonoBehaviour
{
    public float numPerSecond;
    private float shootInterval;
    private float shootTimer;

    private Shootable shootable;

    void Awake()
    {
        Component shootableComponent = GetComponent(typeof(Shootable));
        shootable = (Shootable)shootableComponent;
    }

    // Update is called once per frame
    void Update()
    {
        // This is recomputed every frame so changes take effect at once; for example, 4 per second
        // gives 0.25 s.
        shootInterval = 1 / numPerSecond;

        shootTimer += TimeMgr.instance.deltaTime;

        if (shootTimer > shootInterval)
        {
            shootTimer = 0;

            if (shootable != null)
            {
                shootable.Shoot();
            }
        }
    }
}
