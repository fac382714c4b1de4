/// <summary>
/// A player's lobby choices as bytes, plus a 64-bit Steam id.
/// </summary>
public struct LobbyReadyPacket
{
	public byte color;
	public byte team;
	public byte ability1;
	public byte ability2;
	public byte ability3;
	public byte usesKeyboardAndMouse;
	public byte ownsFullGame;
	public ulong steamId;
}
