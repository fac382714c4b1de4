// Stand-in for the engine's UnityEngine.Screen: the window's size and mode, changed only by SetResolution.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

		public static Resolution currentResolution => new Resolution { width = width, height = height };

		public static Resolution[] resolutions => new[]
		{
			new Resolution { width = 1280, height = 720 },
			new Resolution { width = 1366, height = 768 },
			new Resolution { width = 1600, height = 900 },
			new Resolution { width = 1920, height = 1080 },
			new Resolution { width = 2560, height = 1440 }
		};

		/// <summary>
		/// Here the new size and mode take effect at once; Unity applies a resolution change only
		/// when the current frame finishes.
		/// </summary>
		public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreenMode = fullscreenMode;
		}
	}
}
