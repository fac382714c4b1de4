/*
 * Stands in for a player's body while an ability form is active. EnterAbility stores the player's
 * info and exit callback, activates the object, copies the slime controller's ignored-collider
 * entries onto its own collision, reattaches any rope, matches the collider's scale and moves the
 * player to it, then calls OnEnterAbility on every IAbilityComponent cached in Awake. Each sim
 * tick UpdateSim passes scale changes to those components as a ratio and keeps the player pinned
 * to the collider. ExitAbility reverses the setup, deactivates the object and only then invokes
 * the stored callback.
 */
using UnityEngine;

using System;

using BoplFixedMath;

public class Ability: AbilityMonoBehaviour, IPlayerIdHolder
{
	public Fix Cooldown;
	public bool KillPlayersOnContact;

	private PlayerInfo playerInfo;

	private Action<AbilityExitInfo> onExitAbility;

	/// <summary>
	/// Starts at One, so a player already at scale 1 triggers no OnScaleChanged on the first tick,
	/// while one at scale 2 gets a multiplier of 2.
	/// </summary>
	private Fix prevScale = Fix.One;

	public bool isCastable = true;

	public bool isPushable;

	public bool cooldownStoppedDuringTimeStop;

	public override bool IsRope => false;

	public override bool IgnoreNextCooldown => false;

	public override bool CooldownStoppedDuringTimeStop { get => cooldownStoppedDuringTimeStop; }

	public override void UpdateCooldowns(PlayerBody playerbody) { }

	private IAbilityComponent[] abilityComponents;

	private IPhysicsCollider potentialCollider;

	private SpriteRenderer spriteRen;

	private PlayerBody playerBody;

	private PlayerCollision playerCol;

	private SlimeController slimeController;

	public PlayerInfo GetPlayerInfo()
	{
		return playerInfo;
	}

	public override Fix GetCooldown()
	{
		return Cooldown;
	}

	public Material GetPlayerMaterial()
	{
		return playerInfo.playerMaterial;
	}

	public int GetPlayerId()
	{
		return playerInfo.playerId;
	}

	public override void Init(){ }
	public void Awake()
	{
		Updater.RegisterUpdatable(this);

		// Every IAbilityComponent on this object is collected here; they receive OnEnterAbility
		// and OnScaleChanged in this array's order.
		abilityComponents = GetComponents<IAbilityComponent>();
		potentialCollider = GetComponent<IPhysicsCollider>();
		
		spriteRen = GetComponent<SpriteRenderer>();
		playerBody = GetComponent<PlayerBody>();

		playerCol = GetComponent<PlayerCollision>();
	}

	public override PlayerCollision GetPlayerCollision(){ return playerCol; }
	public override SlimeController GetSlimeController(){ return slimeController; }

	public override void EnterAbility(PlayerInfo playerInfo, Action<AbilityExitInfo> onExitAbility)
	{
		this.playerInfo = playerInfo;
		this.onExitAbility = onExitAbility;

		gameObject.SetActive(true);


		slimeController = playerInfo.slimeController;


		// The copy runs only when both collision objects exist and neither is destroyed; otherwise
		// the ability keeps whatever ignored colliders it already had.
		if (playerCol != null && !playerCol.IsDestroyed && slimeController != null && !slimeController.IsDestroyed
		&& slimeController.GetPlayerCollision() != null && !slimeController.GetPlayerCollision().IsDestroyed)
		{
			for(var i = 0; i < playerCol.ignoredCollider.Length; i ++)
			{
				playerCol.ignoredCollider[i] = slimeController.GetPlayerCollision().ignoredCollider[i];
			}
		}

		// both are players and shared abilities...
		if (playerBody != null && playerInfo.ropeBody != null)
		{
			playerBody.AttachRope(playerInfo.ropeBody, playerInfo.topAttachment);
		}


		if (potentialCollider != null)
		{
			// The scale is set before the position sync below, so the collider matches the
			// player's current size.
			potentialCollider.Scale = PlayerHandler.Get().GetPlayer(playerInfo.playerId).Scale;
		}


		// Position flows from the collider to the player, so the player follows the ability object
		// rather than the reverse.
		PlayerHandler.Get().GetPlayer(playerInfo.playerId)?.SetPosition(potentialCollider.position, slimeController);

		foreach (var abilityComponent in abilityComponents)
		{
			abilityComponent.OnEnterAbility();
		}
	}

	private void LateUpdate()
	{
		// Runs after the frame's updates and fades the sprite's alpha by the player's invisibility
		// time.
		Invisibility.SetAlphaBasedOnPlayerInvisibiltyTime(PlayerHandler.Get().GetPlayer(playerInfo.playerId), spriteRen);
	}

	public override void UpdateSim(Fix simDeltaTime)
	{
		Player player = PlayerHandler.Get().GetPlayer(playerInfo.playerId);

		if (potentialCollider != null)
		{
			if (player.Scale != prevScale)
			{
				// Example: scale going from 1 to 1.5 gives a multiplier of 1.5; prevScale is
				// updated at once, so the next tick sees no change and sends nothing.
				Fix scaleMultiplier = player.Scale / prevScale;
				prevScale = player.Scale;
				
				foreach (var abilityComponent in abilityComponents)
				{
					abilityComponent.OnScaleChanged(scaleMultiplier);
				}
			}


			potentialCollider.Scale = player.Scale;
			player?.SetPosition(potentialCollider.position, slimeController);
		}
	}

	public override void ExitAbility(AbilityExitInfo exitInfo)
	{
		// remove rope
		if (playerBody != null && playerBody.ropeBody != null)
		{
			// The rope and its attachment are handed over in exitInfo before this body clears
			// them, so the next form can reattach them.
			exitInfo.topAttachment = playerBody.topAttachment;
			exitInfo.ropeAttachment = playerBody.ropeBody;

			playerBody.EnterAbilityClearRope();
		}

		// reset slime collider
		if (playerCol != null && !playerCol.IsDestroyed && slimeController != null && !slimeController.IsDestroyed
		&& slimeController.GetPlayerCollision() != null && !slimeController.GetPlayerCollision().IsDestroyed)
		{
			for(var i = 0; i < playerCol.ignoredCollider.Length; i ++)
			{
				// Copies the ignored colliders back in the opposite direction from EnterAbility,
				// so changes made during the ability carry over to the slime.
				slimeController.GetPlayerCollision().ignoredCollider[i] = playerCol.ignoredCollider[i];
			}
		}

		PlayerHandler.Get().GetPlayer(playerInfo.playerId)?.SetPosition(potentialCollider.position, slimeController);


		gameObject.SetActive(false);

		// The callback runs last, after the object is deactivated, so its receiver already sees
		// this ability gone.
		onExitAbility(exitInfo);
	}

	public void SetPlayerId(int id)
	{
		playerInfo.playerId = id;
	}

	public override bool IsInstant()
	{
		return false;
	}

	public override bool IsCastable(Player player)
	{
		return isCastable;
	}
}
