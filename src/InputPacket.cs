/// <summary>
/// One frame of a player's input: a sequence number, a joystick angle byte, button flags and a
/// buffer-size target.
/// </summary>
public struct InputPacket
{
	public uint seqNumber;
	public byte joystickAngle;
	public bool jump;
	public bool ab1;
	public bool ab2;
	public bool ab3;
	public bool select;
	public bool start;
	public bool w;
	public bool a;
	public bool s;
	public bool d;
	public byte targetDelayBufferSize;
}
