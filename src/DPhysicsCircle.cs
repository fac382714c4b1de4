/*
 * Keeps a circle collider in a fixed-point physics world in step with a Unity object, using
 * DetPhysics.Get().circles indexed by the GameObject's instance id. Before Initialize the radius
 * lives in startRadius; Initialize registers a Circle and a PhysicsBody and sets
 * initHasBeenCalled, after which radius, scale and motion members go to the stored entries.
 * Members that touch velocity, mass or force use the composite's combinedBody when the body is
 * part of a composite. Collision events arriving at OnCollide are passed on to callbacks held in
 * HierarchyNumber order.
 */
using System.Collections.Generic;
using UnityEngine;
using BoplFixedMath;

[RequireComponent(typeof(FixTransform))]
public class DPhysicsCircle : MonoUpdatable, ICollisionCallback, IPhysicsCollider
{
    private PhysicsParent pp_local;

    private BoplBody body;
    private FixTransform fixTrans;
    [SerializeField]
    private Fix startRadius;
    public bool manuallyCallInit = false;

    /// <summary>
    /// Kept in ascending HierarchyNumber order by RegisterCollisionCallback.
    /// </summary>
    public List<ICollisionCallback> OnCollisionCallbackers = new List<ICollisionCallback>();

    #region IPhysicsCollider

    public PhysicsParent pp
    {
        get => pp_local;
        set => pp_local = value;
    }

    private void Awake()
    {
        // Registers with Updater before Init, and fills pp_local so GetPhysicsParent has a value
        // before registration.
        Updater.RegisterUpdatable(this);

        body = GetComponent<BoplBody>();
        fixTrans = GetComponent<FixTransform>();

        pp_local = new PhysicsParent()
        {
            fixTrans = fixTrans,
            monobehaviourCollider = this,
            instanceId = gameObject.GetInstanceID(),
            collisionCallback = this,
            hierarchyNumber = HierarchyNumber
        };
    }

    public void ManualInit()
    {
        Initialize();
    }

    public override void Init()
    {
        // Registration waits for ManualInit when manuallyCallInit is true.
        if (!manuallyCallInit)
        {
            Initialize();
        }
    }

    private void Initialize()
    {
        // Rebuilt so the registered PhysicsParent carries values current at registration; unlike
        // the box, no zero guard is applied to the radius.
        pp_local = new PhysicsParent()
        {
            fixTrans = fixTrans,
            monobehaviourCollider = this,
            instanceId = gameObject.GetInstanceID(),
            collisionCallback = this,
            hierarchyNumber = HierarchyNumber
        };

        // Without a BoplBody, a PhysicsBody with inverseMass -1 and the current rotation is
        // registered; otherwise the BoplBody builds it.
        if (body == null)
        {
            DetPhysics.Get().circles.AddBody(pp_local, this.Circle(), new PhysicsBody()
            {
                inverseMass = -Fix.One,
                orientation = fixTrans.rotation
            });
        }
        else
        {
            DetPhysics.Get().circles.AddBody(pp_local, this.Circle(), body.NewPhysicsBody(fixTrans.rotation));
        }

        // Set after AddBody, so the radius property switches to the stored collider only once it
        // exists.
        initHasBeenCalled = true;
    }

    public bool initHasBeenCalled { get; set; } = false;

    /// <summary>
    /// Layer is copied once here, which is why UpdateLayer exists for later changes.
    /// </summary>
    private Circle Circle()
    {
        return new Circle()
        {
            center = fixTrans.position + Vec2.ComplexMul(fixTrans.offset, fixTrans.right),
            layer = gameObject.layer,
            radius = startRadius
        };
    }

    public override void UpdateSim(Fix deltaTime)
    {
    }

    /// <summary>
    /// Does nothing before init. A composite resyncs through DetPhysics; otherwise the collider's
    /// rotation and center and the body's orientation are copied from the FixTransform.
    /// </summary>
    public void UpdatePhysicsPositions()
    {
        if (!initHasBeenCalled)
        {
            return;
        }

        var allCircles = DetPhysics.Get().circles;
        if (IsComposite())
        {
            DetPhysics.Get().SynCompositeToFixTransAndRelativeValues(allCircles.physicsBodies[allCircles.ColliderIndex(pp.instanceId)].compositeParent);
        }
        else
        {
            var index = allCircles.ColliderIndex(pp_local.instanceId);
            allCircles.colliders[index].SetRotation(fixTrans.rotation);
            allCircles.colliders[index].center = fixTrans.position + Vec2.ComplexMul(fixTrans.right, fixTrans.offset);
            allCircles.physicsBodies[index].orientation = fixTrans.rotation;
        }
    }

