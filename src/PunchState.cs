/// <summary>
/// Which punch in the combo is playing: none, first, second or third.
/// </summary>
public enum PunchState
{
	nothing,
	punch1,
	punch2,
	punch3
}
