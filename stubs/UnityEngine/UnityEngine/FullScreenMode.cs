// Stand-in for the engine's UnityEngine.FullScreenMode: how the game window fills the screen.
namespace UnityEngine
{
	public enum FullScreenMode
	{
		ExclusiveFullScreen,
		FullScreenWindow,
		Windowed
	}
}
