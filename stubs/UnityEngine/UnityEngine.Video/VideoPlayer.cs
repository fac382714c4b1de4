// Stand-in for the engine's UnityEngine.Video.VideoPlayer: keeps its clip and target; it decodes and plays nothing.
namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		public VideoClip clip { get; set; }
		public RenderTexture targetTexture { get; set; }

		// A clip is ready as soon as it is set.
		public bool isPrepared => clip != null;

		public void Play()
		{
		}
	}
}
