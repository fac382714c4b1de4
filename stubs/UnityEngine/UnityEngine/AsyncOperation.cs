// Stand-in for the engine's UnityEngine.AsyncOperation: a scene load that completes on a later frame once activation is allowed.
namespace UnityEngine
{
	public class AsyncOperation
	{
		internal int startFrame;

		public bool allowSceneActivation { get; set; } = true;
	}
}
