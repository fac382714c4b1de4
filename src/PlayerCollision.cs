/*
 * Decides whether a slime's hurtbox collision kills it, and runs the death. Awake registers this
 * component as the hurtbox's collision callback, so OnCollide receives every hit.
 * KillPlayerOnCollision works out who caused the hit and whether it is lethal, then calls
 * killPlayer. killPlayer either hands the death to an active ability, spawns revive clones,
 * removes the player, or respawns it in place. SpawnClone and SpawnAbilityLessClone create
 * inactive clone bodies and count them in the owner's playersAndClonesStillAlive.
 */
using UnityEngine;
using BoplFixedMath;
using System.Collections.Generic;

[RequireComponent(typeof(IPhysicsCollider), typeof(PlayerBody))]
public class PlayerCollision : MonoUpdatable, ICollisionCallback
{
	public float deathTrauma = 0.8f;
	public GameObject deathEffect;

	public bool isSquishable = true;
	public bool IsInvulnerable => isInvulnerableMask != 0;
	/// <summary>
	/// Each invulnerability source owns one bit (the Mask_ constants), and the player stays
	/// invulnerable while any bit is set. Example: blocking inside a zone gives 1|2 = 3, and
	/// clearing bit 1 leaves 2, which is still invulnerable.
	/// </summary>
	uint isInvulnerableMask = 0;
	public const uint Mask_InInvincibilityZone = 1;
	public const uint Mask_IsBlocking = 2;
	public const uint Mask_OnSpawnBuff = 4;
	/// <summary>
	/// Set before a lethal collision calls killPlayer, and cleared each tick in UpdateSim. While it
	/// is set, OnCollide ignores further hits, so several overlapping hits cause one kill attempt.
	/// </summary>
	bool wasKilledThisFrame = false;

	public Vec2 platformSquishPointOffset;
	IPlayerIdHolder playerIdHolder;
	PlayerBody body;
	IAbilityComponent ability;
	PlayerPhysics physics;
	IPhysicsCollider hurtBox;
	public ReviveEffect reviveEffectPrefab;

	int layerMask;

	RaycastHit2D[] temp = new RaycastHit2D[1];
	/// <summary>
	/// Hits from these colliders are ignored. They are matched by their physics parent's
	/// hierarchyNumber, so every collider under that parent is ignored too.
	/// </summary>
	[System.NonSerialized]public IPhysicsCollider[] ignoredCollider = new IPhysicsCollider[3];
	/// <summary>
	/// Beam id to ignore; -1 means none. It is compared against the absolute value of a beam's id.
	/// </summary>
	int ignoredBeamId = -1;
	/// <summary>
	/// ORs the given bits into the mask, or clears them from it. Other sources' bits are left
	/// untouched.
	/// </summary>
	public void SetInvulnerable(bool toInvulnerable, uint effectedVulnerabilityMask)
	{
		if (toInvulnerable)
		{
			isInvulnerableMask |= effectedVulnerabilityMask;
		}
		else
		{
			isInvulnerableMask &= ~effectedVulnerabilityMask;
		}
	}

	public override void Init()
	{
		
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
		wasKilledThisFrame = false;
	}

	public override void LateUpdateSim(Fix SimDeltaTime)
	{
	}

	void Awake()
	{
		Updater.RegisterUpdatable(this);

		playerIdHolder = GetComponent<IPlayerIdHolder>();
		body = GetComponent<PlayerBody>();

		hurtBox = GetComponent<IPhysicsCollider>();
		hurtBox.RegisterCollisionCallback(this);

		ability = GetComponent<IAbilityComponent>();

		physics = GetComponent<PlayerPhysics>();

		// One bit per named layer is added together here.
		layerMask = 1 << LayerMask.NameToLayer("Projectile");
		layerMask += 1 << LayerMask.NameToLayer("Explosion");
		layerMask += 1 << LayerMask.NameToLayer("LethalTerrain");
	}

	public int GetPlayerId()
	{
		return playerIdHolder.GetPlayerId();
	}

