/*
 * Wraps a fixed-point collider and FixTransform in a rigidbody-like Unity component. Until the
 * collider has been initialized, the setters for inverse mass, inverse inertia, velocity and
 * angular velocity store start values, which NewPhysicsBody later copies into a fresh PhysicsBody.
 * After that, they write to the collider directly. UpdateSim counts down a hold started by Hold
 * and ends it through Drop, and it rescales inverse mass and inertia when the transform's scale
 * changes. Update shows the body's velocity on a force arrow while time is stopped.
 */
using BoplFixedMath;
using UnityEngine;

[RequireComponent(typeof(IPhysicsCollider), typeof(FixTransform))]
public class BoplBody : MonoUpdatable
{
    #region variables/properties 

    private IPhysicsCollider physicsCollider;
    private FixTransform fixTrans;
    /// <summary>
    /// Set from the object's tag in Awake; when true, UpdateSim returns before the scale-based mass
    /// adjustment.
    /// </summary>
    private bool isResizable;

    /// <summary>
    /// Zero is allowed and gives an inverse mass of zero in NewPhysicsBody instead of a division by
    /// zero.
    /// </summary>
    [SerializeField] private Fix mass = Fix.One;
    public Vec2 StartVelocity;
    public Fix StartAngularVelocity;
    public Fix bounciness = (Fix)0.5f;
    public Fix friction = (Fix)0.3f;
    public Fix dynamicFriction = (Fix)0.4f;
    [SerializeField] public Fix momentOfInertia = Fix.One;
    public Fix gravityScale = Fix.One;
    public Fix airFriction01 = Fix.One;
    public Fix rotationalDrag01 = Fix.One;
    public ForceArrow ForceArrowPrefab;
    private ForceArrow forceArrow;

    /// <summary>
    /// Scale at the last mass adjustment, compared on each step with the transform's current scale.
    /// </summary>
    Fix prevScale = Fix.One;

    /// <summary>
    /// Steps left before a held body is released; -1 means the body is not held.
    /// </summary>
    long framesUntilDrop = -1;

    #endregion variables/properties

    [System.NonSerialized]
    public MagnetGun magnetGunHolder;
    private string originalSortingLayerName;
    private int originalSortingOrder;
    #region methods

    void Awake()
    {
        Updater.RegisterUpdatable(this);
        physicsCollider = GetComponent<IPhysicsCollider>();
        fixTrans = GetComponent<FixTransform>();
        if (ForceArrowPrefab != null)
        {
            forceArrow = Instantiate(ForceArrowPrefab, this.transform.position, Quaternion.identity, transform);
        }
        else
        {
            // Without a prefab, an existing child arrow is used; if there is none, Update does
            // nothing.
            forceArrow = GetComponentInChildren<ForceArrow>();
        }
        isResizable = this.gameObject.CompareTag("ResizablePlatform");
    }

    public PhysicsBody NewPhysicsBody(Fix orientation)
    {
        return new PhysicsBody()
        {
            inverseMass = mass == Fix.Zero ? Fix.Zero : Fix.One / mass,
            inverseMomentOfInertia = momentOfInertia == Fix.Zero ? Fix.Zero : Fix.One / momentOfInertia,
            velocity = StartVelocity,
            bounciness = bounciness,
            staticFriction = friction,
            dynamicFriction = dynamicFriction,
            orientation = orientation,
            airDrag = airFriction01,
            rotationalDrag = rotationalDrag01,
            gravityScale = gravityScale,
            angularVelocity = StartAngularVelocity
        };
    }

    public Vec2 position
    {
        get => fixTrans.position;
        set => fixTrans.position = value;
    }

    public Fix rotation
    {
        get => fixTrans.rotation;
        set => fixTrans.rotation = value;
    }

    public Vec2 up
    {
        get => fixTrans.up;
        set => fixTrans.up = value;
    }

    public Vec2 right
    {
        get => fixTrans.right;
        set => fixTrans.right = value;
    }

    public Fix Scale
    {
        get => physicsCollider.Scale;
        set => physicsCollider.Scale = value;
    }

    public bool HasBeenInitialized
    {
        get => physicsCollider.initHasBeenCalled;
    }

    public FixTransform GetFixTransform()
    {
        return fixTrans;
    }

    /// <summary>
    /// Before init, reads and writes go through mass; for example, setting 0.5 stores a mass of 2.
    /// </summary>
    public Fix InverseMass
    {
        get
        {
            if (physicsCollider.initHasBeenCalled)
            {
                return physicsCollider.inverseMass;
            }

            return Fix.One / mass;
        }
        set
        {
            if (physicsCollider.initHasBeenCalled)
            {
                physicsCollider.inverseMass = value;
            }
            else
            {
                mass = Fix.One / value;
            }
        }
    }

    /// <summary>
    /// Returns the serialized mass, which the InverseMass setter leaves unchanged once the collider
    /// is initialized.
    /// </summary>
    public Fix StartingMass
    {
        get => mass;
    }

    public Fix InverseMomentOfInertia
    {
        get
        {
            if (physicsCollider.initHasBeenCalled)
            {
                return physicsCollider.inverseMomentOfInertia;
            }
            return Fix.One / momentOfInertia;
        }
        set
        {
            if (physicsCollider.initHasBeenCalled)
            {
                physicsCollider.inverseMomentOfInertia = value;
            }
            else
            {
                momentOfInertia = (Fix.One / value);
            }
        }
    }

