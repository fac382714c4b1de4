// Stand-in for the engine's UnityEngine.QualitySettings: the chosen quality level and vertical sync, kept as data.
namespace UnityEngine
{
	public static class QualitySettings
	{
		static int level;

		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void SetQualityLevel(int index)
		{
			level = index;
		}
	}
}