    public PhysicsParent GetPhysicsParent()
    {
        return pp;
    }

    /// <summary>
    /// Assumes a sorted list. Adding 2 to [1,2,3] counts only 3 as greater, so insertIndex = 4-1-1
    /// = 2, giving [1,2,2,3] with the new entry after the existing 2.
    /// </summary>
    public void RegisterCollisionCallback(ICollisionCallback callback)
    {
        OnCollisionCallbackers.Add(callback);

        // to avoid needing to sort everytime, just add the new thing in the right spot.
        int offset = 0;
        // Starts at Count-2 to skip the callback just appended.
        for (int i = OnCollisionCallbackers.Count - 1 - 1; i >= 0; i--)
        {
            if (OnCollisionCallbackers[i].HierarchyNumber > callback.HierarchyNumber)
            {
                offset += 1;
            }
        }
        var insertIndex = OnCollisionCallbackers.Count - offset - 1;

        var currentObject = callback;
        // Rotates the tail right by one so the new callback sits at insertIndex.
        for (int i = insertIndex; i < OnCollisionCallbackers.Count; i++)
        {
            var temp = OnCollisionCallbackers[i];
            OnCollisionCallbackers[i] = currentObject;
            currentObject = temp;
        }
    }

    public void UnRegisterCollisionCallback(ICollisionCallback callback)
    {
        OnCollisionCallbackers.Remove(callback);
    }

    public void OnCollide(CollisionInformation colInfo)
    {
        // Calls in list order, so lower HierarchyNumber values run first; null entries are
        // skipped.
        for (int i = 0; i < OnCollisionCallbackers.Count; i++)
        {
            OnCollisionCallbackers[i]?.OnCollide(colInfo);
        }
    }

