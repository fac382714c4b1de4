/// <summary>
/// A player's color, team and ready flag, one byte each.
/// </summary>
public struct LobbyStateUpdate
{
	public byte color;
	public byte team;
	public byte isReady;
}
