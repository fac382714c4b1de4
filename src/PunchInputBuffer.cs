/// <summary>
/// Buffered punch button states: nothing, down, up, or a second down.
/// </summary>
public enum PunchInputBuffer
{
	nothing,
	down,
	up,
	down2
}
