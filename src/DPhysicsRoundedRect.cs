/*
 * Wraps a rounded-rectangle collider so Unity objects can drive an entry in the deterministic
 * physics lists held by DetPhysics.Get().roundedRects. Awake caches components and builds a
 * PhysicsParent; Init or ManualInit then registers collider and body under the game object's
 * instance id. Until that happens, extents, radius and scale live in the start fields. Afterwards
 * every accessor looks up the shared arrays through ColliderIndex, and reads and writes go to the
 * composite's combined body when the body is part of a composite. Collisions arrive through
 * OnCollide and are fanned out to registered callbacks in ascending HierarchyNumber order.
 */
using BoplFixedMath;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DPhysicsRoundedRect : MonoUpdatable, ICollisionCallback, IPhysicsCollider
{
	/// <summary>
	/// Registers with Updater, caches BoplBody and FixTransform, and builds a PhysicsParent that
	/// Initialize later replaces. StickyRoundedRectangle may be absent, and the Scale setter checks
	/// for that.
	/// </summary>
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		BoplBody boplBody = base.GetComponent<BoplBody>();
		this.body = boplBody;
		FixTransform fixTransform = base.GetComponent<FixTransform>();
		this.fixTrans = fixTransform;
        pp_local = new PhysicsParent()
        {
            fixTrans = fixTrans,
            monobehaviourCollider = this,
            instanceId = base.gameObject.GetInstanceID(),
            collisionCallback = this,
            hierarchyNumber = this.HierarchyNumber,
        };
        // These three layer ids are used only by the Scale setter, to choose which children it
        // rescales.
        this.lethalTerrainLayer = LayerMask.NameToLayer("NonLethalTerrain");
        this.nonLethalTerrainLayer = LayerMask.NameToLayer("LethalTerrain");
        this.projectileLayer = LayerMask.NameToLayer("Projectile");
        this.stickyRR = base.GetComponent<StickyRoundedRectangle>();
	}

	public void ManualInit() {
		Initialize();
	}

	/// <summary>
	/// Registers automatically unless manuallyCallInit is set, in which case the owner must call
	/// ManualInit.
	/// </summary>
	public override void Init()
	{
		if (!this.manuallyCallInit) {
			Initialize();
		}
	}
	

	/// <summary>
	/// Rebuilds pp_local from the current fixTrans and HierarchyNumber, then adds collider and body
	/// to the shared list. It must run only once per instance id, because
	/// PhysicsBodyList.AddCollider uses Dictionary.Add and throws on a duplicate key.
	/// </summary>
	public void Initialize()
	{
        pp_local = new PhysicsParent()
        {
            fixTrans = fixTrans,
            monobehaviourCollider = this,
            instanceId = base.gameObject.GetInstanceID(),
            collisionCallback = this,
            hierarchyNumber = this.HierarchyNumber,
        };
        // Without a BoplBody, the registered body gets inverseMass of minus one and fixTrans's
        // orientation; otherwise BoplBody supplies it.
        if (this.body == null)
		{
			DetPhysics.Get().roundedRects.AddBody(this.pp_local, this.RoundedRect(), new PhysicsBody
			{
				inverseMass = -BoplFixedMath.Fix.One,
				orientation = this.fixTrans.rotation,
			});
		}
		else
		{
			DetPhysics.Get().roundedRects.AddBody(this.pp_local, this.RoundedRect(), this.body.NewPhysicsBody(this.fixTrans.rotation));
		}
		// From here on every accessor reads and writes the DetPhysics arrays instead of the start
		// fields.
		this.initHasBeenCalled = true;
	}

    public bool initHasBeenCalled {get;set;}
	
	/// <summary>
	/// The list stores reciprocal extents, so they are inverted back; for example, inverseExtents
	/// (0.5, 0.25) gives extents (2, 4).
	/// </summary>
	public Vec2 CalcExtents()
	{
		if (this.initHasBeenCalled)
		{
			Vec2 extents = DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].box.inverseExtents;
			extents.x = BoplFixedMath.Fix.One / extents.x;
			extents.y = BoplFixedMath.Fix.One / extents.y;
			return extents;
		}
		return this.startExtents;
	}

	/// <summary>
	/// After init it updates the registered box; before init it only changes startExtents, which
	/// RoundedRect() later reads.
	/// </summary>
	public void SetExtents(Vec2 newExtents)
	{
		if (this.initHasBeenCalled)
		{
			DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].box.UpdateExtents(newExtents);
			return;
		}
		this.startExtents = newExtents;
	}
	

	/// <summary>
	/// Before init this reads and writes startRadius; after init it reads and writes the registered
	/// collider's radius, so a value set early becomes the registered one.
	/// </summary>
	public BoplFixedMath.Fix radius
	{
		get
		{
			if (!this.initHasBeenCalled)
			{
				return this.startRadius;
			}
			return DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].radius;
		}
		set
		{
			if (this.initHasBeenCalled)
			{
				DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].radius = value;
				return;
			}
			this.startRadius = value;
		}
	}

	/// <summary>
	/// After init it sets the registered body's entry, not a composite's combined body; before init
	/// it sets the BoplBody's bounciness instead.
	/// </summary>
	public void SetBounciness(BoplFixedMath.Fix newBounciness)
	{
		if (this.initHasBeenCalled)
		{
			DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].bounciness = newBounciness;
			return;
		}
		this.body.bounciness = newBounciness;
	}
	

	public Shape shape
	{
		get
		{
			return Shape.RoundedRect;
		}
	}
	
	/// <summary>
	/// Example: with scale 1, setting 2 clamps to 2 and gives inScale 2, so radius and box axes
	/// double and inverseExtents halve; setting 10 clamps to MaxScale 5 and gives inScale 5.
	/// </summary>
	public BoplFixedMath.Fix Scale
	{
		get
		{
			return this.scale;
		}
		set
		{
            
            // This resets the timer only on a sticky platform that is already above its base scale
            // and is growing, judged from the old scale.
            if (stickyRR != null && scale > stickyRR.baseScaleForPlatform && scale < value) {
                timeSinceLastScaledUp = BoplFixedMath.Fix.Zero;
            }
            
			// The reciprocal of the old scale must be taken before scale is overwritten; inScale
			// is the ratio of new scale to old scale.
			BoplFixedMath.Fix to = BoplFixedMath.Fix.One / this.scale;
			this.scale = BoplFixedMath.Fix.Min(BoplFixedMath.Fix.Max(value, this.MinScale), this.MaxScale);
			this.fixTrans.SetScale_DPhysicsOnly(this.scale);
			BoplFixedMath.Fix inScale = to * this.scale;

			// Attached children on the three cached layers get their local scale divided by
			// inScale, so the parent's scale change does not resize them.
			if (stickyRR != null) {
				int childCount = base.transform.childCount;
				float unfixScale = (float)1 / (float)inScale;
				for (int i = 0; i < childCount; i++) {
					Transform childTrans = base.transform.GetChild(i);
					if (childTrans.gameObject.layer == lethalTerrainLayer || childTrans.gameObject.layer == nonLethalTerrainLayer || childTrans.gameObject.layer == projectileLayer) {
						var platformAttachable = childTrans.GetComponent<IPlatformAttachable>();
						if (platformAttachable != null) {
							float localScaleX = childTrans.transform.localScale.x * unfixScale;
							float localScaleY = childTrans.transform.localScale.y * unfixScale;
							childTrans.transform.localScale = new Vector3(localScaleX, localScaleY, 1);
							var collider = childTrans.GetComponent<IPhysicsCollider>();
							if (collider != null) {
								// The child's startScale is shrunk too, because
								// SetScale_DPhysicsOnly rebuilds localScale from startScale and
								// would otherwise undo the compensation.
								collider.GetPhysicsParent().fixTrans.startScale *= unfixScale;
							}
							platformAttachable.RepositionOnParent();
						}
					}
				}
			}

			// Goes through the radius property, so it scales startRadius before init and the
			// registered radius after.
			this.radius *= inScale;
			// After init the box axis vectors grow by inScale and the reciprocal extents shrink by
			// it; before init only startExtents changes.
			if (this.initHasBeenCalled)
			{
				DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].box.right *= inScale;
				DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].box.up *= inScale;
                DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].box.inverseExtents /= inScale;
                return;
			}
			this.startExtents *= inScale;
		}
	}

	/// <summary>
	/// Copies fixTrans pose into the registered collider; it does nothing before init. A composite
	/// member instead has its whole composite synced by DetPhysics.
	/// </summary>
	public void UpdatePhysicsPositions()
	{
		if (!this.initHasBeenCalled)
		{
			return;
		}
		PhysicsBodyList<RoundedRect> roundedRects = DetPhysics.Get().roundedRects;
		if (this.IsComposite())
		{
			DetPhysics.Get().SynCompositeToFixTransAndRelativeValues(roundedRects.physicsBodies[roundedRects.ColliderIndex(this.pp.instanceId)].compositeParent);
			return;
		}
		int index = roundedRects.ColliderIndex(this.pp_local.instanceId);
		roundedRects.colliders[index].SetRotation(this.fixTrans.rotation);
		// The offset is rotated by complex multiplication with right; for example, right (0,1)
		// turns offset (1,0) into (0,1).
		roundedRects.colliders[index].box.center = this.fixTrans.position + Vec2.ComplexMul(this.fixTrans.right, this.fixTrans.offset);
		roundedRects.physicsBodies[index].orientation = this.fixTrans.rotation;
	}

	/// <summary>
	/// Builds the collider registered by Initialize from startExtents and startRadius, with box
	/// axes scaled by the extents.
	/// </summary>
	private RoundedRect RoundedRect()
	{
		Vec2 rightExtent = this.fixTrans.right * this.startExtents.x;
		Vec2 upExtent = this.fixTrans.up * this.startExtents.y;
		// A zero extent gives a zero reciprocal instead of dividing by zero, and Abs keeps both
		// reciprocals non-negative for negative extents.
		BoplFixedMath.Fix inverseX = (this.startExtents.x == BoplFixedMath.Fix.Zero) ? BoplFixedMath.Fix.Zero : (BoplFixedMath.Fix.One / this.startExtents.x);
		BoplFixedMath.Fix inverseY = (this.startExtents.y == BoplFixedMath.Fix.Zero) ? BoplFixedMath.Fix.Zero : (BoplFixedMath.Fix.One / this.startExtents.y);
		Vec2 absInverseExtents = new Vec2(BoplFixedMath.Fix.Abs(inverseX), BoplFixedMath.Fix.Abs(inverseY));
		Box box = new Box
		{
			center = this.fixTrans.position + Vec2.ComplexMul(this.fixTrans.offset, this.fixTrans.right),
			right = rightExtent,
			up = upExtent,
			inverseExtents = absInverseExtents,
            layer = gameObject.layer,
		};
		return new RoundedRect
		{
			box = box,
			radius = this.startRadius,
            layer = gameObject.layer,
		};
	}

	/// <summary>
	/// Builds the same shape from the current extents via CalcExtents, without touching the shared
	/// list; the radius still comes from startRadius.
	/// </summary>
	public RoundedRect AsRoundedRect()
	{
		Vec2 vec = this.CalcExtents();
		Vec2 rightExtent = this.fixTrans.right * vec.x;
		Vec2 upExtent = this.fixTrans.up * vec.y;
		BoplFixedMath.Fix inverseX = (vec.x == BoplFixedMath.Fix.Zero) ? BoplFixedMath.Fix.Zero : (BoplFixedMath.Fix.One / vec.x);
		BoplFixedMath.Fix inverseY = (vec.y == BoplFixedMath.Fix.Zero) ? BoplFixedMath.Fix.Zero : (BoplFixedMath.Fix.One / vec.y);
		vec = new Vec2(BoplFixedMath.Fix.Abs(inverseX), BoplFixedMath.Fix.Abs(inverseY));
		Box box = new Box
		{
			center = this.fixTrans.position + Vec2.ComplexMul(this.fixTrans.offset, this.fixTrans.right),
			right = rightExtent,
			up = upExtent,
			inverseExtents = vec,
            layer = gameObject.layer,
		};
		return new RoundedRect
		{
			box = box,
			radius = this.startRadius,
            layer = gameObject.layer,
		};
	}

	/// <summary>
	/// Keeps editor values at an extent of at least 0.01 and a radius of at least zero, so their
	/// reciprocals stay finite.
	/// </summary>
	private void OnValidate()
	{
		if (this.startExtents.x < (BoplFixedMath.Fix)0.01f) {
			this.startExtents.x = (BoplFixedMath.Fix)0.01f;
		}
		if (this.startExtents.y < (BoplFixedMath.Fix)0.01f) {
			this.startExtents.y = (BoplFixedMath.Fix)0.01f;
		}
		if (this.startRadius < BoplFixedMath.Fix.Zero)
		{
			this.startRadius = BoplFixedMath.Fix.Zero;
		}
	}
	

	public override bool IsEnabled()
	{
		return false;
	}

	public override void UpdateSim(BoplFixedMath.Fix deltaTime)
	{
	}

	/// <summary>
	/// Starting radius and extents are serialized, and both only matter before init.
	/// </summary>
	[SerializeField]
	private BoplFixedMath.Fix startRadius = (BoplFixedMath.Fix)0.3f;
	private BoplFixedMath.Fix scale = BoplFixedMath.Fix.One;
	/// <summary>
	/// Inclusive clamp bounds applied by the Scale setter.
	/// </summary>
	public BoplFixedMath.Fix MaxScale = (BoplFixedMath.Fix)5L;
	public BoplFixedMath.Fix MinScale = (BoplFixedMath.Fix)0.1f;
	
    /// <summary>
    /// Kept sorted by ascending HierarchyNumber through RegisterCollisionCallback; adding directly
    /// to the list skips that ordering.
    /// </summary>
    public List<ICollisionCallback> OnCollisionCallbackers = new List<ICollisionCallback>();

    public PhysicsParent pp {
        get {
            return pp_local;
        }
        set {
            pp_local = value;
        }
    }

    private PhysicsParent pp_local;

    [SerializeField]
	private Vec2 startExtents;


    public PhysicsParent GetPhysicsParent()
    {
        return this.pp;
    }

    /// <summary>
    /// Appends the new callback, then rotates it back in front of every earlier callback with a
    /// higher HierarchyNumber. This keeps the list sorted ascending, and equal numbers stay in
    /// insertion order. For example, with numbers [1,3,5], inserting 2 gives higherCount=2 and a shift
    /// starting at index 1, producing [1,2,3,5].
    /// </summary>
    public void RegisterCollisionCallback(ICollisionCallback callback)
    {
        this.OnCollisionCallbackers.Add(callback);
		int higherCount = 0;
		// Starts at Count - 2 so the callback just appended is not compared with itself.
		for (int i = OnCollisionCallbackers.Count - 2; i >= 0; i--)
		{
			if (this.OnCollisionCallbackers[i].HierarchyNumber > callback.HierarchyNumber)
			{
				higherCount++;
			}
		}
		int insertIndex = this.OnCollisionCallbackers.Count - higherCount - 1;
		ICollisionCallback carried = callback;
		for (int j = insertIndex; j < this.OnCollisionCallbackers.Count; j++)
		{
			ICollisionCallback displaced = this.OnCollisionCallbackers[j];
			this.OnCollisionCallbackers[j] = carried;
			carried = displaced;
		}
    }

    /// <summary>
    /// List.Remove drops only the first matching entry, so a callback registered twice stays once.
    /// </summary>
    public void UnRegisterCollisionCallback(ICollisionCallback callback)
    {
        this.OnCollisionCallbackers.Remove(callback);
    }

    /// <summary>
    /// Calls callbacks in list order, lowest HierarchyNumber first, and skips null entries.
    /// </summary>
    public void OnCollide(CollisionInformation colInfo)
    {
        for (int i = 0; i < this.OnCollisionCallbackers.Count; i++)
        {
            this.OnCollisionCallbackers[i]?.OnCollide(colInfo);
        }
    }

	/// <summary>
	/// Draws the rounded outline as four straight edges plus four corner circles. Before init it
	/// previews the size a GrowOnStart component would produce by multiplying extents and radius by
	/// its scaleUp.
	/// </summary>
	private void OnDrawGizmos()
	{
		BoplFixedMath.Fix previewScale = BoplFixedMath.Fix.One;
		if (!this.initHasBeenCalled)
		{
			GrowOnStart growOnStart = base.GetComponent<GrowOnStart>();
			if (growOnStart != null)
			{
				previewScale = growOnStart.scaleUp;
			}
		}
		Vec2 extents = this.CalcExtents() * previewScale;
		// Outer reach along each axis is the extent plus the radius, where the straight edges lie.
		Vector3 outerRight = base.transform.right * ((float)extents.x + (float)this.radius * (float)previewScale);
		Vector3 outerUp = base.transform.up * ((float)extents.y + (float)this.radius * (float)previewScale);
		Vector3 innerRight = base.transform.right * (float)extents.x;
		Vector3 innerUp = base.transform.up * (float)extents.y;
		FixTransform fixTransform = base.GetComponent<FixTransform>();
		Vector3 center = (fixTransform == null) ? base.transform.position : (base.transform.position + base.transform.up * (float)fixTransform.offset.y + base.transform.right * (float)fixTransform.offset.x);
		// The top and bottom edges span the inner width at the outer height, and the next group
		// swaps the roles for the side edges.
		Vector3 topRight = center + innerRight + outerUp;
		Vector3 topLeft = center - innerRight + outerUp;
		Vector3 bottomRight = center + innerRight - outerUp;
		Vector3 bottomLeft = center - innerRight - outerUp;
		Gizmos.DrawLine(topRight, topLeft);
		Gizmos.DrawLine(bottomRight, bottomLeft);
		topRight = center + outerRight + innerUp;
		topLeft = center - outerRight + innerUp;
		bottomRight = center + outerRight - innerUp;
		bottomLeft = center - outerRight - innerUp;
		Gizmos.DrawLine(topLeft, bottomLeft);
		Gizmos.DrawLine(topRight, bottomRight);
		// Corner circles sit at the inner rectangle's corners, with the radius as their size.
		topRight = center + innerRight + innerUp;
		topLeft = center - innerRight + innerUp;
		bottomRight = center + innerRight - innerUp;
		bottomLeft = center - innerRight - innerUp;
		Gizmos.DrawWireSphere(topRight, (float)this.radius * (float)previewScale);
		Gizmos.DrawWireSphere(bottomRight, (float)this.radius * (float)previewScale);
		Gizmos.DrawWireSphere(topLeft, (float)this.radius * (float)previewScale);
		Gizmos.DrawWireSphere(bottomLeft, (float)this.radius * (float)previewScale);
	}

	public Vec2 position
	{
		get
		{
			return this.fixTrans.position;
		}
		set
		{
			this.fixTrans.position = value;
		}
	}

	public BoplFixedMath.Fix rotation
	{
		get
		{
			return this.fixTrans.rotation;
		}
		set
		{
			this.fixTrans.rotation = value;
		}
	}

	public Vec2 up
	{
		get
		{
			return this.fixTrans.up;
		}
		set
		{
			this.fixTrans.up = value;
		}
	}

	public Vec2 right
	{
		get
		{
			return this.fixTrans.right;
		}
		set
		{
			this.fixTrans.right = value;
		}
	}

	/// <summary>
	/// This and the next three properties need a registered body, since ColliderIndex throws for an
	/// unknown id. They read and write the combined body when the body belongs to a composite.
	/// </summary>
	public Vec2 velocity
	{
		get
		{
			PhysicsBody physicsBody = DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)];
			if (!physicsBody.IsComposite())
			{
				return physicsBody.velocity;
			}
			return physicsBody.compositeParent.combinedBody.velocity;
		}
		set
		{
			if (DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].IsComposite())
			{
				DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].compositeParent.combinedBody.velocity = value;
				return;
			}
			DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].velocity = value;
		}
	}

	public BoplFixedMath.Fix angularVelocity
	{
		get
		{
			PhysicsBody physicsBody = DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)];
			if (!physicsBody.IsComposite())
			{
				return physicsBody.angularVelocity;
			}
			return physicsBody.compositeParent.combinedBody.angularVelocity;
		}
		set
		{
			if (DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].IsComposite())
			{
				DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].compositeParent.combinedBody.angularVelocity = value;
				return;
			}
			DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].angularVelocity = value;
		}
	}

	public BoplFixedMath.Fix inverseMass
	{
		get
		{
			PhysicsBody physicsBody = DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)];
			if (!physicsBody.IsComposite())
			{
				return physicsBody.inverseMass;
			}
			return physicsBody.compositeParent.combinedBody.inverseMass;
		}
		set
		{
			if (DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].IsComposite())
			{
				DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].compositeParent.combinedBody.inverseMass = value;
				return;
			}
			DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].inverseMass = value;
		}
	}

	public BoplFixedMath.Fix inverseMomentOfInertia
	{
		get
		{
			PhysicsBody physicsBody = DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)];
			if (!physicsBody.IsComposite())
			{
				return physicsBody.inverseMomentOfInertia;
			}
			return physicsBody.compositeParent.combinedBody.inverseMomentOfInertia;
		}
		set
		{
			if (DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].IsComposite())
			{
				DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].compositeParent.combinedBody.inverseMomentOfInertia = value;
				return;
			}
			DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].inverseMomentOfInertia = value;
		}
	}

	public RoundedRect GetRoundedRect()
	{
		return DetPhysics.Get().roundedRects.colliders[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)];
	}

	/// <summary>
	/// Impulse mode multiplies f by 60 before use. The direction passed on is the normalized vector
	/// from this body's position to pos.
	/// </summary>
	public void AddForceAtPosition(Vec2 f, Vec2 pos, ForceMode2D forceMode)
	{
		if (forceMode == ForceMode2D.Impulse)
		{
			f *= (BoplFixedMath.Fix)60L;
		}
		Vec2 direction = Vec2.NormalizedSafe(pos - this.position);
		PhysicsBody physicsBody = DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)];
		if (physicsBody.IsComposite())
		{
			PhysTools.ApplyImpulseToBody(f, direction, ref physicsBody.compositeParent.combinedBody);
			return;
		}
		PhysTools.ApplyImpulseToBody(f, direction, ref DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)]);
	}

	public PhysicsBody GetBody()
	{
		PhysicsBody physicsBody = DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)];
		if (!physicsBody.IsComposite())
		{
			return physicsBody;
		}
		return physicsBody.compositeParent.combinedBody;
	}

	/// <summary>
	/// Sets the member body's gravityScale and, for a composite, the combined body's as well.
	/// </summary>
	public void SetGravityScale(BoplFixedMath.Fix newGravityScale)
	{
		int index = DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId);
		PhysicsBodyList<RoundedRect> roundedRects = DetPhysics.Get().roundedRects;
		roundedRects.physicsBodies[index].gravityScale = newGravityScale;
		if (roundedRects.physicsBodies[index].IsComposite())
		{
			roundedRects.physicsBodies[index].compositeParent.combinedBody.gravityScale = newGravityScale;
		}
	}

	/// <summary>
	/// Forces add up on the combined body for a composite member, otherwise on its own body.
	/// </summary>
	public void AddForce(Vec2 force)
	{
		int index = DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId);
		PhysicsBodyList<RoundedRect> roundedRects = DetPhysics.Get().roundedRects;
		if (roundedRects.physicsBodies[index].IsComposite())
		{
			roundedRects.physicsBodies[index].compositeParent.combinedBody.force += force;
			return;
		}
		roundedRects.physicsBodies[index].force += force;
	}

	/// <summary>
	/// Recovers half-extents from the stored reciprocals before computing the area.
	/// </summary>
	public BoplFixedMath.Fix PlatformArea()
	{
		RoundedRect roundedRect = this.GetRoundedRect();
		BoplFixedMath.Fix rHeight = BoplFixedMath.Fix.One / roundedRect.box.inverseExtents.y;
		BoplFixedMath.Fix rWidth = BoplFixedMath.Fix.One / roundedRect.box.inverseExtents.x;
		return this.PlatformArea(rWidth, rHeight, roundedRect.radius);
	}

	/// <summary>
	/// Equals 4wh + 4hr + 4wr + πr²: core rectangle, four edge strips and four quarter circles.
	/// Example: w=2, h=1, r=0.5 gives 2 + 12 + 0.785 = 14.785.
	/// </summary>
	public BoplFixedMath.Fix PlatformArea(BoplFixedMath.Fix rWidth, BoplFixedMath.Fix rHeight, BoplFixedMath.Fix radius)
	{
		BoplFixedMath.Fix y = (BoplFixedMath.Fix)2L * rHeight * radius;
		BoplFixedMath.Fix x = ((BoplFixedMath.Fix)2L * rHeight + (BoplFixedMath.Fix)2L * radius) * (BoplFixedMath.Fix)2L * rWidth;
		BoplFixedMath.Fix y2 = BoplFixedMath.Fix.Pi * radius * radius;
		return y * (BoplFixedMath.Fix)2L + x + y2;
	}

	public void SetRelativePositionOfChildBody(Vec2 relativePos, Vec2 relativeRightVector){	}
	public void SetRelativeOrientationOfChildBody(BoplFixedMath.Fix rotation) {	}

	/// <summary>
	/// Pads both sides by r and returns shortSide × longSide² × 0.2 + 40; for example, w=2, h=1,
	/// r=0.5 gives 1.5 × 6.25 × 0.2 + 40 = 41.875.
	/// </summary>
	public BoplFixedMath.Fix ApproximateMOI(BoplFixedMath.Fix w, BoplFixedMath.Fix h, BoplFixedMath.Fix r)
	{
		w += r;
		h += r;
		BoplFixedMath.Fix longSide = BoplFixedMath.Fix.Max(w, h);
		return BoplFixedMath.Fix.Min(w, h) * longSide * longSide * (BoplFixedMath.Fix)0.2f + (BoplFixedMath.Fix)40L;
	}

	public bool IsComposite()
	{
		return DetPhysics.Get().roundedRects.physicsBodies[DetPhysics.Get().roundedRects.ColliderIndex(this.pp.instanceId)].IsComposite();
	}
    
    /// <summary>
    /// Maps the interface's enabled flag to Unity's Behaviour.enabled.
    /// </summary>
    bool IPhysicsCollider.enabled {
        get { return base.enabled; }
        set { base.enabled = value; }
    }
    

	/// <summary>
	/// Cached in Awake; body and stickyRR may be null.
	/// </summary>
	private BoplBody body;
	private FixTransform fixTrans;
	private StickyRoundedRectangle stickyRR;

	private int lethalTerrainLayer;
	private int nonLethalTerrainLayer;
	private int projectileLayer;
    /// <summary>
    /// When true, Init skips registration and ManualInit must be called.
    /// </summary>
    public bool manuallyCallInit = false;
    /// <summary>
    /// Reset to zero by the Scale setter when a sticky platform grows.
    /// </summary>
    [NonSerialized]
    public BoplFixedMath.Fix timeSinceLastScaledUp = BoplFixedMath.Fix.Zero;
}
