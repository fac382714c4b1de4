// Stand-in for TextMeshPro's TextMeshProUGUI (canvas text).
namespace TMPro
{
	public class TextMeshProUGUI : TMP_Text
	{
	}
}
