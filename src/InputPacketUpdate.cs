/// <summary>
/// One decoded input message: 32 frames of one player, newest first. Bit i of each mask and
/// joystickAngle[i] belong to the frame i steps before seqNumber.
/// </summary>
public struct InputPacketUpdate
{
	public byte level;
	public uint seqNumber;
	public float timePassed;
	public byte targetDelayBufferSize;
	public byte[] joystickAngle;
	public uint jump;
	public uint ab1;
	public uint ab2;
	public uint ab3;
	public uint start;
	public uint select;
	public uint w;
	public uint a;
	public uint s;
	public uint d;
}
