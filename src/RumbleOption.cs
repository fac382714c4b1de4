/// <summary>
/// Values of Settings.Rumble.
/// </summary>
public enum RumbleOption
{
	NONE
}
