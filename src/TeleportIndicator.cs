/*
 * Marks a teleport destination and performs the swap. Once Teleport calls
 * TeleportEveryoneLaterThisFrame, the next UpdateSim circle-casts around the stored player
 * position and around this indicator and moves objects from each area by the offset between the
 * two centres, in opposite directions. It then destroys its simulation components and winds down
 * its particles. Each moved object with a sprite is hidden and handed to a TeleportedObjectEffect,
 * which reactivates it later.
 */
using System;
using BoplFixedMath;
using UnityEngine;

public class TeleportIndicator : MonoUpdatable, ISpell
{
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
		this.fixTrans = base.GetComponent<FixTransform>();
		this.body = base.GetComponent<BoplBody>();
		this.hurtbox = base.GetComponent<DPhysicsCircle>();
		this.playerLayer = LayerMask.NameToLayer("Player");
        this.abilityLayer = LayerMask.NameToLayer("ability");
        this.groundLayer = LayerMask.NameToLayer("wall");
        this.lethalTerrain = LayerMask.NameToLayer("LethalTerrain");
		this.particle = GetComponent<ParticleSystem>();
		this.scale = Fix.One;
	}

	public void SetParticleColor(Color c) {
		// The core particle colour is 80% of the way from white to the player colour.
		coreParticleRef.startColor = Color.Lerp(Color.white, c, 0.8f);
	}

	public void SetScale(Fix newScale) {
		// The current scale is passed as prevScale, so each call rescales relative to the last
		// size, not the prefab's.
		Teleport.UpdateParticleScale(particle, newScale, scale);
		scale = newScale;
	}
	
	public void AddScale(Fix scaleDiff) {
		// Clamps to [minScale, maxScale]; e.g. scale 1, diff 0.5 and maxScale 1.2 give 1.2.
		Fix newScale = Fix.Max(Fix.Min(scale + scaleDiff, maxScale), minScale);
		SetScale(newScale);
	}

	public void TeleportEveryoneLaterThisFrame(Vec2 position, Fix playerTeleportRadius) {
		this.playerTeleportPosition = position;
		this.playerTeleportRadius = playerTeleportRadius;
		this.teleportEveryoneThisFrame = true;
	}

	private void OnDrawGizmos()
	{
		Gizmos.DrawWireSphere(transform.position, (float)teleportRadius);
	}

	private void DoTeleport()
	{
		Player player = PlayerHandler.Get().GetPlayer(ownerId);
		// Without a player for ownerId, the player-side radius uses scale 1.
		Fix playerScale = Fix.One;
		if (player != null) {
			playerScale = player.Scale;
		}
		// Both casts fill static 100-entry buffers that all indicators share; only the first
		// length and length2 entries are read.
		int length = DetPhysics.Get().CircleCastAll(this.playerTeleportPosition, this.playerTeleportRadius * playerScale, this.teleportableThings, ref playerObjectsBuffer);
		int length2 = DetPhysics.Get().CircleCastAll(this.fixTrans.position, this.teleportRadius * this.scale, this.teleportableThings, ref indicatorObjectsBuffer);
		// diff points from the player position to the indicator, so player-side objects move by
		// +diff and indicator-side ones by -diff; e.g. player at (0,0) and indicator at (4,1)
		// trade places.
		Vec2 diff = this.fixTrans.position - this.playerTeleportPosition;
		for (int i = 0; i < length; i++)
		{
			this.teleportObject(playerObjectsBuffer[i].fixTrans, diff);
		}
		for (int i = 0; i < length2; i++)
		{
			// An object inside both circles has already moved with the player side, so it is
			// skipped here; otherwise it would be moved back.
			bool caughtByBoth = false;
			for (int j = 0; j < length; j++)
			{
				caughtByBoth |= (indicatorObjectsBuffer[i].instanceId == playerObjectsBuffer[j].instanceId);
			}
			if (!caughtByBoth)
			{
				this.teleportObject(indicatorObjectsBuffer[i].fixTrans, -diff);
			}
		}
	}

	private void teleportObject(FixTransform teleportedObj, Vec2 diff) {
		// Walls stay put unless tagged "boulder", and lethal terrain with an IPlatformAttachable
		// stays too.
		if (teleportedObj.gameObject.layer == this.groundLayer && ! teleportedObj.CompareTag("boulder")) {
			return;
		}
		if (teleportedObj.gameObject.layer == this.lethalTerrain && teleportedObj.GetComponent<IPlatformAttachable>() != null) {
			return;
		}
		Fix rotation = teleportedObj.rotation;
		// Before moving, players and abilities get AttachRope called with null and their
		// self-imposed velocity zeroed when a live body exists, and are ungrounded.
		if (teleportedObj.gameObject.layer == this.playerLayer || teleportedObj.gameObject.layer == this.abilityLayer)
		{
			PlayerPhysics playerPhysics = teleportedObj.GetComponent<PlayerPhysics>();
			PlayerBody playerBody = playerPhysics?.GetPlayerBody();
			if (playerBody != null && !playerBody.IsDestroyed) {
				playerBody.AttachRope(null, playerBody.topAttachment);
				playerPhysics.GetPlayerBody().selfImposedVelocity = Vec2.zero;
			}
			if (playerPhysics != null && !playerPhysics.IsDestroyed) {
				playerPhysics.UnGround(true, false);
			}
		}
		// Without its own SpriteRenderer, the sprite is taken from a SlimeController if one is
		// present.
		SpriteRenderer spriteRenderer = teleportedObj.GetComponent<SpriteRenderer>();
		if (spriteRenderer == null) {
			spriteRenderer = teleportedObj.GetComponent<SlimeController>()?.GetPlayerSprite();
		}
		// Only objects with a sprite are moved: the effect spawns at the old position, then the
		// object jumps by diff and is deactivated until the effect reactivates it.
		if (spriteRenderer != null)
		{
			TeleportedObjectEffect teleportEffect = FixTransform.InstantiateFixed<TeleportedObjectEffect>(this.teleportingSpriteEffectPrefab, teleportedObj.position, rotation);
			teleportEffect.Initialize(teleportedObj, spriteRenderer);
			SpriteRenderer ren = teleportEffect.GetComponent<SpriteRenderer>();
			ren.sprite = spriteRenderer.sprite;
			// For an object on the RigidBodyAffector layer, the effect shows no sprite, neither on
			// itself nor on its first child.
			if (spriteRenderer.gameObject.layer == LayerMask.NameToLayer("RigidBodyAffector")) {
				ren.sprite = null;
				SpriteRenderer internalSprite = ren.transform.GetChild(0).GetComponent<SpriteRenderer>();
				if (internalSprite != null) {
					internalSprite.sprite = null;
				}
			}
			teleportedObj.position += diff;
			teleportedObj.gameObject.SetActive(false);
		}
	}

	public override void Init()
	{
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		// The swap runs once: the flag is cleared, the simulation components are destroyed, and
		// the particle system is sped up to 3.6 and stopped, which halts emission.
		if (this.teleportEveryoneThisFrame)
		{
			this.DoTeleport();
			this.teleportEveryoneThisFrame = false;
			Updater.DestroyFix(this);
			Updater.DestroyFix(this.body);
			Updater.DestroyFix(this.hurtbox);
			Updater.DestroyFix(this.fixTrans);
            var main = particle.main;
            main.simulationSpeed = 3.6f;
            particle.Stop();
		}
	}

	/// <summary>
	/// Static, so every indicator reuses the same two buffers.
	/// </summary>
	private static PhysicsParent[] playerObjectsBuffer = new PhysicsParent[100];
	private static PhysicsParent[] indicatorObjectsBuffer = new PhysicsParent[100];
	
	private FixTransform fixTrans;
	
	private BoplBody body;
	
	private DPhysicsCircle hurtbox;
	
	/// <summary>
	/// Radius of the indicator-side cast; DoTeleport multiplies it by scale.
	/// </summary>
	public Fix teleportRadius;
	
	public ParticleSystem coreParticleRef;
	
	private ParticleSystem particle;
	
	private int playerLayer;
    
    private int abilityLayer;

	private int groundLayer;

    private int lethalTerrain;

    [NonSerialized]
    public int ownerId;

 	public Fix maxScale;

	public Fix minScale;

	/// <summary>
	/// Size the particle shapes are currently set for; Awake starts it at 1.
	/// </summary>
	private Fix scale;

	private bool teleportEveryoneThisFrame;

	private Fix playerTeleportRadius;

	private Vec2 playerTeleportPosition;
	
	public LayerMask teleportableThings;
	
	public TeleportedObjectEffect teleportingSpriteEffectPrefab;
}
