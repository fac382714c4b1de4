// Stand-in for the engine's UnityEngine.Physics2D: the layer collision matrix; every pair collides until told otherwise.
namespace UnityEngine
{
	public static class Physics2D
	{
		static readonly bool[,] ignored = new bool[32, 32];

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			ignored[layer1, layer2] = ignore;
			ignored[layer2, layer1] = ignore;
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return ignored[layer1, layer2];
		}
	}
}
