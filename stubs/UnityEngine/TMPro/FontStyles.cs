// Stand-in for TextMeshPro's FontStyles.
namespace TMPro
{
	[System.Flags]
	public enum FontStyles
	{
		Normal = 0,
		Bold = 1
	}
}
