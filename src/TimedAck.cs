/// <summary>
/// An ack's sequence number and level, with its arrival time in ticks.
/// </summary>
public struct TimedAck
{
	public uint seqNumber;
	public long TimeOfArrivalTicks;
	public byte level;
}
