// Stand-in for the engine's UnityEngine.UI.Selectable: keeps its colours and interactable flag.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public ColorBlock colors { get; set; }

		public bool interactable { get; set; } = true;
	}
}
