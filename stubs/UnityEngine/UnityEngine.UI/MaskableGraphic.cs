// Stand-in for the engine's UnityEngine.UI.MaskableGraphic.
namespace UnityEngine.UI
{
	public abstract class MaskableGraphic : Graphic
	{
	}
}
