/// <summary>
/// Reasons a player has died, with NotDeadYet for a living one.
/// </summary>
public enum CauseOfDeath
{
	NotDeadYet,
	Other,
	Accident,
	Squished,
	Beamed,
	Eaten
}
