public enum ReviveStatus
{
	NoRevive,
	willReviveOnDeath,
	isbeingRevived,
	useLives,
	permanentRevive
}