	/// <summary>
	/// Returns true once the death has been handed to an ability or processed. It also returns true
	/// when none of the ExtraLife branches match. Any rope is detached before the invulnerability
	/// check, so a blocked kill still drops the rope.
	/// </summary>
	public bool killPlayer(int killerId, bool spawnEffect, bool ignoreInvulnerability = false, CauseOfDeath causeOfDeath = CauseOfDeath.Other)
	{
		if(body.ropeBody!=null)
		{
			body.AttachRope(null, body.topAttachment);
		}

		Player p = PlayerHandler.Get().GetPlayer(playerIdHolder.GetPlayerId());

		if ((IsInvulnerable && !ignoreInvulnerability) || !gameObject.activeSelf/*on client when dying to ultimate*/)
		{
			return false;
		}
		// The death effect is skipped while a revival is in progress.
		if ((p == null && spawnEffect) || (spawnEffect && p.ExtraLife != ReviveStatus.isbeingRevived))
		{
			GameObject g = FixTransform.InstantiateFixed(deathEffect, body.position);
			g.transform.localScale *= (float)body.fixtrans.Scale;
			g.GetComponent<SpriteRenderer>().material = playerIdHolder.GetPlayerMaterial();
		}
		

		// While an ability is active, its ExitAbility receives the death information, and none of
		// the steps below run.
		if (ability != null)
		{
			AbilityExitInfo info = new AbilityExitInfo() { position = body.position, isDead = true, killerId = killerId, causeOfDeath = causeOfDeath };
			ability.ExitAbility(info);
			return true;
		}

		GameObject.FindGameObjectWithTag("ShakableCamera").GetComponent<ShakableCamera>().AddTrauma(deathTrauma);

		if (p == null)//p is null in TrainingMode
		{
			Updater.DestroyFix(this.gameObject);
			return true;
		}

		// Pending revive markers take priority: one clone is spawned per marker, the player is
		// killed, and this body and its abilities are destroyed. The ReviveEffect takes over the
		// clones.
		if (p.RespawnPositions.Count > 0)
		{
			physics.UnGround(true, true);
			p.ExtraLife = ReviveStatus.isbeingRevived;
			SlimeController s = GetComponent<SlimeController>();
			List<ReviveEffect.SlimeControllerRevival> cloneInfos = new List<ReviveEffect.SlimeControllerRevival>(p.RespawnPositions.Count);
			//do the clone stuff
			for (int i = 0; i < p.RespawnPositions.Count; i++)
			{
				cloneInfos.Add(new ReviveEffect.SlimeControllerRevival()
				{
					sm = SpawnClone(p, s, p.RespawnPositions[i].GetPos()),
					reviveIndicator = p.RespawnPositions[i]
				});
			}
			//need to do it after so the player doesn't count themselves
			p.Kill(killerId, Updater.SimulationTicks, causeOfDeath);
			// Cleared so the markers cannot be used again on a later death.
			p.RespawnPositions.Clear();
			
			FixTransform.InstantiateFixed(reviveEffectPrefab, body.position).Init(p, cloneInfos);
			
			for (int i = 0; i < s.abilities.Count; i++)
			{
				if (s.abilities[i] != null) Updater.DestroyFix(s.abilities[i].gameObject);
			}
			s.abilities.Clear();
			Updater.DestroyFix(s.gameObject);

			AudioManager.Get().Play("reviveOnDeath");
		}
		//this should happen if the player has 0 lives left or if this is the revival
		else if (p.ExtraLife == ReviveStatus.NoRevive || p.ExtraLife == ReviveStatus.isbeingRevived)
		{
			SlimeController s = GetComponent<SlimeController>();

			// Abilities are dropped only when this is the player's last living body.
			if (p.playersAndClonesStillAlive == 1)
			{
				s.DropAbilities();
			}
			p.Kill(killerId, Updater.SimulationTicks, causeOfDeath);

			for (int i = 0; i < s.abilities.Count; i++)
			{
				// Abilities that are already destroyed are skipped.
				if (s.abilities[i] != null && !s.abilities[i].IsDestroyed)
				{
					Updater.DestroyFix(s.abilities[i].gameObject);
				}
			}
			s.abilities.Clear();
			Updater.DestroyFix(this.gameObject);
		}
		else if (p.ExtraLife == ReviveStatus.permanentRevive)
		{
			physics.UnGround(true, true);
			p.ExtraLife = ReviveStatus.isbeingRevived;
			SlimeController s = GetComponent<SlimeController>();
			s.PrepareToRevive(p.SpawnPosition);
			s.ReSpawn(p.SpawnPosition);
		}

		return true;
	}

