/// <summary>
/// Bundles four InputPacket values into one struct.
/// </summary>
public struct InputPacketQuad
{
	public InputPacket p1;
	public InputPacket p2;
	public InputPacket p3;
	public InputPacket p4;
}
