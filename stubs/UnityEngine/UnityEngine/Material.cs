// Stand-in for the engine's UnityEngine.Material: the colours set on it, which the game reads back; nothing is drawn, so other values are not kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, Color> colors;

		// The renderer this copy was made for by Renderer.material.
		internal Renderer instanceOwner;

		public Material(Shader shader)
		{
			name = shader != null ? shader.name : "";
			colors = new Dictionary<string, Color>();
		}

		public Material(Material source)
		{
			name = source.name;
			colors = new Dictionary<string, Color>(source.colors);
		}

		public Color color
		{
			get => GetColor("_Color");
			set => SetColor("_Color", value);
		}

		public void SetFloat(string name, float value)
		{
		}

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}

		public Color GetColor(string name)
		{
			return colors.TryGetValue(name, out Color v) ? v : new Color(0f, 0f, 0f, 0f);
		}

		public void SetVector(string name, Vector4 value)
		{
		}

		public void SetTexture(string name, Texture value)
		{
		}
	}
}
