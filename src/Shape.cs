/// <summary>
/// Shape kinds; Circle is zero, so a default Shape value means Circle.
/// </summary>
public enum Shape
{
	Circle,
	Box,
	RoundedRect,
	Rope
}
