/// <summary>
/// Rumble strengths; None is zero, so a default value means no rumble.
/// </summary>
public enum Rumble
{
	None,
	Small,
	Big,
	BuildTension
}