	/// <summary>
	/// Same capacity rule as SpawnClone, but the clone gets no abilities and no ready indicators.
	/// </summary>
	public SlimeController SpawnAbilityLessClone(Player player, SlimeController slimeContToRevive, Vec2 targetPosition)
	{
		// Capacity check: once playersAndClonesStillAlive reaches MaxClones + 1, this returns null
		// and leaves the count unchanged. Otherwise the count is raised before the clone exists.
		if (player.playersAndClonesStillAlive < Constants.MaxClones + 1)
		{
			player.playersAndClonesStillAlive++;
			SlimeController sm = FixTransform.InstantiateFixed(reviveEffectPrefab.emptyPlayerPrefab, targetPosition);
			sm.playerNumber = player.Id;
			sm.GetPlayerSprite().sprite = null;
			sm.GetPlayerSprite().material = player.Color;

			List<AbilityMonoBehaviour> a = new List<AbilityMonoBehaviour>() {  };

			sm.abilities = a;

			AbilityReadyIndicator[] ari = new AbilityReadyIndicator[] {  };
			sm.AbilityReadyIndicators = ari;

			sm.PrepareToRevive(targetPosition);
			return sm;
		}
		return null;
	}

	/// <summary>
	/// Copies the source slime's abilities onto a new clone at targetPosition and leaves the clone
	/// waiting to revive.
	/// </summary>
	public SlimeController SpawnClone(Player player, SlimeController slimeContToRevive, Vec2 targetPosition)
	{
		if (player.playersAndClonesStillAlive < Constants.MaxClones + 1)
		{
			player.playersAndClonesStillAlive++;
			SlimeController sm = FixTransform.InstantiateFixed(reviveEffectPrefab.emptyPlayerPrefab, targetPosition);
			sm.playerNumber = player.Id;
			sm.GetPlayerSprite().sprite = null;
			sm.GetPlayerSprite().material = player.Color;


			List<AbilityMonoBehaviour> a = new List<AbilityMonoBehaviour>();
			for (int i = 0; i < slimeContToRevive.abilities.Count; i++)
			{
				// Finds each ability's prefab by matching the sprite of the indicator in the same
				// slot against abilityIcons. This relies on abilities and AbilityReadyIndicators
				// sharing indices.
				int index = slimeContToRevive.abilityIcons.IndexOf(slimeContToRevive.AbilityReadyIndicators[i].GetPrimarySprite());
				GameObject abilityT = FixTransform.InstantiateFixed(slimeContToRevive.abilityIcons.sprites[index].associatedGameObject, Vec2.zero);
				// Ability instances start inactive until the clone revives.
				abilityT.gameObject.SetActive(false);
				a.Add(abilityT.GetComponent<AbilityMonoBehaviour>());
			}
			
			sm.abilities = a;

			// Three indicator slots; slots that are null on the source stay null here.
			AbilityReadyIndicator[] ari = new AbilityReadyIndicator[3];
			for (int i = 0; i < slimeContToRevive.AbilityReadyIndicators.Length; i++)
			{
				if (slimeContToRevive.AbilityReadyIndicators[i] == null) continue;
				ari[i] = Instantiate(reviveEffectPrefab.AbilityReadyIndicators[i]).GetComponent<AbilityReadyIndicator>();
				ari[i].SetSprite(slimeContToRevive.AbilityReadyIndicators[i].GetPrimarySprite(), true);
				ari[i].Init();
				ari[i].SetColor(reviveEffectPrefab.teamColors.teamColors[player.Team].fill);
				// Each indicator follows the clone, takes the team's fill color and stays hidden.
				ari[i].GetComponent<FollowTransform>().Leader = sm.transform;
				ari[i].gameObject.SetActive(false);
			}
			sm.AbilityReadyIndicators = ari;

			sm.PrepareToRevive(targetPosition);
			return sm;
		}
		return null;
	}

	public void IgnoreBeamId(int beamIdToIgnore)
	{
		ignoredBeamId = beamIdToIgnore;
	}

