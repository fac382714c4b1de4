/// <summary>
/// Kind of level; RopeMesh draws ropes black in space and white otherwise.
/// </summary>
public enum LevelType
{
	normal,
	space
}
