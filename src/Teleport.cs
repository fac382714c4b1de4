/*
 * Implements a two-cast teleport ability. The first cast spawns a TeleportIndicator above the
 * player, sizes and tints it to the player, records the owner, plays a sound and asks
 * InstantAbility to skip the next cooldown. The second cast asks that indicator to swap whatever
 * is near the player with whatever is near it, clears the skip, and spawns particles at both ends,
 * plus streams between them when they are far apart. UpdateParticleScale is shared with
 * TeleportIndicator.
 */
using System;
using BoplFixedMath;
using UnityEngine;

public class Teleport : MonoUpdatable
{
	void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.fixTrans = base.GetComponent<FixTransform>();
		this.instantAbility = base.GetComponent<InstantAbility>();
	}

	public void CastAbility()
	{
		Fix playerScale = PlayerHandler.Get().GetPlayer(this.instantAbility.GetPlayerId()).Scale;
		// No live indicator means this is the first cast; the indicator destroys itself after a
		// swap, so the next cast starts the cycle again.
		if (this.teleportIndicator == null || this.teleportIndicator.IsDestroyed)
		{
			AudioManager.Get().Play("swapIndicator");
			// Asks InstantAbility to skip the next cooldown; the second cast sets this back to
			// false.
			this.instantAbility.ignoreNextCooldown = true;
			Vec2 position = this.fixTrans.position + Vec2.up * this.upCastOffset;
			this.teleportIndicator = FixTransform.InstantiateFixed<TeleportIndicator>(this.tpiPrefab, position);
			this.teleportIndicator.SetParticleColor(instantAbility.GetPlayerMaterial().GetColor("_ShadowColor"));
			this.teleportIndicator.SetScale(playerScale);
			this.teleportIndicator.ownerId = instantAbility.GetPlayerId();
			var indicatorParticle = UnityEngine.Object.Instantiate<ParticleSystem>(this.onSpawnIndicatorParticlePrefab, (Vector3) fixTrans.position, Quaternion.identity);
			indicatorParticle.GetComponent<portalIndicatorParticle>().SetScale((float)playerScale);
			return;
		}
		this.instantAbility.ignoreNextCooldown = false;
		AudioManager.Get().Play("swap");
		// The swap is deferred: the indicator performs it in its next UpdateSim and then destroys
		// itself.
		this.teleportIndicator.TeleportEveryoneLaterThisFrame(this.fixTrans.position, this.radius);
		var smallParticle = UnityEngine.Object.Instantiate<ParticleSystem>(this.onCastParticlePrefabSmall, (Vector3) fixTrans.position, Quaternion.identity);
		UpdateParticleScale(smallParticle, playerScale, Fix.One);
		var particle = UnityEngine.Object.Instantiate<ParticleSystem>(this.onCastParticlePrefab, this.teleportIndicator.transform.position, Quaternion.identity);
		particle.GetComponent<portalIndicatorParticle>().SetScale((float)playerScale);
		
		// Vector from player to indicator; the stream spawned at the player uses it as orbital
		// offset and a negative radial speed of distance / 0.25, e.g. portals 5 units apart give
		// -20.
		Vector3 dirBetweenPortals = teleportIndicator.transform.position - (Vector3) fixTrans.position;
		if (dirBetweenPortals.sqrMagnitude > minSqrDistanceForLineDrawing) {
			var inBetweenParticle = UnityEngine.Object.Instantiate<ParticleSystem>(this.betweenPortalsParticlePrefab, (Vector3) fixTrans.position, Quaternion.identity);
			var velocityModule = inBetweenParticle.velocityOverLifetime;
			velocityModule.orbitalOffsetX = dirBetweenPortals.x;
			velocityModule.orbitalOffsetY = dirBetweenPortals.y;
			var baseDuration = 0.25f;
			velocityModule.radial = - dirBetweenPortals.magnitude / baseDuration;
		}
		
		// Built from the same two positions, so it equals dirBetweenPortals; this stream starts at
		// the indicator and gets the positive radial speed.
		Vector3 dirBetweenPortalsComingBack = teleportIndicator.transform.position - (Vector3) fixTrans.position;
		if (dirBetweenPortalsComingBack.sqrMagnitude > minSqrDistanceForLineDrawing) {
			var inBetweenParticle = UnityEngine.Object.Instantiate<ParticleSystem>(this.betweenPortalsParticlePrefab, teleportIndicator.transform.position, Quaternion.identity);
			var velocityModule = inBetweenParticle.velocityOverLifetime;
			velocityModule.orbitalOffsetX = dirBetweenPortalsComingBack.x;
			velocityModule.orbitalOffsetY = dirBetweenPortalsComingBack.y;
			var baseDuration = 0.25f;
			velocityModule.radial = + dirBetweenPortalsComingBack.magnitude / baseDuration;
		}
	}
	
	
	/// <summary>
	/// Multiplies the shape radius of the system and of each first child down the chain by scale /
	/// prevScale. Example: prevScale 1 and scale 2 double every radius; equal scales change
	/// nothing, and only child 0 is followed at each level.
	/// </summary>
	public static void UpdateParticleScale(ParticleSystem particle, Fix scale, Fix prevScale) {
		if (scale != prevScale) {
			Fix ratio = scale / prevScale;
			ParticleSystem system = particle;
			while (system != null) {
				var shape = system.shape;
				shape.radius = shape.radius * (float)ratio;
				
				if (system.transform.childCount > 0) {
					system = system.transform.GetChild(0).GetComponent<ParticleSystem>();
				} else {
					system = null;
				}
			}
		}
	}

	/// <summary>
	/// Draws the player-side swap radius, unscaled by player size.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(base.transform.position, (float)this.radius);
	}

	public override void Init()
	{
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
	}

	private InstantAbility instantAbility;
	
	private FixTransform fixTrans;
	
	/// <summary>
	/// Height above the player at which the indicator spawns.
	/// </summary>
	public Fix upCastOffset;
	
	/// <summary>
	/// Player-side swap radius handed to the indicator, which multiplies it by the owner's scale.
	/// </summary>
	public Fix radius;
	
	public TeleportIndicator tpiPrefab;
	
	private TeleportIndicator teleportIndicator;
	
	public ParticleSystem onCastParticlePrefab;
	
	public ParticleSystem onSpawnIndicatorParticlePrefab;
	
	public ParticleSystem onCastParticlePrefabSmall;
	
	public ParticleSystem betweenPortalsParticlePrefab;
	
	/// <summary>
	/// Squared distance (10, about 3.16 units) the portals must exceed before streams are spawned.
	/// </summary>
	public float minSqrDistanceForLineDrawing = 10f;
}
