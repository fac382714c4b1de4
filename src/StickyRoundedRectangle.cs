using BoplFixedMath;
using UnityEngine;

[RequireComponent(typeof(DPhysicsRoundedRect))]
[SelectionBase]
public class StickyRoundedRectangle : MonoUpdatable
{
	/// <summary>
	/// Corners of the full outer box, with the corner radius included.
	/// </summary>
	public struct Corners
	{
		public Vec2 tl;

		public Vec2 tr;

		public Vec2 bl;

		public Vec2 br;

		public Corners(Vec2 tl, Vec2 tr, Vec2 bl, Vec2 br)
		{
			this.tl = tl;
			this.tr = tr;
			this.bl = bl;
			this.br = br;
		}
	}

	/// <summary>
	/// Outward normal at a point, with the zone of the outline that gave it.
	/// </summary>
	private struct ZoneNormal
	{
		public Vec2 normal;

		public Zone zone;

		public ZoneNormal(Vec2 n, Zone z)
		{
			normal = n;
			zone = z;
		}
	}

	/// <summary>
	/// Zones run clockwise from the top edge; PositionFromLocalPlayerPos and LocalPlayerPosFromPos
	/// walk them in this order, so the values must stay in sequence.
	/// </summary>
	private enum Zone
	{
		UP = 0,
		TOP_RIGHT = 1,
		RIGHT = 2,
		BOT_RIGHT = 3,
		DOWN = 4,
		BOT_LEFT = 5,
		LEFT = 6,
		TOP_LEFT = 7
	}

	public PlatformType platformType;

	private BoplBody groundBody;

	[HideInInspector]
	public DPhysicsRoundedRect rr;

	[HideInInspector]
	public int pickupPlayerFrames;

	[HideInInspector]
	public DuplicatePlatformEffect currentDuplicatePlatformEffect;

	private SpriteRenderer spriteRen;

	private Fix[] circumferences = new Fix[8];

	private Fix totalCircum;

	private Vec2 extents;

	private static Fix epsilon = (Fix)1E-05f;

	private int dontDropPlayerId = -1;

	private Fix dropForce;

	private int dropPlayersForFrames;

	[System.NonSerialized]
	public Fix baseScaleForPlatform = Fix.One;

	public bool isIcePlatform => platformType == PlatformType.ice;

	public bool pickUpPlayersInsteadOfSquish => pickupPlayerFrames > 0;

