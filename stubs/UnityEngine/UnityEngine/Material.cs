// Stand-in for the engine's UnityEngine.Material: a shader and the named values set on it; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, float> floats;
		readonly Dictionary<string, Color> colors;
		readonly Dictionary<string, Vector4> vectors;
		readonly Dictionary<string, Texture> textures;

		// The renderer this copy was made for by Renderer.material.
		internal Renderer instanceOwner;

		public Shader shader { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
			floats = new Dictionary<string, float>();
			colors = new Dictionary<string, Color>();
			vectors = new Dictionary<string, Vector4>();
			textures = new Dictionary<string, Texture>();
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			vectors = new Dictionary<string, Vector4>(source.vectors);
			textures = new Dictionary<string, Texture>(source.textures);
		}

		public Color color
		{
			get => GetColor("_Color");
			set => SetColor("_Color", value);
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}

		public float GetFloat(string name)
		{
			return floats.TryGetValue(name, out float v) ? v : 0f;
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
			vectors[name] = value;
		}

		public Vector4 GetVector(string name)
		{
			return vectors.TryGetValue(name, out Vector4 v) ? v : new Vector4(0f, 0f, 0f, 0f);
		}

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}

		public Texture GetTexture(string name)
		{
			return textures.TryGetValue(name, out Texture v) ? v : null;
		}
	}
}
