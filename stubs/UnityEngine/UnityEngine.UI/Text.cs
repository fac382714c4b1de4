// Stand-in for the engine's UnityEngine.UI.Text: keeps its text.
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		public virtual string text { get; set; }
	}
}
