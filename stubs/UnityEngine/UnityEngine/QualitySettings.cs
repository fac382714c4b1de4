// Stand-in for the engine's UnityEngine.QualitySettings: vertical sync kept as data; the quality level changes nothing here.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;

		public static void SetQualityLevel(int index)
		{
		}
	}
}
