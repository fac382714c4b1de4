/// <summary>
/// Packet kinds stored in one byte; ack is zero, the default value.
/// </summary>
public enum UIPacketType : byte
{
	ack,
	suggestStartGame,
	reject_readyUp,
	noLongerReady,
	backToAbilitySelect,
	InstantBackToAbilitySelect,
	suggestBackToAbility,
	ForceCloseCurrentGame
}
