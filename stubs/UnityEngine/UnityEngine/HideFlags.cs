// Stand-in for the engine's UnityEngine.HideFlags: the values the code sets; they change nothing here.
namespace UnityEngine
{
	public enum HideFlags
	{
		None = 0,
		DontUnloadUnusedAsset = 32
	}
}
