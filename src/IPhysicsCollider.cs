/*
 * Contract for a physics collider: shape, scale, position and motion properties, adding forces,
 * parent and body lookup, syncing positions, and registering collision callbacks.
 */
using BoplFixedMath;
using UnityEngine;

public interface IPhysicsCollider
{
	bool enabled { get; set; }
	bool IsDestroyed { get; }
	bool initHasBeenCalled { get; }
	Shape shape { get; }
	Fix Scale { get; set; }
	Vec2 position { get; }
	Vec2 velocity { get; set; }
	Fix angularVelocity { get; set; }
	Fix inverseMass { get; set; }
	Fix inverseMomentOfInertia { get; set; }
	PhysicsParent GetPhysicsParent();
	PhysicsBody GetBody();
	bool IsComposite();
	void AddForce(Vec2 force);
	void AddForceAtPosition(Vec2 f, Vec2 pos, ForceMode2D forceMode);
	void UpdatePhysicsPositions();
	void RegisterCollisionCallback(ICollisionCallback callback);
}
