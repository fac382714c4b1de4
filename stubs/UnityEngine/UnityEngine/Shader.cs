// Stand-in for the engine's UnityEngine.Shader: a named shader; the global shader values set on it are not kept, as nothing is drawn.
namespace UnityEngine
{
	public sealed class Shader : Object
	{
		// Every name finds a shader.
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}

		public static void SetGlobalFloat(string name, float value)
		{
		}

		public static void SetGlobalVector(string name, Vector4 value)
		{
		}

		public static void SetGlobalTexture(string name, Texture value)
		{
		}
	}
}
