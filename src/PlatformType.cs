/// <summary>
/// Surface kinds a platform can have: normal, ice or slime.
/// </summary>
public enum PlatformType
{
	normal,
	ice,
	slime
}
