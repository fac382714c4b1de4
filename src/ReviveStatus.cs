/// <summary>
/// Whether and how a player revives: never, on death, during revival, permanently.
/// </summary>
public enum ReviveStatus
{
	NoRevive,
	willReviveOnDeath,
	isbeingRevived,
	permanentRevive
}
