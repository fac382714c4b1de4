// Stand-in for the engine's UnityEngine.SceneManagement.Scene: the name and build index of a loaded scene.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; }
		public int buildIndex { get; }

		internal Scene(string name, int buildIndex)
		{
			this.name = name;
			this.buildIndex = buildIndex;
		}
	}
}
