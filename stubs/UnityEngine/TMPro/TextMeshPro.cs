// Stand-in for TextMeshPro's TextMeshPro (world-space text).
namespace TMPro
{
	public class TextMeshPro : TMP_Text
	{
	}
}
