/// <summary>
/// Ties a physics body to its transform, collider, callback and ids.
/// </summary>
public struct PhysicsParent
{
	public FixTransform fixTrans;
	public IPhysicsCollider monobehaviourCollider;
	public ICollisionCallback collisionCallback;
	public int instanceId;
	public int hierarchyNumber;
}