	public override void Init()
	{
	}

	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		groundBody = GetComponent<BoplBody>();
		rr = GetComponent<DPhysicsRoundedRect>();
		spriteRen = GetComponent<SpriteRenderer>();
		UpdateBounds();
	}

	/// <summary>
	/// Stores the length of each zone in zone order: straight edges are twice the extent and
	/// corners are a quarter circle. For example, extents (2, 1) with radius 1 give 4, π/2, 2, π/2,
	/// 4, π/2, 2, π/2, so the total is 12 + 2π.
	/// </summary>
	public void UpdateBounds()
	{
		extents = rr.CalcExtents();
		// Must be called again whenever the scale changes; UpdateSim does this every tick.
		circumferences[0] = (circumferences[4] = extents.x * 2);
		circumferences[1] = (circumferences[3] = (circumferences[5] = (circumferences[7] = rr.radius * Fix.PiOver2)));
		circumferences[2] = (circumferences[6] = extents.y * 2);
		totalCircum = circumferences[0] * 2 + circumferences[1] * 4 + circumferences[2] * 2;
	}

	public Fix Circumference()
	{
		return totalCircum;
	}

	private Fix totalWidth()
	{
		return extents.x * 2 + rr.radius * 2;
	}

	private Fix totalHeight()
	{
		return extents.y * 2 + rr.radius * 2;
	}

	public DPhysicsRoundedRect DPhysicsShape()
	{
		return rr;
	}

	public SpriteRenderer GetSpriteRenderer()
	{
		return spriteRen;
	}

	/// <summary>
	/// Sorts a point into one of eight zones in the body's local frame. Corner zones return the
	/// direction from the corner centre, and edge zones return the face axis.
	/// </summary>
	private ZoneNormal currentNormalZoned(Vec2 p)
	{
		Fix fix = extents.y;
		Fix fix2 = extents.x;
		Vec2 position = groundBody.position;
		Vec2 up = groundBody.up;
		Vec2 right = groundBody.right;
		Vec2 a = up * fix;
		Vec2 a2 = right * fix2;
		Fix a3 = Vec2.Dot(p - position, right);
		Fix fix3 = Vec2.Dot(p - position, up);
		// Points exactly on a boundary fall into the corner or side zone, because the checks use
		// inclusive comparisons.
		if (a3 <= -fix2)
		{
			if (fix3 >= fix)
			{
				Vec2 from = position - a2 + a;
				return new ZoneNormal(Vec2.NormalizedSafe(p - from), Zone.TOP_LEFT);
			}
			if (fix3 <= -fix)
			{
				Vec2 from2 = position - a2 - a;
				return new ZoneNormal(Vec2.NormalizedSafe(p - from2), Zone.BOT_LEFT);
			}
			return new ZoneNormal(-right, Zone.LEFT);
		}
		if (a3 >= fix2)
		{
			if (fix3 >= fix)
			{
				Vec2 from3 = position + a2 + a;
				return new ZoneNormal(Vec2.NormalizedSafe(p - from3), Zone.TOP_RIGHT);
			}
			if (fix3 <= -fix)
			{
				Vec2 from4 = position + a2 - a;
				return new ZoneNormal(Vec2.NormalizedSafe(p - from4), Zone.BOT_RIGHT);
			}
			return new ZoneNormal(right, Zone.RIGHT);
		}
		// Points inside the inner rectangle are sorted by which side of the centre line they are
		// on, so the normal is only ever up or down.
		if (fix3 >= Fix.Zero)
		{
			return new ZoneNormal(up, Zone.UP);
		}
		return new ZoneNormal(-up, Zone.DOWN);
	}

	public Vec2 currentNormal(PlayerBody body)
	{
		return currentNormalZoned(body.position).normal;
	}

	public bool inCorner(Vec2 pos)
	{
		ZoneNormal zoneNormal = currentNormalZoned(pos);
		// True for any of the four diagonal zones.
		if (zoneNormal.zone != Zone.TOP_LEFT && zoneNormal.zone != Zone.TOP_RIGHT && zoneNormal.zone != Zone.BOT_LEFT)
		{
			return zoneNormal.zone == Zone.BOT_RIGHT;
		}
		return true;
	}

	public Vec2 currentNormal(Vec2 v)
	{
		return currentNormalZoned(v).normal;
	}

	public Vec2 forwardsDirection(PlayerBody body)
	{
		// The surface tangent is the normal rotated by negative i, so positive speed moves the
		// player around the platform in the same direction the zones are ordered.
		return Vec2.MulByNegI(currentNormal(body));
	}

	public Vec2 VelocityAtPos(Vec2 pos)
	{
		Vec2 vec = pos - groundBody.position;
		// This is the velocity of a rigid body at a point: linear velocity plus the angular
		// velocity times the radius, taken along the perpendicular.
		Fix f = Vec2.Magnitude(vec) * groundBody.angularVelocity;
		Vec2 vec2 = Vec2.MulByI(Vec2.NormalizedSafe(vec));
		return f * vec2 + groundBody.velocity;
	}

	/// <summary>
	/// localPlayerPos is a fraction in [0, 1) along the path traced by the player's centre. That
	/// path is the outline grown by playerRadius, so each corner arc gains playerRadius·π/2 and the
	/// whole loop gains playerRadius·2π.
	/// </summary>
	public Vec2 PositionFromLocalPlayerPos(Fix localPlayerPos, Fix playerRadius = default)
	{
		localPlayerPos *= totalCircum + playerRadius * Fix.PiTimes2;
		Fix fix = Fix.Zero;
		for (int i = 0; i < circumferences.Length; i++)
		{
			// a is the distance already covered within zone i.
			Fix a = localPlayerPos - fix;
			fix += circumferences[i];
			switch ((Zone)i)
			{
			case Zone.TOP_RIGHT:
			case Zone.BOT_RIGHT:
			case Zone.BOT_LEFT:
			case Zone.TOP_LEFT:
				fix += playerRadius * Fix.PiOver2;
				break;
			}
			// Zones are skipped until the running total passes the position. A value of 1 or more
			// finds no zone and returns zero.
			if (!(localPlayerPos < fix))
			{
				continue;
			}
			Vec2 position = groundBody.position;
			Vec2 up = groundBody.up;
			Vec2 right = groundBody.right;
			// Corner arcs are traced at the corner radius plus the player radius.
			Fix fix2 = rr.radius + playerRadius;
			Fix a2 = Fix.Zero;
			Fix fix3 = extents.y;
			Fix fix4 = extents.x;
			switch ((Zone)i)
			{
			case Zone.UP:
				return position - right * fix4 + up * (fix3 + fix2) + right * a;
			case Zone.TOP_RIGHT:
				// The arc starts pointing up and turns clockwise toward right.
				a2 = Fix.PiOver2 - a / fix2;
				return position + right * fix4 + up * fix3 + (right * Fix.Cos(a2) + up * Fix.Sin(a2)) * fix2;
			case Zone.RIGHT:
				return position + right * (fix4 + fix2) + up * (fix3 - a);
			case Zone.BOT_RIGHT:
				a2 = -a / fix2;
				return position + right * fix4 - up * fix3 + (right * Fix.Cos(a2) + up * Fix.Sin(a2)) * fix2;
			case Zone.DOWN:
				return position + right * fix4 - up * (fix3 + fix2) - right * a;
			case Zone.BOT_LEFT:
				a2 = Fix.PiOver2 - a / fix2 + Fix.Pi;
				return position - right * fix4 - up * fix3 + (right * Fix.Cos(a2) + up * Fix.Sin(a2)) * fix2;
			case Zone.LEFT:
				return position - right * (fix4 + fix2) + up * (a - fix3);
			case Zone.TOP_LEFT:
				a2 = Fix.Pi - a / fix2;
				return position - right * fix4 + up * fix3 + (right * Fix.Cos(a2) + up * Fix.Sin(a2)) * fix2;
			default:
				return Vec2.zero;
			}
		}
		return Vec2.zero;
	}

	/// <summary>
	/// Inverse of PositionFromLocalPlayerPos. It sums the zones before the point's zone, adds the
	/// offset within that zone, and divides by the same grown loop length.
	/// </summary>
	public Fix LocalPlayerPosFromPos(Vec2 pos, Fix playerRadius = default)
	{
		ZoneNormal zoneNormal = currentNormalZoned(pos);
		Fix fix = Fix.Zero;
		for (int i = 0; i < (int)zoneNormal.zone; i++)
		{
			fix += circumferences[i];
			switch ((Zone)i)
			{
			case Zone.TOP_RIGHT:
			case Zone.BOT_RIGHT:
			case Zone.BOT_LEFT:
			case Zone.TOP_LEFT:
				fix += playerRadius * Fix.PiOver2;
				break;
			}
		}
		Vec2 position = groundBody.position;
		Vec2 up = groundBody.up;
		Vec2 right = groundBody.right;
		Fix fix2 = rr.radius + playerRadius;
		Fix fix3 = extents.y;
		Fix fix4 = extents.x;
		// Offsets are measured from the closest point on the platform's own outline, not from the
		// player's centre.
		Vec2 closestPoint = GetClosestPoint(pos);
		Fix f;
		switch (zoneNormal.zone)
		{
		case Zone.UP:
		{
			Vec2 b2 = position + up * (fix3 + rr.radius) - right * fix4;
			f = fix + Vec2.Distance(b2, closestPoint);
			break;
		}
		case Zone.TOP_RIGHT:
		{
			Vec2 b3 = position + up * fix3 + right * fix4;
			// On a corner arc, the angle from the arc's starting direction is multiplied by the
			// grown radius, so the result stays on the same scale as the forward mapping.
			f = fix + Fix.Abs(Tools.Angle2(up, closestPoint - b3) * fix2);
			break;
		}
		case Zone.RIGHT:
		{
			Vec2 b6 = position + up * fix3 + right * (fix4 + rr.radius);
			f = fix + Vec2.Distance(b6, closestPoint);
			break;
		}
		case Zone.BOT_RIGHT:
		{
			Vec2 b5 = position - up * fix3 + right * fix4;
			f = fix + Fix.Abs(Tools.Angle2(right, closestPoint - b5) * fix2);
			break;
		}
		case Zone.DOWN:
		{
			Vec2 b2 = position - up * (fix3 + rr.radius) + right * fix4;
			f = fix + Vec2.Distance(b2, closestPoint);
			break;
		}
		case Zone.BOT_LEFT:
		{
			Vec2 b3 = position - up * fix3 - right * fix4;
			f = fix + Fix.Abs(Tools.Angle2(-up, closestPoint - b3) * fix2);
			break;
		}
		case Zone.LEFT:
		{
			Vec2 b4 = position - up * fix3 - right * (fix4 + rr.radius);
			f = fix + Vec2.Distance(b4, closestPoint);
			break;
		}
		case Zone.TOP_LEFT:
		{
			Vec2 v2 = position + up * fix3 - right * fix4;
			f = fix + Fix.Abs(Tools.Angle2(-right, closestPoint - v2) * fix2);
			break;
		}
		default:
			return Fix.Zero;
		}
		// Gives a fraction of the loop in [0, 1).
		return f / (totalCircum + playerRadius * Fix.PiTimes2);
	}

	/// <summary>
	/// Returns a new loop fraction. When a hit buffer is given, speed is capped by the distance a
	/// raycast finds to the nearest blocking rounded rect.
	/// </summary>
	public Fix moveAlongSurface(PlayerBody body, Fix playerRadius, Fix speed, Fix deltaTime, Fix localPlatFormPos, ref RaycastHit2D[] hitsBuffer)
	{
		Fix f = speed;
		if (hitsBuffer != null)
		{
			Vec2 direction = forwardsDirection(body);
			f = Fix.Min(maxMovementAllowed(playerRadius, body.position, speed * direction, deltaTime, ref hitsBuffer, out var _), Fix.Abs(speed));
			f *= (Fix)Fix.Sign(speed);
		}
		f *= deltaTime;
		Fix y = totalCircum + playerRadius * Fix.PiTimes2;
		// One is added before the modulo so that backward moves wrap into [0, 1) instead of going
		// negative.
		return Fix.SlowMod(Fix.One + localPlatFormPos + f / y, Fix.One);
	}

	public Fix moveAlongSurfaceMultiple(PlayerBody body, Fix playerRadius, Fix speed, Fix deltaTime, Fix localPlatFormPos, Vec2 pos2, Fix radius2, ref RaycastHit2D[] hitsBuffer)
	{
		Fix f = speed;
		if (hitsBuffer != null)
		{
			Vec2 direction = forwardsDirection(body);
			f = Fix.Min(maxMovementAllowed(playerRadius, body.position, speed * direction, deltaTime, ref hitsBuffer, out var _), Fix.Abs(speed));
			// This takes the smaller of the two limits, so both bodies' raycasts have an effect.
			f = Fix.Min(maxMovementAllowed(radius2, pos2, speed * direction, deltaTime, ref hitsBuffer, out var _), f);
			f *= (Fix)Fix.Sign(speed);
		}
		f *= deltaTime;
		Fix y = totalCircum + playerRadius * Fix.PiTimes2;
		return Fix.SlowMod(Fix.One + localPlatFormPos + f / y, Fix.One);
	}

	public Fix externalForceAlongSurface(PlayerBody body)
	{
		Vec2 b = forwardsDirection(body);
		return Vec2.Dot(body.externalVelocity, b);
	}

	/// <summary>
	/// Speed is turned into a distance for this step first. If another platform lies closer than
	/// that distance, blockingPlatform is set and the leftover distance, keeping its sign, is put
	/// in remainingMovement.
	/// </summary>
	public Fix PlatformHopMove(PlayerBody body, Fix playerRadius, Fix speed, Fix deltaTime, Fix localPlatFormPos, ref RaycastHit2D[] hitsBuffer, ref int[] disAllowedPlatformIds, out StickyRoundedRectangle blockingPlatform, out Fix remainingMovement)
	{
		speed *= deltaTime;
		Fix fix = speed;
		remainingMovement = Fix.Zero;
		blockingPlatform = null;
		if (hitsBuffer != null)
		{
			Vec2 direction = forwardsDirection(body);
			Vec2 position = PositionFromLocalPlayerPos(localPlatFormPos, playerRadius);
			Fix fix2 = MaxPlatformHoppingMovemementAllowed(playerRadius, position, speed * direction, deltaTime, ref disAllowedPlatformIds, out blockingPlatform);
			// A platform beyond the full step does not block.
			if (Fix.Abs(fix) < fix2)
			{
				blockingPlatform = null;
			}
			fix = Fix.Min(Fix.Abs(speed), fix2);
			remainingMovement = Fix.Abs(fix - Fix.Abs(speed)) * (Fix)Fix.Sign(speed);
			fix *= (Fix)Fix.Sign(speed);
		}
		Fix y = totalCircum + playerRadius * Fix.PiTimes2;
		return Fix.SlowMod(localPlatFormPos + fix / y + Fix.One, Fix.One);
	}

	public void DropAllAttachedPlayers(int dontDropPlayerId, Fix dropForce)
	{
		// Dropping lasts two ticks; AmIdropped reports true for every player except the one
		// excluded.
		dropPlayersForFrames = 2;
		this.dontDropPlayerId = dontDropPlayerId;
		this.dropForce = dropForce;
	}

	public bool AmIdropped(int playerId, out Fix dropForce)
	{
		dropForce = this.dropForce;
		if (dropPlayersForFrames > 0)
		{
			return playerId != dontDropPlayerId;
		}
		return false;
	}

	public Fix moveAlongSurface(PlayerBody body, Fix playerRadius, Fix speed, Fix deltaTime, Fix localPlatFormPos)
	{
		Fix f = speed;
		f *= deltaTime;
		Fix y = totalCircum + playerRadius * Fix.PiTimes2;
		return Fix.SlowMod(Fix.One + localPlatFormPos + f / y, Fix.One);
	}

	private Fix MaxPlatformHoppingMovemementAllowed(Fix playerRadius, Vec2 pos, Vec2 velocity, Fix deltaTime, ref int[] disAllowedPlatformIds, out StickyRoundedRectangle blockingPlatform)
	{
		// This large value stands for "nothing hit"; it is never smaller than a real step.
		Fix y = (Fix)1000000000L;
		blockingPlatform = null;
		Vec2 dir = Vec2.NormalizedSafe(velocity);
		for (int i = 0; i < DetPhysics.Get().roundedRects.Length; i++)
		{
			Fix distance = Fix.Zero;
			Fix fix = Fix.Zero;
			if (Raycast.RayCastRoundedRect(pos, dir, DetPhysics.Get().roundedRects.colliders[i], out distance, out fix))
			{
				bool flag = true;
				for (int j = 0; j < disAllowedPlatformIds.Length; j++)
				{
					FixTransform fixTransform = DetPhysics.Get().roundedRects.physicsParents[i].fixTrans;
					// A platform counts only if it is active, not destroyed, and not in the
					// disallowed list. With an empty list, every platform is skipped.
					flag &= DetPhysics.Get().roundedRects.physicsParents[i].instanceId != disAllowedPlatformIds[j] && fixTransform != null && !fixTransform.IsDestroyed && fixTransform.gameObject.activeSelf;
				}
				if (flag && distance < y)
				{
					y = distance;
					blockingPlatform = DetPhysics.Get().roundedRects.physicsParents[i].fixTrans.GetComponent<StickyRoundedRectangle>();
				}
			}
		}
		return y;
	}

	private Fix maxMovementAllowed(Fix playerRadius, Vec2 pos, Vec2 velocity, Fix deltaTime, ref RaycastHit2D[] hitsBuffer, out StickyRoundedRectangle blockingPlatform)
	{
		Fix y = (Fix)10000000000L;
		// This platform's collider is turned off during the raycasts so they cannot hit itself,
		// then turned back on before returning.
		rr.enabled = false;
		Vec2 v = Vec2.NormalizedSafe(velocity);
		Fix distance = Vec2.Magnitude(velocity) * deltaTime;
		Vec2 vec = playerRadius * v;
		// Three parallel rays are cast from the player's leading edge, from its centre and from
		// each side offset by playerRadius, and the nearest hit wins.
		RaycastInformation raycastInformation = DetPhysics.Get().RaycastToClosestRoundedRect(pos + vec, v, distance);
		RaycastInformation raycastInformation2 = DetPhysics.Get().RaycastToClosestRoundedRect(pos + vec + Vec2.MulByI(vec), v, distance);
		RaycastInformation raycastInformation3 = DetPhysics.Get().RaycastToClosestRoundedRect(pos + vec + Vec2.MulByNegI(vec), v, distance);
		blockingPlatform = null;
		if ((bool)raycastInformation)
		{
			y = raycastInformation.nearDist;
			blockingPlatform = raycastInformation.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
		}
		if ((bool)raycastInformation2 && raycastInformation2.nearDist < y)
		{
			y = raycastInformation2.nearDist;
			blockingPlatform = raycastInformation2.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
		}
		if ((bool)raycastInformation3 && raycastInformation3.nearDist < y)
		{
			y = raycastInformation3.nearDist;
			blockingPlatform = raycastInformation3.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
		}
		rr.enabled = true;
		return y;
	}

	private Fix VectorAngle(Vec2 normal)
	{
		return Fix.Atan2(normal.y, normal.x);
	}

	public GameObject ThisGameObject()
	{
		return base.gameObject;
	}

	/// <summary>
	/// Returns the closest point on the outline for points outside it. Points inside the inner
	/// rectangle are pushed out to the top or bottom face.
	/// </summary>
	public Vec2 GetClosestPoint(Vec2 p)
	{
		Vec2 position = groundBody.position;
		Vec2 up = groundBody.up;
		Vec2 right = groundBody.right;
		Fix x = extents.x;
		Fix y = extents.y;
		Vec2 vec = up * y;
		Vec2 vec2 = right * x;
		Fix a = Vec2.Dot(p - position, right);
		Fix fix = Vec2.Dot(p - position, up);
		if (a <= -x)
		{
			if (fix >= y)
			{
				Vec2 from = position - vec2 + vec;
				// Normalized here is not the safe version, so a point exactly at a corner centre
				// has no defined direction.
				return from + Vec2.Normalized(p - from) * rr.radius;
			}
			if (fix <= -y)
			{
				Vec2 from2 = position - vec2 - vec;
				return from2 + Vec2.Normalized(p - from2) * rr.radius;
			}
			Vec2 vec3 = -right * (x + rr.radius);
			Vec2 vec4 = up * fix;
			return position + vec3 + vec4;
		}
		if (a >= x)
		{
			if (fix >= y)
			{
				Vec2 from3 = position + vec2 + vec;
				return from3 + Vec2.Normalized(p - from3) * rr.radius;
			}
			if (fix <= -y)
			{
				Vec2 from4 = position + vec2 - vec;
				return from4 + Vec2.Normalized(p - from4) * rr.radius;
			}
			Vec2 vec5 = right * (x + rr.radius);
			Vec2 vec6 = up * fix;
			return position + vec5 + vec6;
		}
		if (fix >= Fix.Zero)
		{
			Vec2 vec7 = right * a;
			Vec2 vec8 = up * (y + rr.radius);
			return position + vec7 + vec8;
		}
		Vec2 vec9 = right * a;
		Vec2 vec10 = -up * (y + rr.radius);
		return position + vec9 + vec10;
	}

	public bool ContainsPoint(Vec2 point)
	{
		Fix x = extents.x;
		Fix y = extents.y;
		Vec2 position = groundBody.position;
		Vec2 vec = groundBody.up * y;
		Vec2 vec2 = groundBody.right * x;
		Vec2 vec3 = position + vec2 + vec;
		Vec2 vec4 = position + vec2 - vec;
		Vec2 vec5 = position - vec2 - vec;
		Vec2 vec6 = position - vec2 + vec;
		// A point is inside if it lies within any corner circle or within either of the two inner
		// cross rectangles.
		if (Vec2.Distance(point, vec3) <= rr.radius || Vec2.Distance(point, vec4) <= rr.radius || Vec2.Distance(point, vec5) <= rr.radius || Vec2.Distance(point, vec6) <= rr.radius)
		{
			return true;
		}
		return innerRectanglesContain(point);
	}

	private bool innerRectanglesContain(Vec2 point)
	{
		Vec2 position = groundBody.position;
		Vec2 up = groundBody.up;
		Vec2 right = groundBody.right;
		Fix x = extents.x;
		Fix y = extents.y;
		Fix a = Vec2.Dot(position - point, right);
		Fix fix = Vec2.Dot(position - point, up);
		// The cross is the full width by the core height plus the core width by the full height.
		// The rounded corners outside the circles are excluded.
		if (Fix.Abs(a) <= totalWidth() * (Fix)0.5f && Fix.Abs(fix) <= totalHeight() * (Fix)0.5f)
		{
			if (Fix.Abs(a) <= x)
			{
				return true;
			}
			if (Fix.Abs(fix) <= y)
			{
				return true;
			}
		}
		return false;
	}

	public Corners GetBoundingRect()
	{
		Fix x = extents.x;
		Fix y = extents.y;
		Vec2 position = groundBody.position;
		Vec2 vec = groundBody.up * (y + rr.radius);
		Vec2 vec2 = groundBody.right * (x + rr.radius);
		Vec2 tl = position - vec2 + vec;
		Vec2 tr = position + vec2 + vec;
		Vec2 bl = position - vec2 - vec;
		Vec2 br = position + vec2 - vec;
		return new Corners(tl, tr, bl, br);
	}

	public BoplBody GetGroundBody()
	{
		return groundBody;
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		// The counters stop at -1, so they do not keep decreasing forever.
		if (dropPlayersForFrames >= 0)
		{
			dropPlayersForFrames--;
		}
		if (pickupPlayerFrames >= 0)
		{
			pickupPlayerFrames--;
		}
		rr.timeSinceLastScaledUp += simDeltaTime * GameTime.PlayerTimeScale;
		// A grown platform eases back toward its base scale once the timer passes the limit, or
		// during sudden death. It never shrinks while time is stopped.
		if ((rr.timeSinceLastScaledUp > Constants.timeUntilPlatformsReturnToOriginalSize || GameSessionHandler.SuddenDeathInProgress) && rr.Scale > baseScaleForPlatform && !GameTime.IsTimeStopped())
		{
			// Lerping by the delta time each tick gives an exponential-like approach that never
			// quite reaches the base scale.
			rr.Scale = Fix.Lerp(rr.Scale, baseScaleForPlatform, simDeltaTime);
		}
		UpdateBounds();
	}

	public void alignRotation(PlayerBody body)
	{
		Vec2 a = currentNormal(body);
		body.up = a;
		// 57.29578 converts radians to degrees.
		body.transform.rotation = Quaternion.AngleAxis((float)body.rotation * 57.29578f, Vector3.forward);
	}

	public void alignRotation(BoplBody body)
	{
		Vec2 a = currentNormal(body.position);
		body.up = a;
		body.transform.rotation = Quaternion.AngleAxis((float)body.rotation * 57.29578f, Vector3.forward);
	}
}
