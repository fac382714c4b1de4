/// <summary>
/// Receives collision reports and exposes its hierarchy number and destroyed state.
/// </summary>
public interface ICollisionCallback
{
	int HierarchyNumber { get; }
	bool IsDestroyed { get; }
	void OnCollide(CollisionInformation collision);
}
