// Stand-in for the engine's UnityEngine.SceneManagement.LoadSceneMode: replace the scene or add to it.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}
}