    /// <summary>
    /// The getter always reads the collider, even before init, while the setter only changes
    /// StartVelocity at that stage.
    /// </summary>
    public Vec2 velocity
    {
        get { return physicsCollider.velocity; }
        set
        {
            if (physicsCollider.initHasBeenCalled)
            {
                physicsCollider.velocity = value;
            }
            else
            {
                StartVelocity = value;
            }
        }
    }

    public Fix angularVelocity
    {
        get => physicsCollider.angularVelocity;
        set
        {
            if (physicsCollider.initHasBeenCalled)
            {
                physicsCollider.angularVelocity = value;
            }
            else
            {
                StartAngularVelocity = value;
            }
        }
    }

    public void AddForce(Vec2 f, ForceMode2D forceMode = ForceMode2D.Force)
    {
        if (forceMode == ForceMode2D.Impulse)
        {
            // Impulse mode scales the vector by 60 before passing it on as a force; every other
            // mode passes it unchanged.
            f *= (Fix)60;
        }
        physicsCollider.AddForce(f);
    }

    public void AddForceAtPosition(Vec2 f, Vec2 pos, ForceMode2D forceMode = ForceMode2D.Force)
    {
        // Unlike AddForce, this hands the force mode to the collider as it is.
        physicsCollider.AddForceAtPosition(f, pos, forceMode);
    }

    public PhysicsBody PhysicsBody()
    {
        return physicsCollider.GetBody();
    }


    void Update()
    {
        if (forceArrow == null) { return; }

        // Time stop switches the arrow on; the block below keeps it visible only while time is
        // stopped, the collider is initialized and the game is not paused, and hides it otherwise.
        if (GameTime.IsTimeStopped())
        {
            forceArrow.gameObject.SetActive(true);
        }
        if (forceArrow.gameObject.activeSelf)
        {
            if (GameTime.IsTimeStopped() && physicsCollider.initHasBeenCalled && !GameSessionHandler.GameIsPaused)
            {
                PhysicsBody b = physicsCollider.GetBody();
                forceArrow.SetForce(b.velocity);
            }
            else
            {
                forceArrow.gameObject.SetActive(false);
            }
        }

    }
    public override void Init()
    {

    }

    #region TemporaryBallStates
    /// <summary>
    /// The sorting values and holder are restored only if the body was held; the counter is reset
    /// to -1 either way.
    /// </summary>
    public void Drop()
    {
        if (framesUntilDrop >= 0)
        {
            magnetGunHolder = null;
            SpriteRenderer spriteRen = this.GetComponent<SpriteRenderer>();
            if (spriteRen != null)
            {
                spriteRen.sortingLayerName = originalSortingLayerName;
                spriteRen.sortingOrder = originalSortingOrder;
            }
        }
        framesUntilDrop = -1;
    }

    public void Hold(long framesToHoldFor, MagnetGun magnetHolder, bool changeSortingLayer = true)
    {
        // Sorting values are saved only when the counter is at or below zero, so re-holding a body
        // that is still counting down keeps the values from before the first hold.
        if (framesUntilDrop <= 0)
        {
            SpriteRenderer spriteRen = this.GetComponent<SpriteRenderer>();
            if (spriteRen != null)
            {
                originalSortingOrder = spriteRen.sortingOrder;
                originalSortingLayerName = spriteRen.sortingLayerName;
                if (changeSortingLayer)
                {
                    spriteRen.sortingLayerName = "Player";
                    spriteRen.sortingOrder = 0;
                }
            }
        }

        magnetGunHolder = magnetHolder;
        // Each call replaces the counter rather than extending it.
        framesUntilDrop = framesToHoldFor;
    }
    public bool IsBeingHeld()
    {
        return framesUntilDrop >= 0;
    }

    #endregion TemporaryBallStates

    public override void UpdateSim(Fix SimDeltaTime)
    {
        // Counts down on every step, so Hold(3) releases on the third UpdateSim; when the body is
        // not held, the counter keeps falling below -1.
        framesUntilDrop--;
        if (framesUntilDrop == 0)
        {
            Drop();
        }
        if (isResizable)
        {
            return;
        }
        // Skipped before init and for bodies whose mass or inertia is zero.
        if (physicsCollider.initHasBeenCalled && mass != Fix.Zero && momentOfInertia != Fix.Zero)
        {
            if (prevScale != fixTrans.Scale)
            {
                if (physicsCollider.IsComposite() && physicsCollider.shape != Shape.RoundedRect)
                {
                    // Composite colliders other than rounded rects only record the new scale and
                    // keep their mass.
                    prevScale = fixTrans.Scale;
                }
                else
                {
                    Fix scale = fixTrans.Scale;
                    // Inverse values are scaled by old scale over new scale; for example, growing
                    // from 1 to 2 halves them, which doubles mass and inertia.
                    Fix scalingFactor = prevScale / scale;
                    physicsCollider.inverseMass *= scalingFactor;
                    physicsCollider.inverseMomentOfInertia *= scalingFactor;
                    prevScale = fixTrans.Scale;
                }

            }
        }
    }

    #endregion methods

}
