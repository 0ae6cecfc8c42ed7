/*
 * Keeps a sprite flush against neighbouring sprites while it is moved in the editor, and takes
 * itself away once the game runs. In edit mode, Awake adds a 2D collider and rigidbody if they are
 * missing and remembers which ones it added; in play mode it destroys those and then this
 * component. Each Update refreshes mySprite and casts rays from the sprite's corners through
 * Collide. The first hit on another sprite calls RePosition, which moves this object against the
 * nearest side of that sprite.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(SpriteRenderer))]
public class MouseDragSnapper : MonoBehaviour {

    /// <summary>
    /// Set true by edit-mode Awake when it had to add the component; in play mode it decides
    /// whether the component is destroyed.
    /// </summary>
    public bool removeRigidbody;
    public bool removeCollider;

    private SpriteRenderer mySprite;

    void Awake()
    {
        // In play mode the helper components are removed first, then this script, so no snapping
        // happens during play.
        if (Application.isPlaying)
        {
            if (removeRigidbody)
                Destroy(GetComponent<Rigidbody2D>());
            if (removeCollider)
                Destroy(GetComponent<Collider2D>());
            Destroy(this);
        }
        else
        {
            // Only missing components are added, and their flags are set, so components the object
            // already had are never destroyed later.
            Collider2D col = gameObject.GetComponent<Collider2D>();
            if (col == null)
            {
                removeCollider = true;
                gameObject.AddComponent<BoxCollider2D>();
            }

            Rigidbody2D rbody = gameObject.GetComponent<Rigidbody2D>();
            if(rbody == null)
            {
                removeRigidbody = true;
                gameObject.AddComponent<Rigidbody2D>();
            }
        }
    }


    /// <summary>
    /// Expects dir to be a unit vector from the other sprite's centre toward this one, and mySprite
    /// to have been set by Update.
    /// </summary>
    void RePosition(Vector2 dir, SpriteRenderer sprite)
    {
        float sizeX = sprite.bounds.size.x;
        float sizeY = sprite.bounds.size.y;

        float mySizeX = mySprite.bounds.size.x;
        float mySizeY = mySprite.bounds.size.y;

        Vector2 anchor = sprite.transform.position;
        Vector2 right = new Vector2(sizeX / 2.0f, sizeY / 2.0f).normalized;
        Vector2 left = new Vector2(sizeX / 2.0f, -sizeY / 2.0f).normalized;
        Vector2 up = new Vector2(-sizeX / 2.0f, sizeY / 2.0f).normalized;
        Vector2 down = new Vector2(-sizeX / 2.0f, -sizeY / 2.0f).normalized;
        Vector2 axis = Vector2.right;

        // Vector2.Angle is unsigned (0–180), so the sign of dir.y picks the half, and the diagonal
        // angles split each half into three sides; for a 4x2 sprite the thresholds are about 26.6°
        // and 153.4° in both halves.
        float dirAngle = Vector2.Angle(axis, dir);
        float rightAngle = Vector2.Angle(axis, right);
        float leftAngle = Vector2.Angle(axis, left);
        float upAngle = Vector2.Angle(axis, up);
        float downAngle = Vector2.Angle(axis, down);

        if (dir.y > 0.0f)
        {
            if (dirAngle < rightAngle)
            {
                //right
                transform.position = new Vector2(anchor.x + sizeX / 2.0f + mySizeX / 2.0f, anchor.y);
            }
            else if (dirAngle < upAngle)
            {
                transform.position = new Vector2(anchor.x, anchor.y + sizeY / 2.0f + mySizeY / 2.0f);
            }
            else
            {
                transform.position = new Vector2(anchor.x - sizeX / 2.0f - mySizeX / 2.0f, anchor.y);
            }
        }
        else
        {
            if (dirAngle < leftAngle)
            {
                //right
                transform.position = new Vector2(anchor.x + sizeX / 2.0f + mySizeX / 2.0f, anchor.y);
            }
            else if (dirAngle < downAngle)
            {
                transform.position = new Vector2(anchor.x, anchor.y - sizeY / 2.0f - mySizeY / 2.0f);
            }
            else
            {
                transform.position = new Vector2(anchor.x - sizeX / 2.0f - mySizeX / 2.0f, anchor.y);
            }
        }

    }

    /// <summary>
    /// Returns true only when it moved this object; the first hit that isn't this object's own
    /// collider ends the scan.
    /// </summary>
    bool Collide(Vector2 origin,Vector2 dir,float dis)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(origin, dir,dis);
        foreach (RaycastHit2D hit in hits)
        {
            if (hit.collider != null && hit.collider.gameObject != gameObject)
            {
                Vector2 point = hit.collider.transform.position;
                Vector2 selfPos = this.transform.position;
                SpriteRenderer otherSprite = hit.collider.gameObject.GetComponent<SpriteRenderer>();
                // A first hit without a SpriteRenderer stops the scan, so later hits on this ray
                // are not checked.
                if (otherSprite == null)
                    return false;
                // The direction is measured from the other collider's transform position, not from
                // its bounds centre.
                Vector2 dirr = (selfPos - point);
                RePosition(dirr.normalized, otherSprite);
                return true;
            }
        }
        return false;
    }

    // Update is called once per frame
    void Update() {
        // Fetched every frame because RePosition reads mySprite, and edit-mode Awake never sets
        // it.
        mySprite = gameObject.GetComponent<SpriteRenderer>();
        Vector2 origin = this.transform.position;
        float mySizeX = mySprite.bounds.size.x;
        float mySizeY = mySprite.bounds.size.y;

        bool result = false;

        // Eight 5-unit rays, two per corner (one vertical, one horizontal, both pointing outward);
        // the order sets which neighbour wins when several are in range. Corners are offset from
        // the transform position, not the bounds centre.
        result = Collide(new Vector2(origin.x + mySizeX/2.0f, origin.y + mySizeY/2.0f),
            Vector2.up, 5.0f);
        if (result)
            return;
        result = Collide(new Vector2(origin.x + mySizeX / 2.0f, origin.y + mySizeY / 2.0f),
             Vector2.right, 5.0f);
        if (result)
            return;
        // Bottom-right corner.
        result = Collide(new Vector2(origin.x + mySizeX / 2.0f, origin.y - mySizeY / 2.0f),
            -Vector2.up, 5.0f);
        if (result)
            return;
        result = Collide(new Vector2(origin.x + mySizeX / 2.0f, origin.y - mySizeY / 2.0f),
            Vector2.right, 5.0f);
        if (result)
            return;
        // Bottom-left corner.
        result = Collide(new Vector2(origin.x - mySizeX / 2.0f, origin.y - mySizeY / 2.0f),
            -Vector2.up, 5.0f);
        if (result)
            return;
        result = Collide(new Vector2(origin.x - mySizeX / 2.0f, origin.y - mySizeY / 2.0f),
           -Vector2.right, 5.0f);

        if (result)
            return;
        // Top-left corner.
        result = Collide(new Vector2(origin.x - mySizeX / 2.0f, origin.y + mySizeY / 2.0f),
            Vector2.up, 5.0f);
        if (result)
            return;
        Collide(new Vector2(origin.x - mySizeX / 2.0f, origin.y + mySizeY / 2.0f),
           - Vector2.right, 5.0f);
    }
}
