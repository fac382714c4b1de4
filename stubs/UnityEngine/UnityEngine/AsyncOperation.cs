// Stand-in for the engine's UnityEngine.AsyncOperation: a scene load that completes on a later frame once activation is allowed.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal int startFrame;

		public bool isDone { get; internal set; }

		public float progress => isDone ? 1f : Time.frameCount > startFrame ? 0.9f : 0f;

		public bool allowSceneActivation { get; set; } = true;
	}
}
