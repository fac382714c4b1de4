/*
 * Treats a rounded-rectangle platform as a closed loop that players stick to, measured by a
 * fraction in [0,1) that runs clockwise from the left end of the top edge through eight zones:
 * four straight edges and four quarter-circle corners. UpdateBounds caches each zone's length.
 * PositionFromLocalPlayerPos and LocalPlayerPosFromPos convert between the fraction and a world
 * point, widening each corner arc by the player's radius so the player's centre follows an offset
 * path. The move methods advance the fraction, optionally capped by raycasts, and wrap it back
 * into range, while UpdateSim counts down the drop and pickup windows, eases an enlarged platform
 * back to its base scale and refreshes the bounds.
 */
using BoplFixedMath;
using UnityEngine;

[RequireComponent(typeof(DPhysicsRoundedRect))]
[SelectionBase]
public class StickyRoundedRectangle : MonoUpdatable
{
	/// <summary>
	/// Corners of the outer rectangle, corner radius included, as returned by GetBoundingRect.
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
	/// Zone values run clockwise from the top edge and double as indices into circumferences, so
	/// both loop-walking methods depend on this order; odd values are the corner arcs.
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

	/// <summary>
	/// While this is above zero, pickUpPlayersInsteadOfSquish is true; UpdateSim lowers it by one
	/// per tick until it reaches -1.
	/// </summary>
	[HideInInspector]
	public int pickupPlayerFrames;

	[HideInInspector]
	public DuplicatePlatformEffect currentDuplicatePlatformEffect;

	private SpriteRenderer spriteRen;

	/// <summary>
	/// Surface length of each zone without any player radius: straight edges are twice the matching
	/// extent, and corners are quarter arcs of rr.radius.
	/// </summary>
	private Fix[] circumferences = new Fix[8];

	private Fix totalCircum;

	/// <summary>
	/// Half-width and half-height of the inner rectangle, before the corner radius is added around
	/// it.
	/// </summary>
	private Vec2 extents;

	private static Fix epsilon = (Fix)1E-05f;

