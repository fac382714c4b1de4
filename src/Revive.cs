/*
 * Gives a player an extra life. Each cast hands over a new position indicator: the previous
 * indicator is ended, dead entries are pruned from the player's respawn list, and the new
 * indicator and this component are registered with the player.
 */
using System;
using BoplFixedMath;
using UnityEngine;

public class Revive : MonoUpdatable
{
	private void Awake()
	{
		Updater.RegisterUpdatable(this);
	}

	public override void Init()
	{
	}

	public void SetReviveFlag(GameObject indicator)
	{
		// On the first call there is no indicator and player is unset, so nothing is pruned; the
		// pruning relies on the player set by an earlier call.
		bool hasLiveIndicator = this.reviveIndicator != null && !this.reviveIndicator.IsDestroyed;
		if (hasLiveIndicator)
		{
			this.reviveIndicator.End();
			// Walks backwards and removes null or destroyed entries, decrementing after every
			// entry, so removals never skip an entry.
			int i = this.player.RespawnPositions.Count - 1;
			while (i >= 0 && i < this.player.RespawnPositions.Count)
			{
				bool isStaleEntry = this.player.RespawnPositions[i] == null || (this.player.RespawnPositions[i] != null && this.player.RespawnPositions[i].IsDestroyed);
				if (isStaleEntry)
				{
					this.player.RespawnPositions.RemoveAt(i);
				}
				i--;
			}
		}
		this.reviveIndicator = indicator.GetComponent<RevivePositionIndicator>();
		this.player = PlayerHandler.Get().GetPlayer(base.GetComponent<IPlayerIdHolder>().GetPlayerId());
		// Each call sets the extra life again, so casting once more renews it.
		this.player.ExtraLife = ReviveStatus.willReviveOnDeath;
		this.player.ReviveInstance = this;
		this.player.RespawnPositions.Add(this.reviveIndicator);
	}

	public override void UpdateSim(Fix SimDeltaTime)
	{
	}

	private Player player;

	[SerializeField]
	private Vec2 positionOffset;

	private RevivePositionIndicator reviveIndicator;
}
