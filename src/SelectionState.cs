/// <summary>
/// Four states, with Normal first, so a default-initialised value reads as Normal.
/// </summary>
public enum SelectionState
{
	Normal,
	Highlighted,
	Pressed,
	Disabled
}