	/// <summary>
	/// Player id that AmIdropped leaves out while a drop window is open; it stays -1 until
	/// DropAllAttachedPlayers sets it.
	/// </summary>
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
	/// Example: extents (2, 1) and radius 0.5 give edge lengths of 4 and 2 and corner arcs of about
	/// 0.785, so totalCircum = 4*2 + 0.785*4 + 2*2, about 15.14.
	/// </summary>
	public void UpdateBounds()
	{
		extents = rr.CalcExtents();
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
	/// Projects p onto the body's right and up axes to get local coordinates, then picks a zone. A
	/// point beyond both half-extents is in a corner, and its normal points from that corner's arc
	/// centre to p. A point beyond only the half-width is LEFT or RIGHT. Anything else, including a
	/// point inside the inner rectangle, is UP or DOWN by the sign of localY. Example: half-extents
	/// (2, 1) and local p (3, 2) give TOP_RIGHT, with the normal along (1, 1) normalised.
	/// </summary>
	private ZoneNormal currentNormalZoned(Vec2 p)
	{
		Fix halfHeight = extents.y;
		Fix halfWidth = extents.x;
		Vec2 position = groundBody.position;
		Vec2 up = groundBody.up;
		Vec2 right = groundBody.right;
		Vec2 upOffset = up * halfHeight;
		Vec2 rightOffset = right * halfWidth;
		Fix localX = Vec2.Dot(p - position, right);
		Fix localY = Vec2.Dot(p - position, up);
		if (localX <= -halfWidth)
		{
			if (localY >= halfHeight)
			{
				Vec2 topLeftCenter = position - rightOffset + upOffset;
				return new ZoneNormal(Vec2.NormalizedSafe(p - topLeftCenter), Zone.TOP_LEFT);
			}
			if (localY <= -halfHeight)
			{
				Vec2 bottomLeftCenter = position - rightOffset - upOffset;
				return new ZoneNormal(Vec2.NormalizedSafe(p - bottomLeftCenter), Zone.BOT_LEFT);
			}
			return new ZoneNormal(-right, Zone.LEFT);
		}
		if (localX >= halfWidth)
		{
			if (localY >= halfHeight)
			{
				Vec2 topRightCenter = position + rightOffset + upOffset;
				return new ZoneNormal(Vec2.NormalizedSafe(p - topRightCenter), Zone.TOP_RIGHT);
			}
			if (localY <= -halfHeight)
			{
				Vec2 bottomRightCenter = position + rightOffset - upOffset;
				return new ZoneNormal(Vec2.NormalizedSafe(p - bottomRightCenter), Zone.BOT_RIGHT);
			}
			return new ZoneNormal(right, Zone.RIGHT);
		}
		if (localY >= Fix.Zero)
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

	/// <summary>
	/// Along a straight edge this stays constant; on a corner it changes with the body's angle
	/// around the arc centre, because the normal does.
	/// </summary>
	public Vec2 forwardsDirection(PlayerBody body)
	{
		return Vec2.MulByNegI(currentNormal(body));
	}

	/// <summary>
	/// Point velocity of the platform: its linear velocity plus |fromCenter| times angularVelocity
	/// along the tangent from MulByI. Example: a point 2 units from the centre of a body spinning
	/// at 0.5 gains a tangential speed of 1.
	/// </summary>
	public Vec2 VelocityAtPos(Vec2 pos)
	{
		Vec2 fromCenter = pos - groundBody.position;
		Fix tangentialSpeed = Vec2.Magnitude(fromCenter) * groundBody.angularVelocity;
		Vec2 tangent = Vec2.MulByI(Vec2.NormalizedSafe(fromCenter));
		return tangentialSpeed * tangent + groundBody.velocity;
	}

	/// <summary>
	/// The fraction is scaled to a distance over the offset path, whose corner arcs have radius
	/// rr.radius + playerRadius. The loop finds the first zone whose end lies past that distance,
	/// and distanceInZone is how far into that zone it reaches. Straight zones step along the edge;
	/// corner zones turn distanceInZone / arcRadius radians clockwise from the arc's start
	/// direction.
	/// </summary>
	public Vec2 PositionFromLocalPlayerPos(Fix localPlayerPos, Fix playerRadius = default)
	{
		localPlayerPos *= totalCircum + playerRadius * Fix.PiTimes2;
		Fix runningTotal = Fix.Zero;
		for (int i = 0; i < circumferences.Length; i++)
		{
			// distanceInZone is the distance already covered within zone i.
			Fix distanceInZone = localPlayerPos - runningTotal;
			runningTotal += circumferences[i];
			switch ((Zone)i)
			{
			case Zone.TOP_RIGHT:
			case Zone.BOT_RIGHT:
			case Zone.BOT_LEFT:
			case Zone.TOP_LEFT:
				// On the offset path each corner is longer by a quarter of 2π·playerRadius, which
				// matches the PiTimes2 term added to the loop length.
				runningTotal += playerRadius * Fix.PiOver2;
				break;
			}
			if (!(localPlayerPos < runningTotal))
			{
				continue;
			}
			Vec2 position = groundBody.position;
			Vec2 up = groundBody.up;
			Vec2 right = groundBody.right;
			Fix arcRadius = rr.radius + playerRadius;
			Fix angle = Fix.Zero;
			Fix halfHeight = extents.y;
			Fix halfWidth = extents.x;
			switch ((Zone)i)
			{
			case Zone.UP:
				// Example: extents (2, 1), radius 0.5 and playerRadius 0.5 give a loop of about
				// 18.28. A fraction of 0.1 is 1.828 into UP, so the local point is (-2 + 1.828, 1
				// + 1) = (-0.172, 2).
				return position - right * halfWidth + up * (halfHeight + arcRadius) + right * distanceInZone;
			case Zone.TOP_RIGHT:
				angle = Fix.PiOver2 - distanceInZone / arcRadius;
				return position + right * halfWidth + up * halfHeight + (right * Fix.Cos(angle) + up * Fix.Sin(angle)) * arcRadius;
			case Zone.RIGHT:
				return position + right * (halfWidth + arcRadius) + up * (halfHeight - distanceInZone);
			case Zone.BOT_RIGHT:
				angle = -distanceInZone / arcRadius;
				return position + right * halfWidth - up * halfHeight + (right * Fix.Cos(angle) + up * Fix.Sin(angle)) * arcRadius;
			case Zone.DOWN:
				return position + right * halfWidth - up * (halfHeight + arcRadius) - right * distanceInZone;
			case Zone.BOT_LEFT:
				angle = Fix.PiOver2 - distanceInZone / arcRadius + Fix.Pi;
				return position - right * halfWidth - up * halfHeight + (right * Fix.Cos(angle) + up * Fix.Sin(angle)) * arcRadius;
			case Zone.LEFT:
				return position - right * (halfWidth + arcRadius) + up * (distanceInZone - halfHeight);
			case Zone.TOP_LEFT:
				angle = Fix.Pi - distanceInZone / arcRadius;
				return position - right * halfWidth + up * halfHeight + (right * Fix.Cos(angle) + up * Fix.Sin(angle)) * arcRadius;
			default:
				return Vec2.zero;
			}
		}
		// Reached when the scaled position is at or past the loop's end, as with a fraction of 1
		// or more, and the result is then the zero vector.
		return Vec2.zero;
	}

	/// <summary>
	/// Inverse of PositionFromLocalPlayerPos. It sums the lengths of the zones before pos's zone,
	/// with the same playerRadius growth on corners, then adds the distance into that zone measured
	/// at the closest surface point. Straight zones use the distance from the edge's starting end;
	/// corners use the absolute angle from the arc's start direction times arcRadius. The total is
	/// divided by the offset loop length to give a fraction.
	/// </summary>
	public Fix LocalPlayerPosFromPos(Vec2 pos, Fix playerRadius = default)
	{
		ZoneNormal zoneNormal = currentNormalZoned(pos);
		Fix zoneStart = Fix.Zero;
		for (int i = 0; i < (int)zoneNormal.zone; i++)
		{
			zoneStart += circumferences[i];
			switch ((Zone)i)
			{
			case Zone.TOP_RIGHT:
			case Zone.BOT_RIGHT:
			case Zone.BOT_LEFT:
			case Zone.TOP_LEFT:
				zoneStart += playerRadius * Fix.PiOver2;
				break;
			}
		}
		Vec2 position = groundBody.position;
		Vec2 up = groundBody.up;
		Vec2 right = groundBody.right;
		Fix arcRadius = rr.radius + playerRadius;
		Fix halfHeight = extents.y;
		Fix halfWidth = extents.x;
		Vec2 closestPoint = GetClosestPoint(pos);
		Fix distanceAlong;
		switch (zoneNormal.zone)
		{
		case Zone.UP:
		{
			// Edge start points lie on the surface itself (rr.radius), as does closestPoint, so
			// the distance between them equals the offset along the edge.
			Vec2 edgeStart = position + up * (halfHeight + rr.radius) - right * halfWidth;
			distanceAlong = zoneStart + Vec2.Distance(edgeStart, closestPoint);
			break;
		}
		case Zone.TOP_RIGHT:
		{
			Vec2 cornerCenter = position + up * halfHeight + right * halfWidth;
			distanceAlong = zoneStart + Fix.Abs(Tools.Angle2(up, closestPoint - cornerCenter) * arcRadius);
			break;
		}
		case Zone.RIGHT:
		{
			Vec2 edgeStart = position + up * halfHeight + right * (halfWidth + rr.radius);
			distanceAlong = zoneStart + Vec2.Distance(edgeStart, closestPoint);
			break;
		}
		case Zone.BOT_RIGHT:
		{
			Vec2 cornerCenter = position - up * halfHeight + right * halfWidth;
			distanceAlong = zoneStart + Fix.Abs(Tools.Angle2(right, closestPoint - cornerCenter) * arcRadius);
			break;
		}
		case Zone.DOWN:
		{
			Vec2 edgeStart = position - up * (halfHeight + rr.radius) + right * halfWidth;
			distanceAlong = zoneStart + Vec2.Distance(edgeStart, closestPoint);
			break;
		}
		case Zone.BOT_LEFT:
		{
			Vec2 cornerCenter = position - up * halfHeight - right * halfWidth;
			distanceAlong = zoneStart + Fix.Abs(Tools.Angle2(-up, closestPoint - cornerCenter) * arcRadius);
			break;
		}
		case Zone.LEFT:
		{
			Vec2 edgeStart = position - up * halfHeight - right * (halfWidth + rr.radius);
			distanceAlong = zoneStart + Vec2.Distance(edgeStart, closestPoint);
			break;
		}
		case Zone.TOP_LEFT:
		{
			Vec2 cornerCenter = position + up * halfHeight - right * halfWidth;
			distanceAlong = zoneStart + Fix.Abs(Tools.Angle2(-right, closestPoint - cornerCenter) * arcRadius);
			break;
		}
		default:
			return Fix.Zero;
		}
		return distanceAlong / (totalCircum + playerRadius * Fix.PiTimes2);
	}

	/// <summary>
	/// Turns a signed speed into a change of the loop fraction. With a hitsBuffer, the magnitude is
	/// capped by maxMovementAllowed along the forward direction and then given speed's sign back; a
	/// null hitsBuffer skips that cap. Adding One before SlowMod keeps small negative steps in
	/// range: a position of 0.02 with a step of -0.05 gives 0.97.
	/// </summary>
	public Fix moveAlongSurface(PlayerBody body, Fix playerRadius, Fix speed, Fix deltaTime, Fix localPlatFormPos, ref RaycastHit2D[] hitsBuffer)
	{
		Fix movement = speed;
		if (hitsBuffer != null)
		{
			Vec2 direction = forwardsDirection(body);
			movement = Fix.Min(maxMovementAllowed(playerRadius, body.position, speed * direction, deltaTime, ref hitsBuffer, out var _), Fix.Abs(speed));
			movement *= (Fix)Fix.Sign(speed);
		}
		movement *= deltaTime;
		Fix loopLength = totalCircum + playerRadius * Fix.PiTimes2;
		return Fix.SlowMod(Fix.One + localPlatFormPos + movement / loopLength, Fix.One);
	}

	public Fix moveAlongSurfaceMultiple(PlayerBody body, Fix playerRadius, Fix speed, Fix deltaTime, Fix localPlatFormPos, Vec2 pos2, Fix radius2, ref RaycastHit2D[] hitsBuffer)
	{
		Fix movement = speed;
		if (hitsBuffer != null)
		{
			Vec2 direction = forwardsDirection(body);
			movement = Fix.Min(maxMovementAllowed(playerRadius, body.position, speed * direction, deltaTime, ref hitsBuffer, out var _), Fix.Abs(speed));
			// This takes the smaller of the two limits, so both bodies' raycasts have an effect.
			movement = Fix.Min(maxMovementAllowed(radius2, pos2, speed * direction, deltaTime, ref hitsBuffer, out var _), movement);
			movement *= (Fix)Fix.Sign(speed);
		}
		movement *= deltaTime;
		Fix loopLength = totalCircum + playerRadius * Fix.PiTimes2;
		return Fix.SlowMod(Fix.One + localPlatFormPos + movement / loopLength, Fix.One);
	}

	/// <summary>
	/// Signed component of the body's external velocity along the forward direction.
	/// </summary>
	public Fix externalForceAlongSurface(PlayerBody body)
	{
		Vec2 forward = forwardsDirection(body);
		return Vec2.Dot(body.externalVelocity, forward);
	}

	/// <summary>
	/// Unlike moveAlongSurface, speed is turned into a distance first, so it can be compared
	/// directly with the ray distance to the nearest allowed platform. blockingPlatform is kept
	/// only when the step reaches that platform, and remainingMovement carries the unused part with
	/// speed's sign. Example: a step of -0.3 with a platform 0.1 away moves -0.1 and leaves -0.2.
	/// </summary>
	public Fix PlatformHopMove(PlayerBody body, Fix playerRadius, Fix speed, Fix deltaTime, Fix localPlatFormPos, ref RaycastHit2D[] hitsBuffer, ref int[] disAllowedPlatformIds, out StickyRoundedRectangle blockingPlatform, out Fix remainingMovement)
	{
		speed *= deltaTime;
		Fix movement = speed;
		remainingMovement = Fix.Zero;
		blockingPlatform = null;
		if (hitsBuffer != null)
		{
			Vec2 direction = forwardsDirection(body);
			Vec2 position = PositionFromLocalPlayerPos(localPlatFormPos, playerRadius);
			Fix maxAllowed = MaxPlatformHoppingMovemementAllowed(playerRadius, position, speed * direction, deltaTime, ref disAllowedPlatformIds, out blockingPlatform);
			if (Fix.Abs(movement) < maxAllowed)
			{
				blockingPlatform = null;
			}
			movement = Fix.Min(Fix.Abs(speed), maxAllowed);
			remainingMovement = Fix.Abs(movement - Fix.Abs(speed)) * (Fix)Fix.Sign(speed);
			movement *= (Fix)Fix.Sign(speed);
		}
		Fix loopLength = totalCircum + playerRadius * Fix.PiTimes2;
		return Fix.SlowMod(localPlatFormPos + movement / loopLength + Fix.One, Fix.One);
	}

	/// <summary>
	/// Opens a drop window: with the counter at 2, AmIdropped reports true until two UpdateSim
	/// ticks have brought it down to 0.
	/// </summary>
	public void DropAllAttachedPlayers(int dontDropPlayerId, Fix dropForce)
	{
		dropPlayersForFrames = 2;
		this.dontDropPlayerId = dontDropPlayerId;
		this.dropForce = dropForce;
	}

	/// <summary>
	/// dropForce is handed out even when the answer is false; while the window is open, only the
	/// exempt player id gets false.
	/// </summary>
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
		Fix movement = speed;
		movement *= deltaTime;
		Fix loopLength = totalCircum + playerRadius * Fix.PiTimes2;
		return Fix.SlowMod(Fix.One + localPlatFormPos + movement / loopLength, Fix.One);
	}

	/// <summary>
	/// Casts one ray along velocity against every registered rounded rectangle and returns the
	/// nearest accepted hit distance, or 1e9 if no hit is accepted. A hit is rejected when, for any
	/// entry of disAllowedPlatformIds, the entry matches its parent's id or its transform is
	/// missing, destroyed or inactive.
	/// </summary>
	private Fix MaxPlatformHoppingMovemementAllowed(Fix playerRadius, Vec2 pos, Vec2 velocity, Fix deltaTime, ref int[] disAllowedPlatformIds, out StickyRoundedRectangle blockingPlatform)
	{
		Fix closestDistance = (Fix)1000000000L;
		blockingPlatform = null;
		Vec2 dir = Vec2.NormalizedSafe(velocity);
		for (int i = 0; i < DetPhysics.Get().roundedRects.Length; i++)
		{
			Fix distance = Fix.Zero;
			Fix farDistance = Fix.Zero;
			if (Raycast.RayCastRoundedRect(pos, dir, DetPhysics.Get().roundedRects.colliders[i], out distance, out farDistance))
			{
				bool allowed = true;
				for (int j = 0; j < disAllowedPlatformIds.Length; j++)
				{
					FixTransform fixTransform = DetPhysics.Get().roundedRects.physicsParents[i].fixTrans;
					allowed &= DetPhysics.Get().roundedRects.physicsParents[i].instanceId != disAllowedPlatformIds[j] && fixTransform != null && !fixTransform.IsDestroyed && fixTransform.gameObject.activeSelf;
				}
				if (allowed && distance < closestDistance)
				{
					closestDistance = distance;
					blockingPlatform = DetPhysics.Get().roundedRects.physicsParents[i].fixTrans.GetComponent<StickyRoundedRectangle>();
				}
			}
		}
		return closestDistance;
	}

	/// <summary>
	/// Casts three rays of length |velocity|·deltaTime from a point playerRadius ahead of pos: one
	/// from that point, and two from it shifted by MulByI and MulByNegI of the lead offset. The
	/// nearest hit wins and its platform is reported; with no hit the result is 1e10.
	/// </summary>
	private Fix maxMovementAllowed(Fix playerRadius, Vec2 pos, Vec2 velocity, Fix deltaTime, ref RaycastHit2D[] hitsBuffer, out StickyRoundedRectangle blockingPlatform)
	{
		Fix closestDistance = (Fix)10000000000L;
		// This platform's own shape is disabled only while the three rays are cast, and it has to
		// be re-enabled before returning.
		rr.enabled = false;
		Vec2 direction = Vec2.NormalizedSafe(velocity);
		Fix distance = Vec2.Magnitude(velocity) * deltaTime;
		Vec2 leadOffset = playerRadius * direction;
		RaycastInformation centerHit = DetPhysics.Get().RaycastToClosestRoundedRect(pos + leadOffset, direction, distance);
		RaycastInformation leftHit = DetPhysics.Get().RaycastToClosestRoundedRect(pos + leadOffset + Vec2.MulByI(leadOffset), direction, distance);
		RaycastInformation rightHit = DetPhysics.Get().RaycastToClosestRoundedRect(pos + leadOffset + Vec2.MulByNegI(leadOffset), direction, distance);
		blockingPlatform = null;
		if ((bool)centerHit)
		{
			closestDistance = centerHit.nearDist;
			blockingPlatform = centerHit.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
		}
		if ((bool)leftHit && leftHit.nearDist < closestDistance)
		{
			closestDistance = leftHit.nearDist;
			blockingPlatform = leftHit.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
		}
		if ((bool)rightHit && rightHit.nearDist < closestDistance)
		{
			closestDistance = rightHit.nearDist;
			blockingPlatform = rightHit.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
		}
		rr.enabled = true;
		return closestDistance;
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
	/// Uses the same zone split as currentNormalZoned and projects p onto the surface, either onto
	/// a corner circle of rr.radius or straight across to an edge line. Points inside the inner
	/// rectangle go to the top or bottom edge by the sign of localY; for example, half-extents (2,
	/// 1), radius 0.5 and local p (1, 0.2) give local (1, 1.5).
	/// </summary>
	public Vec2 GetClosestPoint(Vec2 p)
	{
		Vec2 position = groundBody.position;
		Vec2 up = groundBody.up;
		Vec2 right = groundBody.right;
		Fix halfWidth = extents.x;
		Fix halfHeight = extents.y;
		Vec2 upOffset = up * halfHeight;
		Vec2 rightOffset = right * halfWidth;
		Fix localX = Vec2.Dot(p - position, right);
		Fix localY = Vec2.Dot(p - position, up);
		if (localX <= -halfWidth)
		{
			if (localY >= halfHeight)
			{
				Vec2 topLeftCenter = position - rightOffset + upOffset;
				return topLeftCenter + Vec2.Normalized(p - topLeftCenter) * rr.radius;
			}
			if (localY <= -halfHeight)
			{
				Vec2 bottomLeftCenter = position - rightOffset - upOffset;
				return bottomLeftCenter + Vec2.Normalized(p - bottomLeftCenter) * rr.radius;
			}
			Vec2 toLeftEdge = -right * (halfWidth + rr.radius);
			Vec2 alongLeftEdge = up * localY;
			return position + toLeftEdge + alongLeftEdge;
		}
		if (localX >= halfWidth)
		{
			if (localY >= halfHeight)
			{
				Vec2 topRightCenter = position + rightOffset + upOffset;
				return topRightCenter + Vec2.Normalized(p - topRightCenter) * rr.radius;
			}
			if (localY <= -halfHeight)
			{
				Vec2 bottomRightCenter = position + rightOffset - upOffset;
				return bottomRightCenter + Vec2.Normalized(p - bottomRightCenter) * rr.radius;
			}
			Vec2 toRightEdge = right * (halfWidth + rr.radius);
			Vec2 alongRightEdge = up * localY;
			return position + toRightEdge + alongRightEdge;
		}
		if (localY >= Fix.Zero)
		{
			Vec2 alongTopEdge = right * localX;
			Vec2 toTopEdge = up * (halfHeight + rr.radius);
			return position + alongTopEdge + toTopEdge;
		}
		Vec2 alongBottomEdge = right * localX;
		Vec2 toBottomEdge = -up * (halfHeight + rr.radius);
		return position + alongBottomEdge + toBottomEdge;
	}

	/// <summary>
	/// A point is inside if it lies within rr.radius of any corner centre or within the cross shape
	/// tested by innerRectanglesContain; all bounds are inclusive.
	/// </summary>
	public bool ContainsPoint(Vec2 point)
	{
		Fix halfWidth = extents.x;
		Fix halfHeight = extents.y;
		Vec2 position = groundBody.position;
		Vec2 upOffset = groundBody.up * halfHeight;
		Vec2 rightOffset = groundBody.right * halfWidth;
		Vec2 topRightCenter = position + rightOffset + upOffset;
		Vec2 bottomRightCenter = position + rightOffset - upOffset;
		Vec2 bottomLeftCenter = position - rightOffset - upOffset;
		Vec2 topLeftCenter = position - rightOffset + upOffset;
		if (Vec2.Distance(point, topRightCenter) <= rr.radius || Vec2.Distance(point, bottomRightCenter) <= rr.radius || Vec2.Distance(point, bottomLeftCenter) <= rr.radius || Vec2.Distance(point, topLeftCenter) <= rr.radius)
		{
			return true;
		}
		return innerRectanglesContain(point);
	}

	/// <summary>
	/// Checks the outer box (half-extents plus radius), then requires the point to lie within the
	/// inner half-width or the inner half-height. That leaves out the four corner squares, which
	/// the corner circles in ContainsPoint cover. Only absolute offsets are compared, so the sign
	/// of position - point does not matter.
	/// </summary>
	private bool innerRectanglesContain(Vec2 point)
	{
		Vec2 position = groundBody.position;
		Vec2 up = groundBody.up;
		Vec2 right = groundBody.right;
		Fix halfWidth = extents.x;
		Fix halfHeight = extents.y;
		Fix offsetX = Vec2.Dot(position - point, right);
		Fix offsetY = Vec2.Dot(position - point, up);
		if (Fix.Abs(offsetX) <= totalWidth() * (Fix)0.5f && Fix.Abs(offsetY) <= totalHeight() * (Fix)0.5f)
		{
			if (Fix.Abs(offsetX) <= halfWidth)
			{
				return true;
			}
			if (Fix.Abs(offsetY) <= halfHeight)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The corners follow the body's rotation, so the rectangle is no longer axis-aligned once the
	/// platform turns.
	/// </summary>
	public Corners GetBoundingRect()
	{
		Fix halfWidth = extents.x;
		Fix halfHeight = extents.y;
		Vec2 position = groundBody.position;
		Vec2 outerUp = groundBody.up * (halfHeight + rr.radius);
		Vec2 outerRight = groundBody.right * (halfWidth + rr.radius);
		Vec2 tl = position - outerRight + outerUp;
		Vec2 tr = position + outerRight + outerUp;
		Vec2 bl = position - outerRight - outerUp;
		Vec2 br = position + outerRight - outerUp;
		return new Corners(tl, tr, bl, br);
	}

	public BoplBody GetGroundBody()
	{
		return groundBody;
	}

	/// <summary>
	/// Both counters stop at -1. The scale-up timer advances by simDeltaTime times the player time
	/// scale. Shrinking starts once the timer passes the constant or sudden death is on, but never
	/// while time is stopped or once Scale is at or below the base scale.
	/// </summary>
	public override void UpdateSim(Fix simDeltaTime)
	{
		if (dropPlayersForFrames >= 0)
		{
			dropPlayersForFrames--;
		}
		if (pickupPlayerFrames >= 0)
		{
			pickupPlayerFrames--;
		}
		rr.timeSinceLastScaledUp += simDeltaTime * GameTime.PlayerTimeScale;
		if ((rr.timeSinceLastScaledUp > Constants.timeUntilPlatformsReturnToOriginalSize || GameSessionHandler.SuddenDeathInProgress) && rr.Scale > baseScaleForPlatform && !GameTime.IsTimeStopped())
		{
			rr.Scale = Fix.Lerp(rr.Scale, baseScaleForPlatform, simDeltaTime);
		}
		// Runs every tick after the scale step, so the cached extents and zone lengths follow
		// whatever size CalcExtents now reports.
		UpdateBounds();
	}

	/// <summary>
	/// Sets the body's up to the surface normal, then copies body.rotation into the Unity
	/// transform, converting radians to degrees with 57.29578.
	/// </summary>
	public void alignRotation(PlayerBody body)
	{
		Vec2 normal = currentNormal(body);
		body.up = normal;
		body.transform.rotation = Quaternion.AngleAxis((float)body.rotation * 57.29578f, Vector3.forward);
	}

	public void alignRotation(BoplBody body)
	{
		Vec2 normal = currentNormal(body.position);
		body.up = normal;
		body.transform.rotation = Quaternion.AngleAxis((float)body.rotation * 57.29578f, Vector3.forward);
	}
}