    private void OnDrawGizmos()
    {
        FixTransform fixTrans = this.GetComponent<FixTransform>();
        if (fixTrans != null)
        {
            // Uses the radius property, so it shows startRadius in the editor and the stored
            // radius once initialized.
            Gizmos.DrawWireSphere(transform.position + transform.up * (float)fixTrans.offset.y + transform.right * (float)fixTrans.offset.x, (float)radius);
        }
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

    /// <summary>
    /// Reads from and writes to this circle's own body, or the composite's combinedBody; the same
    /// holds for angularVelocity, inverseMass and inverseMomentOfInertia below.
    /// </summary>
    public Vec2 velocity
    {
        get
        {
            var body = DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)];
            if (!body.IsComposite())
            {
                return body.velocity;
            }
            else
            {
                return body.compositeParent.combinedBody.velocity;
            }
        }
        set
        {
            if (DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].IsComposite())
            {
                DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].compositeParent.combinedBody.velocity = value;
            }
            else
            {
                DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].velocity = value;
            }
        }
    }

    public Fix angularVelocity
    {
        get
        {
            var body = DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)];
            if (!body.IsComposite())
            {
                return body.angularVelocity;
            }
            else
            {
                return body.compositeParent.combinedBody.angularVelocity;
            }
        }
        set
        {
            if (DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].IsComposite())
            {
                DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].compositeParent.combinedBody.angularVelocity = value;
            }
            else
            {
                DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].angularVelocity = value;
            }
        }
    }

    public Fix inverseMass
    {
        get
        {
            var body = DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)];
            if (!body.IsComposite())
            {
                return body.inverseMass;
            }
            else
            {
                return body.compositeParent.combinedBody.inverseMass;
            }
        }
        set
        {
            if (DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].IsComposite())
            {
                DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].compositeParent.combinedBody.inverseMass = value;
            }
            else
            {
                DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].inverseMass = value;
            }
        }
    }

    public Fix inverseMomentOfInertia
    {
        get
        {
            var body = DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)];
            if (!body.IsComposite())
            {
                return body.inverseMomentOfInertia;
            }
            else
            {
                return body.compositeParent.combinedBody.inverseMomentOfInertia;
            }
        }
        set
        {
            if (DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].IsComposite())
            {
                DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].compositeParent.combinedBody.inverseMomentOfInertia = value;
            }
            else
            {
                DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].inverseMomentOfInertia = value;
            }
        }
    }
    
    /// <summary>
    /// Switches on initHasBeenCalled so callers can read and write the radius the same way before
    /// and after registration.
    /// </summary>
    public Fix radius
    {
        get
        {
            if (!initHasBeenCalled)
            {
                return startRadius;
            }
            else
            {
                return DetPhysics.Get().circles.colliders[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].radius;
            }
        }
        set
        {
            if (initHasBeenCalled)
            {
                DetPhysics.Get().circles.colliders[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].radius = value;
            }
            else
            {
                startRadius = value;
            }
        }
    }

    private Fix scale = Fix.One;
    public Fix MaxScale = (Fix)5;

    public Fix MinScale = (Fix)0.1f;
    
    /// <summary>
    /// Setting 3 from 1 gives ratio 3, and the radius triples; a later set of 0.05 clamps to
    /// MinScale 0.1, ratio 0.1/3.
    /// </summary>
    public Fix Scale
    {
        get => scale;
        set
        {
            Fix oldFixScale = Fix.One / scale;

            scale = Fix.Min(Fix.Max(value, MinScale), MaxScale);

            fixTrans.SetScale_DPhysicsOnly(scale);

            Fix newFixScale = oldFixScale * scale;            
            // Goes through the radius property, so before init this scales startRadius and after
            // init the stored collider's radius.
            radius *= newFixScale;

            // Runs after the radius has been scaled, while the box version calls it before
            // updating extents.
            fixTrans.GetComponent<IPlatformAttachable>()?.RepositionOnParent();
        }
    }

    public Shape shape { get => Shape.Circle; }

    public Fix GetStartRadius() => startRadius;

    public void AddForceAtPosition(Vec2 f, Vec2 pos, ForceMode2D forceMode)
    {
        if (forceMode == ForceMode2D.Impulse)
        {
            // Impulse mode multiplies f by 60; both modes then go through the same
            // ApplyImpulseToBody call.
            f *= (Fix)60;
        }

        // The direction runs from the transform position, without offset, toward pos.
        Vec2 direction = Vec2.NormalizedSafe(pos - position);
        PhysicsBody physicsBody = DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)];
        if (physicsBody.IsComposite())
        {
            PhysTools.ApplyImpulseToBody(f, direction, ref physicsBody.compositeParent.combinedBody);
        }
        else
        {
            PhysTools.ApplyImpulseToBody(f, direction, ref DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)]);
        }
    }

    public PhysicsBody GetBody()
    {
        PhysicsBody physicsBody = DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)];
        if (!physicsBody.IsComposite())
        {
            return physicsBody;
        }
        else
        {
            return physicsBody.compositeParent.combinedBody;
        }
    }

    /// <summary>
    /// Adds to the accumulated force of the own body or of the combinedBody.
    /// </summary>
    public void AddForce(Vec2 force)
    {
        int index = DetPhysics.Get().circles.ColliderIndex(pp.instanceId);
        PhysicsBodyList<Circle> circles = DetPhysics.Get().circles;
        if (circles.physicsBodies[index].IsComposite())
        {
            circles.physicsBodies[index].compositeParent.combinedBody.force += force;
        }
        else
        {
            circles.physicsBodies[index].force += force;
        }
    }

    /// <summary> Use when active layer is changed at runtime </summary>
    public void UpdateLayer()
    {
        var colliders = DetPhysics.Get().circles;

        int index = colliders.ColliderIndex(pp.instanceId);

        // Only the layer changes; position and radius of the stored collider stay as they are.
        colliders.colliders[index].layer = gameObject.layer;
    }

    public void SetRelativePositionOfChildBody(Vec2 relativePos, Vec2 relativeRightVector)
    {
        // Adds the offset combined with the given right vector, so the child's offset is included
        // in the composite layout.
        DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].relativePos = relativePos + Vec2.ComplexMul(relativeRightVector, fixTrans.offset);
    }

    public void SetRelativeOrientationOfChildBody(Fix rotation)
    {
        DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].relativeOrientation = rotation;
    }

    public bool IsComposite()
    {
        // Resolves the index each call, so it needs registration to have happened.
        return DetPhysics.Get().circles.physicsBodies[DetPhysics.Get().circles.ColliderIndex(pp.instanceId)].IsComposite();
    }

    #endregion
}
