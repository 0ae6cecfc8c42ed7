/*
 * Tracks which tagged 2D colliders overlap a circle or box around this object each frame, and
 * reports enter, stay and exit events to a registered IPhysicsEventHandler. Update runs the check
 * only after RegisterHandler has supplied a handler. Each check first fills a fixed buffer with
 * overlaps. _FireExit then compares the tracked table against that buffer to send stay or exit,
 * and new tagged overlaps are added and sent enter. For solid colliders, the enter call also
 * carries a contact normal built from short casts in four directions.
 */
using System.Collections;
using UnityEngine;

public class PlayerCollisionChecker : MonoBehaviour
{
    public enum Shape { circle, box };

    public float radius;
    public Vector2 size;
    public Vector2 offset;
    public Shape shape;
    public string[] receiveTags;
    public bool debug;
    public Color debugColor = Color.blue;

    private Transform myTrans;

    /// <summary>
    /// Top-left and bottom-right corners of the box relative to the object, set once in Awake. For
    /// example, offset (0,0) and size (2,1) give (-1,0.5) and (1,-0.5). Later changes to offset or
    /// size do not move them.
    /// </summary>
    private Vector2 boxPoint1;
    private Vector2 boxPoint2;

    private IPhysicsEventHandler handler;

    /// <summary>
    /// Overlap results land here, so only the first 10 colliders found are seen. A tracked collider
    /// that falls outside them counts as exited.
    /// </summary>
    private Collider2D[] colliders = new Collider2D[10];
    /// <summary>
    /// Colliders currently inside the shape, keyed and valued by the collider itself, so looking up
    /// an absent key yields null.
    /// </summary>
    private Hashtable currColliderTable = new Hashtable();

    private Vector2 right = Vector2.right;
    private Vector2 left = -Vector2.right;
    private Vector2 up = Vector2.up;
    private Vector2 down = -Vector2.up;

    public void RegisterHandler(IPhysicsEventHandler impl)
    {
        handler = impl;
    }

    void Awake()
    {
        myTrans = transform;
        boxPoint1 = new Vector2(offset.x - size.x/2, offset.y + size.y/2);
        boxPoint2 = new Vector2(offset.x + size.x/2, offset.y - size.y/2);
    }

    private bool CanReceive(Collider2D collider)
    {
        foreach (string tag in receiveTags)
        {
            if (collider.gameObject.CompareTag(tag))
            {
                return true;
            }
        }
        return false;
    }

    private void _FireExit(Collider2D[] colliders, int length)
    {
        // Entries are copied first because the loop removes from the table while walking it.
        DictionaryEntry[] items = new DictionaryEntry[currColliderTable.Count];
        currColliderTable.CopyTo(items, 0);

        foreach (DictionaryEntry item in items)
        {
            Collider2D itemCollider = (Collider2D)item.Key;

            bool stillOverlaps = false;
            // Stay is sent once per buffer slot holding this collider. Stay begins the frame after
            // enter, since enter runs after this method.
            for (int i = 0; i != length; i++)
            {
                if (colliders[i] != itemCollider)
                {
                    continue;
                }
                stillOverlaps = true;
                if (itemCollider.isTrigger)
                {
                    handler._OnTriggerStay(itemCollider);
                }
                else
                {
                    handler._OnCollisionStay(itemCollider);
                }
            }

            if (!stillOverlaps)
            {
                // A destroyed collider compares equal to null under Unity's overload and is
                // dropped without an exit event.
                if (itemCollider == null)
                {
                    currColliderTable.Remove(itemCollider);
                    continue;
                }
                if (itemCollider.isTrigger)
                {
                    handler._OnTriggerExit(itemCollider);
                }
                else
                {
                    handler._OnCollisionExit(itemCollider);
                }
                currColliderTable.Remove(itemCollider);
            }
        }
    }

