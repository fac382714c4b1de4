// Stand-in for the engine's UnityEngine.Video.VideoPlayer: keeps its clip, target and play state; it decodes nothing.
namespace UnityEngine.Video
{
	public sealed class VideoPlayer : Behaviour
	{
		public VideoClip clip { get; set; }
		public RenderTexture targetTexture { get; set; }
		public bool isPlaying { get; private set; }

		// A clip is ready as soon as it is set.
		public bool isPrepared => clip != null;

		public void Play()
		{
			isPlaying = clip != null;
		}
	}
}
