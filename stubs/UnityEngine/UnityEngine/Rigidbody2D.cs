// Stand-in for the engine's UnityEngine.Rigidbody2D: a position only; the game does its own physics.
namespace UnityEngine
{
	public sealed class Rigidbody2D : Component
	{
		public Vector2 position { get; set; }

		public void MovePosition(Vector2 position)
		{
			this.position = position;
		}
	}
}
