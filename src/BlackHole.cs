using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

/// <summary>
/// A spell's black hole. It drifts on its own velocity, pulls what is near in proportion to its
/// mass and swallows what touches it, gaining mass. Its area follows its mass. A negative mass
/// makes a white hole, which pushes instead and swallows nothing.
/// </summary>
public class BlackHole : MonoUpdatable
{
	/// <summary>
	/// Every black hole of the level in the order they appeared, so they pull and merge with each
	/// other.
	/// </summary>
	private static List<BlackHole> blackHoles = new List<BlackHole>();

	[SerializeField]
	private Fix mass = Fix.One;
	public Fix massAtUnitScale = Fix.One;
	public Fix minInertia = (Fix)0.1;
	public Fix drag01 = (Fix)0.98;

	public LayerMask pullMask;
	public Fix pullRadius = 10;
	public Fix minSqrDistance = Fix.One;
	public Fix playerPull = (Fix)0.2;
	public Fix bodyPull = 60;
	public Fix platformPull = 30;
	public Fix blackHolePull = 10;

	public LayerMask eatMask;
	public Fix massPerEatenPlayer = (Fix)0.5;
	public Fix massPerEatenObject = (Fix)0.1;
	public Fix growRayMass = (Fix)0.5;
	public Fix veryBigMass = 10;

	[System.NonSerialized]
	public MagnetGun magnetGunHolder;

	public int OwnerId { get; set; }

	public DPhysicsCircle dCircle { get; private set; }

	private FixTransform fixTrans;
	private Vec2 velocity;
	private int framesUntilDrop;
	private PhysicsParent[] hits = new PhysicsParent[50];

	public static void OnNewLevel()
	{
		blackHoles.Clear();
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		fixTrans = GetComponent<FixTransform>();
		dCircle = GetComponent<DPhysicsCircle>();
		blackHoles.Add(this);
	}

	public override void Init()
	{
		UpdateSize();
	}

	public override void OnDestroyUpdatable()
	{
		blackHoles.Remove(this);
	}

	public Fix GetMass()
	{
		return mass;
	}

	public void SetMass(Fix mass)
	{
		this.mass = mass;
		UpdateSize();
	}

	/// <summary>
	/// Forces change the velocity at once and are divided by the mass, so a force that scales with
	/// the mass moves black holes of every size alike.
	/// </summary>
	public void AddForce(Vec2 force)
	{
		velocity += force / Inertia();
	}

	public void AddForceLessMassInfluence(Vec2 force)
	{
		velocity += force / Fix.Sqrt(Inertia());
	}

	/// <summary>
	/// A positive value grows the black hole and any other shrinks it, possibly past zero into a
	/// white hole.
	/// </summary>
	public void Grow(Fix growthInverse01)
	{
		bool wasWhiteHole = mass < Fix.Zero;
		mass += growthInverse01 > Fix.Zero ? growRayMass : -growRayMass;
		UpdateSize();
		if (!wasWhiteHole && mass < Fix.Zero)
		{
			TryAwardOwner(AchievementHandler.AchievementEnum.CreateAWhiteHole);
		}
	}

	/// <summary>
	/// The magnet gun renews the hold every tick; it lapses after the given number of ticks.
	/// While held the black hole keeps still and leaves its holder alone.
	/// </summary>
	public void Hold(MagnetGun magnetGun, int framesToHoldFor)
	{
		magnetGunHolder = magnetGun;
		framesUntilDrop = framesToHoldFor;
		velocity = Vec2.zero;
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		if (framesUntilDrop > 0)
		{
			framesUntilDrop--;
			if (framesUntilDrop == 0)
			{
				magnetGunHolder = null;
			}
		}
		Fix deltaTime = GameTime.FixedDeltaTime(OwnerId, simDeltaTime);
		if (deltaTime == Fix.Zero)
		{
			return;
		}
		fixTrans.position += velocity * deltaTime;
		velocity *= drag01;
		if (dCircle.initHasBeenCalled)
		{
			dCircle.velocity = velocity;
		}

		Fix massBefore = mass;
		PullObjects();
		PullAndMergeBlackHoles();
		if (mass > Fix.Zero)
		{
			EatObjects();
		}
		if (mass != massBefore)
		{
			UpdateSize();
		}
		if (mass >= veryBigMass)
		{
			TryAwardOwner(AchievementHandler.AchievementEnum.CreateAVeryBigBlackHole);
		}
	}

