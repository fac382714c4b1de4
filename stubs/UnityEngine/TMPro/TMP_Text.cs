// Stand-in for TextMeshPro's TMP_Text: keeps its text, font, size and style; draws nothing.
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_Text : Graphic
	{
		public virtual string text { get; set; }

		public TMP_FontAsset font { get; set; }

		public float fontSize { get; set; } = 36;

		public FontStyles fontStyle { get; set; }

		public void SetText(string sourceText)
		{
			text = sourceText;
		}

		public void UpdateFontAsset()
		{
		}
	}
}
