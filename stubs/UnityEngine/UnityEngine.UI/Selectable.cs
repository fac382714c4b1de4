// Stand-in for the engine's UnityEngine.UI.Selectable: keeps its colours.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public ColorBlock colors { get; set; }
	}
}
