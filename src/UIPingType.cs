/// <summary>
/// Sent in the player id byte of a 6-byte ack, so both values stay above the in-game player ids 1 to 4.
/// </summary>
public enum UIPingType : byte
{
	ping = 5,
	ack = 6
}
