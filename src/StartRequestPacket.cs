/// <summary>
/// Match start parameters, sent as the 105-byte start request. A struct: EncodeStartRequest swaps
/// the bytes of its own copy.
/// </summary>
public struct StartRequestPacket
{
	public ushort seqNum;
	public uint seed;
	public byte nrOfPlayers;
	public byte nrOfAbilites;
	public byte currentLevel;
	public byte frameBufferSize;
	public byte isDemoMask;

	public ulong p1_id;
	public ulong p2_id;
	public ulong p3_id;
	public ulong p4_id;

	public byte p1_color;
	public byte p2_color;
	public byte p3_color;
	public byte p4_color;

	public byte p1_team;
	public byte p2_team;
	public byte p3_team;
	public byte p4_team;

	public byte p1_ability1;
	public byte p1_ability2;
	public byte p1_ability3;
	public byte p2_ability1;
	public byte p2_ability2;
	public byte p2_ability3;
	public byte p3_ability1;
	public byte p3_ability2;
	public byte p3_ability3;
	public byte p4_ability1;
	public byte p4_ability2;
	public byte p4_ability3;
}
