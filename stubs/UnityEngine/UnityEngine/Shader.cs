// Stand-in for the engine's UnityEngine.Shader: a named shader and the global shader values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		// Every name finds a shader; the same name always finds the same one.
		public static Shader Find(string name)
		{
			if (!shaders.TryGetValue(name, out Shader shader))
			{
				shader = new Shader { name = name };
				shaders[name] = shader;
			}
			return shader;
		}

		public static void SetGlobalFloat(string name, float value)
		{
			globals[name] = value;
		}

		public static void SetGlobalVector(string name, Vector4 value)
		{
			globals[name] = value;
		}

		public static void SetGlobalTexture(string name, Texture value)
		{
			globals[name] = value;
		}

		public static float GetGlobalFloat(string name)
		{
			return globals.TryGetValue(name, out object v) && v is float f ? f : 0f;
		}

		public static Texture GetGlobalTexture(string name)
		{
			return globals.TryGetValue(name, out object v) ? v as Texture : null;
		}
	}
}
