/// <summary>
/// An input packet paired with the time it was sent, in ticks.
/// </summary>
public struct TimedInputPacket
{
	public InputPacket input;
	public long TimeSentTicks;
}
