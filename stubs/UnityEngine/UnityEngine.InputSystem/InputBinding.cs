// Stand-in for the Input System's InputBinding: a control path an action listens to, and the override that replaces it.
namespace UnityEngine.InputSystem
{
	public struct InputBinding
	{
		public string name { get; set; }
		public string path { get; set; }
		public string overridePath { get; set; }
		public bool isComposite { get; set; }
		public bool isPartOfComposite { get; set; }

		public string effectivePath => overridePath ?? path;
	}
}
