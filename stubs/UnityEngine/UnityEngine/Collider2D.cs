// Stand-in for the engine's UnityEngine.Collider2D: the base of 2D colliders; the game does its own physics.
namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
	}
}