    /// <summary>
    /// Casts the shape one unit along dir. If the given collider is among the hits, adds the normal
    /// of its first hit to normal and returns true.
    /// </summary>
    private bool IsHitCollider(Vector2 dir, Collider2D collider, ref Vector2 normal)
    {
        Vector2 center = myTrans.position;
        if (shape == Shape.box)
        {
            RaycastHit2D[] hits = Physics2D.BoxCastAll(center + offset, size, 0, dir, 1);
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider != collider)
                {
                    continue;
                }
                normal += hit.normal;
                return true;
            }
        }
        else if (shape == Shape.circle)
        {
            RaycastHit2D[] hits = Physics2D.CircleCastAll(center + offset, radius, dir, 1);
            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider != collider)
                {
                    continue;
                }
                normal += hit.normal;
                return true;
            }
        }
        return false;
    }

    private void _CheckCollison()
    {
        Vector2 center = myTrans.position;
        int length = 0;

        if (shape == Shape.circle)
        {
            length = Physics2D.OverlapCircleNonAlloc(center + offset, radius, colliders);
        }
        else if (shape == Shape.box)
        {
            length = Physics2D.OverlapAreaNonAlloc(center + boxPoint1, center + boxPoint2, colliders);
        }

        _FireExit(colliders, length);

        for (int i = 0; i != length; i++)
        {
            Collider2D collider = colliders[i];
            // Already tracked colliders were handled by _FireExit.
            if (currColliderTable[collider] != null)
            {
                continue;
            }
            // Colliders without one of receiveTags are ignored and never tracked.
            if (!CanReceive(collider))
            {
                continue;
            }

            currColliderTable.Add(collider, collider);
            if (!collider.isTrigger)
            {
                // Normals from the four casts are summed, then normalized. Hits from the right
                // (-1,0) and below (0,1) give about (-0.71,0.71); with no hits the vector stays
                // zero.
                Vector2 normal = Vector2.zero;

                IsHitCollider(right, collider, ref normal);
                IsHitCollider(left, collider, ref normal);
                IsHitCollider(up, collider, ref normal);
                IsHitCollider(down, collider, ref normal);
                normal.Normalize();

                bool result = handler._OnCollisionEnter(collider, normal);
                // A false result untracks the collider, so enter is tried again next frame.
                if (!result)
                {
                    currColliderTable.Remove(collider);
                }
                continue;
            }

            handler._OnTriggerEnter(collider);
        }
    }

    void Update()
    {
        if (handler == null)
        {
            return;
        }

        _CheckCollison();
    }

    void OnGUI()
    {
        if (!debug)
        {
            return;
        }

        Vector2 center = myTrans.position;
        Vector2 pos = center + offset;
        pos = Camera.main.WorldToViewportPoint(pos);
        // GUI coordinates start at the top of the screen, so the viewport y is flipped.
        pos.y = 1f - pos.y;
        // Drawn sizes are in pixels at a 1920-wide screen. At 960 wide the scale is 0.5, so a
        // size.x of 100 draws 50 pixels.
        float scale = Screen.width/1920f;
        Vector2 point = new Vector2(Screen.width*pos.x, Screen.height*pos.y);

        if (shape == Shape.box)
        {
            Vector2 point1 = new Vector2(point.x - size.x*scale/2, point.y + size.y*scale/2);
            Vector2 point2 = new Vector2(point.x + size.x*scale/2, point.y + size.y*scale/2);
            Vector2 point3 = new Vector2(point.x + size.x*scale/2, point.y - size.y*scale/2);
            Vector2 point4 = new Vector2(point.x - size.x*scale/2, point.y - size.y*scale/2);

            Drawing.DrawLine(point1, point2, debugColor, 2, false);
            Drawing.DrawLine(point2, point3, debugColor, 2, false);
            Drawing.DrawLine(point3, point4, debugColor, 2, false);
            Drawing.DrawLine(point4, point1, debugColor, 2, false);
        }
        else if (shape == Shape.circle)
        {
            Drawing.DrawCircle(point, (int) (radius*scale), debugColor, 2, 10);
        }
    }
}
