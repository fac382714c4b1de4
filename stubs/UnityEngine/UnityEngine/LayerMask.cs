// Stand-in for the engine's UnityEngine.LayerMask: a bit mask of layers; the layer table names the layers the code uses.
namespace UnityEngine
{
	public struct LayerMask
	{
		/// <summary>
		/// A fixed table here; Unity takes layer names from the project's Tags and Layers settings.
		/// </summary>
		static readonly string[] layerNames =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Player", "Projectile", "RigidBodyAffector", "wall", "NonLethalTerrain", "LethalTerrain", "orb", "Explosion",
			"item", "weapon", "spell", "Rope", "effect", "ability", "Smoke", "EffectorZone",
			"", "", "", "", "", "", "", ""
		};

		int m_Mask;

		public int value => m_Mask;

		public static implicit operator int(LayerMask mask)
		{
			return mask.m_Mask;
		}

		public static implicit operator LayerMask(int intVal)
		{
			return new LayerMask { m_Mask = intVal };
		}

		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(layerNames, layerName);
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer != -1)
				{
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