	private void PullObjects()
	{
		int hitCount = DetPhysics.Get().CircleCastAll(fixTrans.position, pullRadius * dCircle.Scale, pullMask, ref hits);
		for (int i = 0; i < hitCount; i++)
		{
			FixTransform other = hits[i].fixTrans;
			if (other == null || other.IsDestroyed || IsHolder(other.gameObject))
			{
				continue;
			}
			// Platforms are pulled at their point closest to the black hole, so they also turn.
			StickyRoundedRectangle platform = other.GetComponent<StickyRoundedRectangle>();
			Vec2 target = platform != null ? platform.GetClosestPoint(fixTrans.position) : other.position;
			Vec2 pull = GravityAt(target, mass);
			if (platform != null)
			{
				platform.GetGroundBody().AddForceAtPosition(pull * platformPull, target);
				continue;
			}
			Ability ability = other.GetComponent<Ability>();
			if (ability != null && !ability.isPushable)
			{
				continue;
			}
			PlayerPhysics playerPhysics = other.GetComponent<PlayerPhysics>();
			if (playerPhysics != null)
			{
				playerPhysics.AddForce(pull * playerPull);
				continue;
			}
			PlayerBody playerBody = other.GetComponent<PlayerBody>();
			if (playerBody != null)
			{
				playerBody.AddForce(pull * playerPull);
				continue;
			}
			other.GetComponent<BoplBody>()?.AddForce(pull * bodyPull);
		}
	}

	/// <summary>
	/// Of two touching black holes the heavier swallows the other, the older one on equal mass, and
	/// keeps the momentum of both. Walked backwards, since a swallowed one leaves the list at once.
	/// </summary>
	private void PullAndMergeBlackHoles()
	{
		for (int i = blackHoles.Count - 1; i >= 0; i--)
		{
			BlackHole other = blackHoles[i];
			if (other == null || other == this || other.IsDestroyed)
			{
				continue;
			}
			Fix reach = dCircle.radius + other.dCircle.radius;
			if (mass > Fix.Zero && other.mass > Fix.Zero && Vec2.SqrMagnitude(fixTrans.position - other.fixTrans.position) < reach * reach
				&& (mass > other.mass || (mass == other.mass && blackHoles.IndexOf(this) < i)))
			{
				velocity = (velocity * mass + other.velocity * other.mass) / (mass + other.mass);
				mass += other.mass;
				Updater.DestroyFix(other.gameObject);
				continue;
			}
			other.velocity += GravityAt(other.fixTrans.position, mass) * blackHolePull;
		}
	}

	private void EatObjects()
	{
		int hitCount = DetPhysics.Get().CircleCastAll(fixTrans.position, dCircle.radius, eatMask, ref hits);
		for (int i = 0; i < hitCount; i++)
		{
			FixTransform other = hits[i].fixTrans;
			if (other == null || other.IsDestroyed || IsHolder(other.gameObject))
			{
				continue;
			}
			PlayerCollision playerCollision = other.GetComponent<PlayerCollision>();
			if (playerCollision != null)
			{
				if (playerCollision.killPlayer(OwnerId, true))
				{
					mass += massPerEatenPlayer;
				}
				continue;
			}
			Updater.DestroyFix(other.gameObject);
			mass += massPerEatenObject;
		}
	}

	/// <summary>
	/// Towards the black hole, falling with the squared distance, which is floored near the
	/// centre.
	/// </summary>
	private Vec2 GravityAt(Vec2 position, Fix pullingMass)
	{
		Vec2 diff = fixTrans.position - position;
		return Vec2.NormalizedSafe(diff) * pullingMass / Fix.Max(Vec2.SqrMagnitude(diff), minSqrDistance);
	}

	private bool IsHolder(GameObject obj)
	{
		return magnetGunHolder != null && magnetGunHolder.gameObject == obj;
	}

	private Fix Inertia()
	{
		return Fix.Max(Fix.Abs(mass), minInertia);
	}

	/// <summary>
	/// The area follows the mass, so the size grows with its square root.
	/// </summary>
	private void UpdateSize()
	{
		dCircle.Scale = Fix.Sqrt(Fix.Abs(mass) / massAtUnitScale);
	}

	private void TryAwardOwner(AchievementHandler.AchievementEnum achievement)
	{
		Player owner = PlayerHandler.Get().GetPlayer(OwnerId);
		if (!AchievementHandler.IsAchieved(achievement) && owner != null && owner.IsLocalPlayer)
		{
			AchievementHandler.TryAwardAchievement(achievement);
		}
	}
}
