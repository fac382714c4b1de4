/// <summary>
/// Bundles a level byte, a sequence number and a 64-bit checksum.
/// </summary>
public struct ChecksumPacket
{
	public byte level;
	public uint seqNumber;
	public ulong checkSum;
}
