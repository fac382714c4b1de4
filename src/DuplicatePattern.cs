/// <summary>
/// Layouts for spawning duplicates: a line, a circle, a random circle, a fan.
/// </summary>
public enum DuplicatePattern
{
	line,
	circle,
	randomCircle,
	fan
}
