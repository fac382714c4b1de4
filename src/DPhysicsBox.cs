/*
 * Keeps a box collider in a fixed-point physics world in step with a Unity object. It does this by
 * reading and writing a collider and body stored in DetPhysics.Get().boxes under the GameObject's
 * instance id. Until Initialize runs, extents and scale live in local fields; Initialize registers
 * a Box and a PhysicsBody and sets initHasBeenCalled, and from then on most members look up that
 * index on each access. When the stored body belongs to a composite, the mass and velocity members
 * and forces act on the composite's combinedBody. Collision events from the physics side reach
 * OnCollide, which passes them to registered callbacks in HierarchyNumber order.
 */
using System.Collections.Generic;
using UnityEngine;
using BoplFixedMath;

public class DPhysicsBox : MonoUpdatable, ICollisionCallback, IPhysicsCollider
{
    [SerializeField]
    private Vec2 startExtents;

    private PhysicsParent pp_local;

    private BoplBody body;
    private FixTransform fixTrans;
    [HideInInspector]
    public Fix minimumExtents = (Fix)(0.001f);

    /// <summary>
    /// When true, Init does nothing and ManualInit must be called before any member that reads the
    /// registered collider.
    /// </summary>
    public bool manuallyCallInit = false;
    /// <summary>
    /// Kept in ascending HierarchyNumber order by RegisterCollisionCallback, so OnCollide calls
    /// lower numbers first.
    /// </summary>
    public List<ICollisionCallback> OnCollisionCallbackers = new List<ICollisionCallback>();

    public Vec2 GetStartExtents() => startExtents;

    #region IPhysicsCollider
    public PhysicsParent pp
    {
        get => pp_local;
        set => pp_local = value;
    }

