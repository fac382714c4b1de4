/*
 * Turns a flying projectile into an arrow that keeps pointing along its velocity and sticks to
 * whatever it hits. Awake decides the mode: with a live DPhysicsCircle it registers for collisions
 * and caches its physics components, and without one it is treated as already landed. OnCollide
 * parents the arrow to the hit collider, strips its physics components and sets hasLanded, after
 * which IsEnabled stops further simulation updates. On walls it records a platform-local position
 * that RepositionOnParent later maps back to world space.
 */
using BoplFixedMath;
using UnityEngine;

public class Arrow : MonoUpdatable, IPlatformAttachable, ICollisionCallback
{
    private BoplBody body;

    private DPhysicsCircle hitbox;

    private Projectile proj;

    private FixTransform fixTrans;

    private DestroyIfOutsideSceneBounds destroyIfOutside;

    public LayerMask StickTo;

    /// <summary>
    /// Once true, IsEnabled returns false so UpdateSim no longer runs, and OnCollide ignores any
    /// later hits.
    /// </summary>
    private bool hasLanded = false;

    private StickyRoundedRectangle stuckToGround;

    public override void Init()
    {
    }

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        hitbox = GetComponent<DPhysicsCircle>();
        // No live hitbox means the arrow starts out stuck, so on a plain wall parent it is scaled
        // by the parent's x scale to keep its world size.
        if (hitbox == null || hitbox.IsDestroyed)
        {
            hasLanded = true;
            if (transform.parent != null && transform.parent.gameObject.layer == LayerMask.NameToLayer("wall") && !transform.parent.CompareTag("ResizablePlatform"))
            {
                base.transform.localScale *= base.transform.parent.localScale.x;
            }
        }
        else
        {
            hitbox.RegisterCollisionCallback(this);
            body = GetComponent<BoplBody>();
            proj = GetComponent<Projectile>();
            fixTrans = GetComponent<FixTransform>();
            destroyIfOutside = GetComponent<DestroyIfOutsideSceneBounds>();
        }
    }

    private void Start()
    {
        // Resizable platforms are skipped in Awake and scaled here instead, by the parent
        // FixTransform's Scale.
        if (hasLanded && transform.parent != null && transform.parent.CompareTag("ResizablePlatform"))
        {
            FixTransform parentFixTrans = transform.parent.GetComponent<FixTransform>();
            if (parentFixTrans != null && !parentFixTrans.IsDestroyed)
            {
                transform.localScale *= (float)parentFixTrans.Scale;
            }
        }
    }

    public override void UpdateSim(Fix fixedDeltaTime)
    {
        if (!body.IsBeingHeld())
        {
            Fix speed = Vec2.Magnitude(body.velocity);
            // Velocity (3,4) gives speed 5 and direction (0.6,0.8); zero velocity falls back to
            // up, which avoids dividing by zero.
            Vec2 direction = ((speed != 0L) ? (body.velocity / speed) : Vec2.up);
            body.up = direction;
        }
    }

    public override bool IsEnabled()
    {
        return base.IsEnabled() && !hasLanded;
    }

    public Vec2 HitNormal { get; private set; } = Vec2.up;


    public Fix SurfaceOffset { get; private set; }

    public Fix LocalPlatformPosition { get; private set; }

    public void OnCollide(CollisionInformation collision)
    {
        // Hits on layers outside StickTo are ignored.
        if (!Tools.LayerMaskContains(StickTo, collision.layer) || hasLanded)
        {
            return;
        }
        if (body != null && !body.IsDestroyed)
        {
            body.Drop();
        }
        // A player collider without a BoplBody only makes the arrow drop; it does not stick.
        if (collision.layer == LayerMask.NameToLayer("Player") && collision.colliderPP.fixTrans.GetComponent<BoplBody>() == null)
        {
            return;
        }
        if (collision.colliderPP.fixTrans == null || collision.colliderPP.fixTrans.IsDestroyed)
        {
            return;
        }
        // Moving to the contact point before parenting makes the arrow follow the collider from
        // where it hit.
        base.transform.position = (Vector3)collision.contactPoint;
        base.transform.SetParent(collision.colliderPP.fixTrans.transform);
        if (collision.layer == LayerMask.NameToLayer("wall"))
        {
            stuckToGround = collision.colliderPP.fixTrans.GetComponent<StickyRoundedRectangle>();
            // Stored in platform-local terms so RepositionOnParent can recompute the world point
            // from the platform.
            LocalPlatformPosition = stuckToGround.LocalPlayerPosFromPos(collision.contactPoint, Fix.Zero);
            RepositionOnParent();
        }

        // With more than 80 children, the scan goes from index 0 and destroys only the first child
        // that has an Arrow.
        if (collision.colliderPP.fixTrans.transform.childCount > 80) //remove old arrows
        {
            int i = 0;
            Transform kid = collision.colliderPP.fixTrans.transform.GetChild(i);
            while (kid != null)
            {
                Arrow arrow = kid.GetComponent<Arrow>();
                if (arrow != null)
                {
                    Updater.DestroyFix(arrow.gameObject);
                    break;
                }
                i++;
                kid = collision.colliderPP.fixTrans.transform.GetChild(i);
            }
        }

        AudioManager.Get().Play("arrowHit");
        // Removing the physics components leaves the arrow as a static child of the collider.
        Updater.DestroyFix(body);
        Updater.DestroyFix(hitbox);
        Updater.DestroyFix(proj);
        Updater.DestroyFix(destroyIfOutside);
        Updater.DestroyFix(fixTrans);
        hasLanded = true;
        for (int j = 0; j < base.transform.childCount; j++)
        {
            Object.Destroy(base.transform.GetChild(j).gameObject);
        }
    }

    public void RepositionOnParent()
    {
        // Only wall hits set stuckToGround; otherwise this does nothing.
        if ((bool)stuckToGround)
        {
            Vec2 worldPosition = stuckToGround.PositionFromLocalPlayerPos(LocalPlatformPosition, Fix.Zero);
            base.transform.position = (Vector3)worldPosition;
        }
    }
}
