// Stand-in for the engine's UnityEngine.Video.VideoClip: a video's pixel size; it holds no frames.
namespace UnityEngine.Video
{
	public sealed class VideoClip : Object
	{
		public VideoClip(uint width, uint height)
		{
			this.width = width;
			this.height = height;
		}

		public uint width { get; }
		public uint height { get; }
	}
}