    /// <summary>
    /// Resolves the collider index from pp.instanceId on every get and set, so it is usable only
    /// after Initialize has registered the box.
    /// </summary>
    public Box physicsBox
    {
        get => DetPhysics.Get().boxes.colliders[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)];
        set => DetPhysics.Get().boxes.colliders[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)] = value;
    }

    /// <summary>
    /// After init, rebuilds extents by inverting the stored inverseExtents, for example 0.5 becomes
    /// 2; before init it returns startExtents as set.
    /// </summary>
    public Vec2 CalcExtents()
    {
        if (initHasBeenCalled)
        {
            var extents = DetPhysics.Get().boxes.colliders[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].inverseExtents;
            extents.x = Fix.One / extents.x;
            extents.y = Fix.One / extents.y;
            return extents;
        }
        return startExtents;
    }

    /// <summary>
    /// A zero component becomes minimumExtents, so startExtents never holds a zero that Box() would
    /// divide by.
    /// </summary>
    public void SetExtents(Vec2 newExtents)
    {
        if (newExtents.x == (Fix)0)
        {
            newExtents.x = minimumExtents;
        }
        if (newExtents.y == (Fix)0)
        {
            newExtents.y = minimumExtents;
        }

        if (initHasBeenCalled)
        {
            DetPhysics.Get().boxes.colliders[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].UpdateExtents(newExtents);
        }
        else
        {
            startExtents = newExtents;
        }
    }

    /// <summary>
    /// Does nothing before init. A composite resyncs through DetPhysics as a whole; otherwise only
    /// this box's rotation, center and body orientation are copied from the FixTransform.
    /// </summary>
    public void UpdatePhysicsPositions()
    {
        if (!initHasBeenCalled)
        {
            return;
        }

        var allBoxes = DetPhysics.Get().boxes;
        if (IsComposite())
        {
            DetPhysics.Get().SynCompositeToFixTransAndRelativeValues(allBoxes.physicsBodies[allBoxes.ColliderIndex(pp.instanceId)].compositeParent);
        }
        else
        {
            var index = allBoxes.ColliderIndex(pp_local.instanceId);
            allBoxes.colliders[index].SetRotation(fixTrans.rotation);
            // The center is the transform position plus the offset combined with the right vector,
            // the same value Box() uses at registration.
            allBoxes.colliders[index].center = fixTrans.position + Vec2.ComplexMul(fixTrans.right, fixTrans.offset);
            allBoxes.physicsBodies[index].orientation = fixTrans.rotation;
        }
    }

    /// <summary>
    /// The last clamped scale; Scale uses it to turn an absolute scale into a ratio against the
    /// previous one.
    /// </summary>
    private Fix scale = Fix.One;

    public Fix MaxScale = (Fix)5;

    public Fix MinScale = (Fix)0.1f;

    /// <summary>
    /// Setting 2 from 1 gives a ratio of 1/1*2 = 2: right and up double and inverseExtents halves.
    /// Setting 10 clamps to MaxScale 5.
    /// </summary>
    public Fix Scale
    {
        get => scale;
        set
        {
            // Reciprocal of the previous scale; multiplied by the new scale it gives new/old, so
            // repeated sets do not compound.
            Fix oldFixScale = Fix.One / scale;

            scale = Fix.Min(Fix.Max(value, MinScale), MaxScale);

            fixTrans.SetScale_DPhysicsOnly(scale);
            fixTrans.GetComponent<IPlatformAttachable>()?.RepositionOnParent();

            Fix newFixScale = oldFixScale * scale;
            if (initHasBeenCalled)
            {
                DetPhysics.Get().boxes.colliders[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].right *= newFixScale;
                DetPhysics.Get().boxes.colliders[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].up *= newFixScale;
                DetPhysics.Get().boxes.colliders[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].inverseExtents /= newFixScale;
            }
            else
            {
                // Before registration the ratio is applied to startExtents, so Initialize builds
                // the box at the scaled size.
                startExtents *= newFixScale;
            }
        }
    }

    public void ManualInit()
    {
        // Same as Init without the manuallyCallInit check.
        Initialize();
    }

    #endregion

    private void Awake()
    {
        // Registers with Updater here, before Init.
        Updater.RegisterUpdatable(this);

        body = GetComponent<BoplBody>();
        fixTrans = GetComponent<FixTransform>();

        // Filled early so GetPhysicsParent returns a populated value before Initialize.
        pp_local = new PhysicsParent()
        {
            fixTrans = fixTrans,
            monobehaviourCollider = this,
            instanceId = gameObject.GetInstanceID(),
            collisionCallback = this,
            hierarchyNumber = HierarchyNumber
        };
    }

    public override void Init()
    {
        // With manuallyCallInit set, registration waits for ManualInit.
        if (!manuallyCallInit)
        {
            Initialize();
        }
    }

    /// <summary>
    /// Must run once before members that index DetPhysics; it adds the collider and body and then
    /// sets initHasBeenCalled.
    /// </summary>
    public void Initialize()
    {
        // Rebuilt here so the registered PhysicsParent carries the HierarchyNumber and layer-time
        // values current at registration.
        pp_local = new PhysicsParent()
        {
            fixTrans = fixTrans,
            monobehaviourCollider = this,
            instanceId = gameObject.GetInstanceID(),
            collisionCallback = this,
            hierarchyNumber = HierarchyNumber
        };

        // Same zero guard as SetExtents, for values set in the inspector.
        if (startExtents.x == (Fix)0)
        {
            startExtents.x = minimumExtents;
        }
        if (startExtents.y == (Fix)0)
        {
            startExtents.y = minimumExtents;
        }

        // Without a BoplBody, a PhysicsBody with inverseMass -1 and the current rotation is
        // registered; otherwise the BoplBody builds it.
        if (body == null)
        {
            DetPhysics.Get().boxes.AddBody(pp_local, this.Box(), new PhysicsBody()
            {
                inverseMass = -Fix.One,
                orientation = fixTrans.rotation
            });
        }
        else
        {
            DetPhysics.Get().boxes.AddBody(pp_local, this.Box(), body.NewPhysicsBody(fixTrans.rotation));
        }

        // Set last, so every branch on this flag switches to the stored collider only after
        // AddBody has run.
        initHasBeenCalled = true;
    }

    /// <summary>
    /// Extents (2, 0.5) give right = transform right * 2, up = transform up * 0.5 and
    /// inverseExtents (0.5, 2); Abs keeps the inverses positive even for negative extents.
    /// </summary>
    private Box Box()
    {
        Vec2 right = fixTrans.right * startExtents.x;
        Vec2 up = fixTrans.up * startExtents.y;
        Vec2 iExtents = new Vec2(Fix.Abs(Fix.One / startExtents.x), Fix.Abs(Fix.One / startExtents.y));

        return new Box()
        {
            center = fixTrans.position + Vec2.ComplexMul(fixTrans.offset, fixTrans.right),
            right = right,
            up = up,
            inverseExtents = iExtents,
            layer = gameObject.layer
        };
    }

    public bool initHasBeenCalled { get; set; } = false;

    public override bool IsEnabled()
    {
        return false;
    }

    public override void UpdateSim(Fix deltaTime)
    {

    }

    public PhysicsParent GetPhysicsParent()
    {
        return pp;
    }

    /// <summary>
    /// Assumes the list is already sorted. Adding 4 to [1,3,5] counts one greater entry, so
    /// insertIndex = 4-1-1 = 2, giving [1,3,4,5]. An equal number goes after existing equals.
    /// </summary>
    public void RegisterCollisionCallback(ICollisionCallback callback)
    {
        OnCollisionCallbackers.Add(callback);

        // to avoid needing to sort everytime, just add the new thing in the right spot.
        int offset = 0;
        // Starts at Count-2 so the just-appended callback is not counted.
        for (int i = OnCollisionCallbackers.Count - 1 - 1; i >= 0; i--)
        {
            if (OnCollisionCallbackers[i].HierarchyNumber > callback.HierarchyNumber)
            {
                offset += 1;
            }
        }
        var insertIndex = OnCollisionCallbackers.Count - offset - 1;

        var currentObject = callback;
        // Rotates the tail one step right: the new callback lands at insertIndex and each later
        // entry moves up, the last one taking the slot Add appended.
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

    /// <summary>
    /// Null entries are skipped.
    /// </summary>
    public void OnCollide(CollisionInformation colInfo)
    {
        for (int i = 0; i < OnCollisionCallbackers.Count; i++)
        {
            OnCollisionCallbackers[i]?.OnCollide(colInfo);
        }
    }

    /// <summary>
    /// Draws from Unity's transform as floats, so it works in the editor before init, when
    /// CalcExtents returns startExtents.
    /// </summary>
    private void OnDrawGizmos()
    {
        FixTransform fixTrans = this.GetComponent<FixTransform>();
        Vector2 extents = (Vector2)CalcExtents();
        Vector3 right = transform.right * (float)extents.x;
        Vector3 up = transform.up * (float)extents.y;
        // The offset is applied along the transform's up and right, matching the center used in
        // the physics collider.
        Vector3 pos = fixTrans == null ? transform.position : transform.position + transform.up * (float)fixTrans.offset.y + transform.right * (float)fixTrans.offset.x;
        Vector3 cnr1 = pos + right + up;
        Vector3 cnr2 = pos + right - up;
        Vector3 cnr3 = pos - right + up;
        Vector3 cnr4 = pos - right - up;
        Gizmos.color = Color.green;
        // Corners are joined 1-2-4-3-1, so each line is one edge and none is a diagonal.
        Gizmos.DrawLine(cnr1, cnr2);
        Gizmos.DrawLine(cnr2, cnr4);
        Gizmos.DrawLine(cnr4, cnr3);
        Gizmos.DrawLine(cnr3, cnr1);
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
    /// Reads from and writes to this box's own body, or the composite's combinedBody when
    /// composite; this also holds for angularVelocity, inverseMass and inverseMomentOfInertia
    /// below.
    /// </summary>
    public Vec2 velocity
    {
        get
        {
            var body = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)];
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
            if (DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].IsComposite())
            {
                DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].compositeParent.combinedBody.velocity = value;
            }
            else
            {
                DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].velocity = value;
            }
        }
    }

    public Fix angularVelocity
    {
        get
        {
            var body = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)];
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
            if (DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].IsComposite())
            {
                DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].compositeParent.combinedBody.angularVelocity = value;
            }
            else
            {
                DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].angularVelocity = value;
            }
        }
    }

    public Fix inverseMass
    {
        get
        {
            var body = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)];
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
            if (DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].IsComposite())
            {
                DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].compositeParent.combinedBody.inverseMass = value;
            }
            else
            {
                DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].inverseMass = value;
            }
        }
    }

    public Fix inverseMomentOfInertia
    {
        get
        {
            var body = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)];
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
            if (DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].IsComposite())
            {
                DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].compositeParent.combinedBody.inverseMomentOfInertia = value;
            }
            else
            {
                DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].inverseMomentOfInertia = value;
            }
        }
    }

    public Shape shape { get => Shape.Box; }

    public void AddForceAtPosition(Vec2 f, Vec2 pos, ForceMode2D forceMode)
    {
        if (forceMode == ForceMode2D.Impulse)
        {
            // Impulse mode multiplies f by 60; after that both modes go through the same
            // ApplyImpulseToBody call.
            f *= (Fix)60;
        }

        // The direction runs from the transform position, without offset, toward pos.
        Vec2 direction = Vec2.NormalizedSafe(pos - position);
        PhysicsBody physicsBody = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)];
        if (physicsBody.IsComposite())
        {
            PhysTools.ApplyImpulseToBody(f, direction, ref physicsBody.compositeParent.combinedBody);
        }
        else
        {
            PhysTools.ApplyImpulseToBody(f, direction, ref DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)]);
        }
    }

    /// <summary>
    /// Stores relativePos plus this box's offset combined with the given right vector, so the
    /// child's offset is included in its place in the composite.
    /// </summary>
    public void SetRelativePositionOfChildBody(Vec2 relativePos, Vec2 relativeRightVector)
    {
        DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].relativePos = relativePos + Vec2.ComplexMul(relativeRightVector, fixTrans.offset);
    }

    public void SetRelativeOrientationOfChildBody(Fix rotation)
    {
        DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].relativeOrientation = rotation;
    }

    public PhysicsBody GetBody()
    {
        PhysicsBody physicsBody = DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)];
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
        int index = DetPhysics.Get().boxes.ColliderIndex(pp.instanceId);
        PhysicsBodyList<Box> boxes = DetPhysics.Get().boxes;
        if (boxes.physicsBodies[index].IsComposite())
        {
            boxes.physicsBodies[index].compositeParent.combinedBody.force += force;
        }
        else
        {
            boxes.physicsBodies[index].force += force;
        }
    }

    public int Cast(ref PhysicsParent[] hitObjects, LayerMask mask)
    {
        int index = DetPhysics.Get().boxes.ColliderIndex(pp.instanceId);
        // Tests the stored box as it is now, so call UpdatePhysicsPositions first if the transform
        // has moved.
        return DetPhysics.Get().CollideBox(DetPhysics.Get().boxes.colliders[index], ref hitObjects, mask);
    }

    public bool IsComposite()
    {
        return DetPhysics.Get().boxes.physicsBodies[DetPhysics.Get().boxes.ColliderIndex(pp.instanceId)].IsComposite();
    }
}
