// Stand-in for the engine's UnityEngine.Renderer: what a renderer would draw with, kept as data.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";

		// The first read gives this renderer its own copy of the shared material, as the engine does.
		public Material material
		{
			get
			{
				if (m_Material == null || m_Material.instanceOwner != this)
				{
					m_Material = m_Material == null ? new Material(Shader.Find("Sprites/Default")) : new Material(m_Material);
					m_Material.instanceOwner = this;
				}
				return m_Material;
			}
			set => m_Material = value;
		}

		// The world-space box around what is drawn.
		public Bounds bounds
		{
			get
			{
				Bounds local = localBounds;
				Transform t = transform;
				Vector3 scale = t.lossyScale;
				Quaternion rotation = t.rotation;
				Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
				Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -local.extents.x : local.extents.x, (i & 2) == 0 ? -local.extents.y : local.extents.y, (i & 4) == 0 ? -local.extents.z : local.extents.z);
					Vector3 p = t.position + rotation * new Vector3(corner.x * scale.x, corner.y * scale.y, corner.z * scale.z);
					min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
					max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		internal virtual Bounds localBounds => new Bounds(Vector3.zero, Vector3.zero);
	}
}
