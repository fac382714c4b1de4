// Stand-in for the engine's UnityEngine.BoxCollider2D: a box collider; the game does its own physics.
namespace UnityEngine
{
	public sealed class BoxCollider2D : Collider2D
	{
	}
}
