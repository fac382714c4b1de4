/// <summary>
/// Anything that can be made to detonate on demand by calling Detonate.
/// </summary>
public interface IGrenadeDetonation
{
	void Detonate();
}