	/// <summary>
	/// Returns true only when killPlayer reports a kill. Invulnerable or already-dead players, and
	/// colliders without a live FixTransform, return false straight away.
	/// </summary>
	public bool KillPlayerOnCollision(CollisionInformation collision)
	{
		if (IsInvulnerable)
		{
			return false;
		}

		int thisId = playerIdHolder.GetPlayerId();
		Player thisP = PlayerHandler.Get().GetPlayer(thisId);
		if ((thisP != null && thisP.IsAlive == false) ||
			collision.colliderPP.fixTrans == null ||
			collision.colliderPP.fixTrans.IsDestroyed
			)
		{
			return false;
		}

		bool wasSquishCollision = false;
		bool wasBeamCollision;

		for (int i = 0; i < ignoredCollider.Length; i++)
		{
			// A hierarchyNumber of 0 never matches, so colliders with no hierarchy are never
			// ignored.
			if(ignoredCollider[i] != null && !ignoredCollider[i].IsDestroyed && ignoredCollider[i].GetPhysicsParent().hierarchyNumber == collision.colliderPP.hierarchyNumber && collision.colliderPP.hierarchyNumber!=0)
			{
				return false;
			}
		}

		if (collision.layer == LayerMask.NameToLayer("wall"))//here the hurtbox collides with the platform, for platform kill/pick up functionality
		{
			StickyRoundedRectangle sp = collision.colliderPP.fixTrans.GetComponent<StickyRoundedRectangle>();
			// A platform can hurt the player only while the player is grounded on some other
			// ground body. Touching the platform it already stands on does nothing.
			if(isSquishable && sp != null && physics != null && physics.IsGrounded() && physics.getAttachedGround() != null && !physics.getAttachedGround().IsDestroyed && !physics.getAttachedGround().GetGroundBody().GetInstanceID().Equals(sp.GetGroundBody().GetInstanceID()))
			{
				// Platforms with pickUpPlayersInsteadOfSquish attach the player instead of killing
				// it.
				if(sp.pickUpPlayersInsteadOfSquish)
				{
					GetComponent<PlayerPhysics>()?.AttachToGround(sp, body.position);
				}
				else if(collision.collider.OverlapPoint(body.position + Vec2.ComplexMul(body.right, platformSquishPointOffset)))
				{
					if(!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.GetAKillWithTheEngineAbility))
					{
						RocketEngine engine = sp.transform.GetComponentInChildren<RocketEngine>();
						if (thisP != null && engine != null && !engine.IsDestroyed && engine.IsEngineOn() && engine.ownerId != thisP.Id)
						{
							Player controllingEnginePlayer = PlayerHandler.Get().GetPlayer(engine.ownerId);
							if (controllingEnginePlayer.IsLocalPlayer)
							{
								AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.GetAKillWithTheEngineAbility);
							}
						}
					}
					wasSquishCollision = true;
				}
			}
		}

		wasBeamCollision = false;
		GameObject g = collision.colliderPP.fixTrans.gameObject;
		// Only these layers, or a squish, can be lethal; anything else returns false.
		if (g.layer == LayerMask.NameToLayer("Projectile") || g.layer == LayerMask.NameToLayer("Explosion") || g.layer == LayerMask.NameToLayer("Player") || g.layer == LayerMask.NameToLayer("LethalTerrain") || g.layer == LayerMask.NameToLayer("orb") || wasSquishCollision)
		{
			if (g.layer == LayerMask.NameToLayer("orb") &&
				!g.GetComponent<Orb>().killsOnContact())
				return false;

			int otherId;
			bool canHurtOwner = false;
			// Explosions report their own owner and canHurtOwner. Lethal objects without an
			// Explosion use their Hitbox owner and can always hurt that owner.
			if (g.layer == LayerMask.NameToLayer("Explosion") || g.layer == LayerMask.NameToLayer("LethalTerrain"))
			{
				Explosion e = g.GetComponent<Explosion>();
				if (e == null)
				{
                    otherId = g.GetComponent<Hitbox>().GetPlayerId();
                    canHurtOwner = true;
                }
                else
				{
                    wasBeamCollision = e.CompareTag("beam");
                    otherId = e.PlayerOwnerId;
                    canHurtOwner = e.canHurtOwner;
                }
				// A beam the player was told to ignore is compared by the absolute value of
				// beamId.
				if (ignoredBeamId >= 0 && wasBeamCollision)
				{
					BeamObject b = e.GetComponent<BeamObject>();
					if (b != null && Mathf.Abs(b.beamId) == ignoredBeamId)
					{
						return false;
					}
				}

				if (thisP != null && g.CompareTag("ChainLightning") && (otherId == thisId && canHurtOwner || otherId != thisId))
					AudioManager.Get().Play("lightning");
			}
			else if (g.layer == LayerMask.NameToLayer("Projectile") || g.layer == LayerMask.NameToLayer("orb"))
			{
				Projectile p = g.GetComponent<Projectile>();
				if (p != null)
				{
					otherId = p.GetPlayerId();
					canHurtOwner = p.canHurtOwner;
					Fix job250ToShootArrow = (Fix)2.5;
					Player player = PlayerHandler.Get().GetPlayer(otherId);
					bool isLocalPlayer = player != null && player.IsLocalPlayer;
					// The arrow achievement needs a local shooter, a victim other than the
					// shooter, and at least 2.5 of timePassed.
					if(!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.LandALongRangeArrow) && otherId != thisId && p.timePassed>=job250ToShootArrow && isLocalPlayer)
					{
						Arrow arrow = p.GetComponent<Arrow>();
						if (arrow != null && !arrow.IsDestroyed)
						{
							AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.LandALongRangeArrow);
						}
					}
				}
				else
				{
					otherId = g.GetComponent<IPlayerIdHolder>().GetPlayerId();
				}
			}
			else if (g.layer == LayerMask.NameToLayer("Player"))
			{
				// Player-layer objects kill only through an Ability with KillPlayersOnContact,
				// found on the object itself or on a parent.
				Ability a = g.GetComponent<Ability>();
				if (a == null)
				{
					a = g.GetComponentInParent<Ability>();
					if (a != null && a.KillPlayersOnContact)
					{
						otherId = g.GetComponentInParent<IPlayerIdHolder>().GetPlayerId();
						canHurtOwner = true;
					}
					else
					{
						return false;
					}
				}
				else
				{
					if(!AchievementHandler.IsAchieved(AchievementHandler.AchievementEnum.Get2KillsWith1UseOfRock))
					{
						BounceBall bb = g.GetComponent<BounceBall>();
						if(bb!=null && a.KillPlayersOnContact)
						{
							// Counts victims per use of a bounce ball; the second kill by a local
							// player awards the achievement.
							bb.playersKilledThisUse++;
							if(bb.playersKilledThisUse>=2 && bb.getPlayer()!=null && bb.getPlayer().IsLocalPlayer)
							{
								AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.Get2KillsWith1UseOfRock);
							}
						}
					}

					if (a != null && a.KillPlayersOnContact)
					{
						otherId = g.GetComponent<IPlayerIdHolder>().GetPlayerId();
						canHurtOwner = true;
					}
					else
					{
						return false;
					}
				}
			}
			else
			{
				// Reached only by squish collisions, which have no owning player.
				otherId = Constants.ENVIRONMENTAL_PLAYER_ID;
			}
			
			// A hit from your own object kills only if canHurtOwner is set. The cause of death is
			// chosen in this order: squish, then self-hit (Accident), then beam, then Other.
			// Example: your own explosion with canHurtOwner set gives Accident.
			if (otherId == thisId && canHurtOwner || otherId != thisId)
			{
				wasKilledThisFrame = true;
				if (wasSquishCollision)
				{
					return killPlayer(otherId, true, false, CauseOfDeath.Squished);
				}
				if (otherId == thisId && canHurtOwner)
				{
					return killPlayer(otherId, true, false, CauseOfDeath.Accident);
				}
				if (wasBeamCollision)
				{
					return killPlayer(otherId, true, false, CauseOfDeath.Beamed);
				}
				return killPlayer(otherId, true, false, CauseOfDeath.Other);
			}
		}
		return false;
	}

	public void OnCollide(CollisionInformation collision)
	{
		if(!wasKilledThisFrame)
			KillPlayerOnCollision(collision);
	}
	private void OnDrawGizmosSelected()
	{
		if(isSquishable)
			Gizmos.DrawWireSphere(transform.position+transform.rotation*(Vector3)platformSquishPointOffset, 0.1f);
	}
}
