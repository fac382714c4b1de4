// Stand-in for the Input System's InputActionPhase.
namespace UnityEngine.InputSystem
{
	public enum InputActionPhase
	{
		Waiting,
		Started,
		Performed,
		Canceled
	}
}
