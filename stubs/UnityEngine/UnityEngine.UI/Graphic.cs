// Stand-in for the engine's UnityEngine.UI.Graphic: keeps its colour and material; draws nothing. A raycast target takes
// the pointer where it lies on the screen (EventSystem).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;

		public virtual Material material { get; set; }

		public virtual Material materialForRendering => material;

		public bool raycastTarget { get; set; } = true;

		public RectTransform rectTransform => transform as RectTransform;
	}
}
