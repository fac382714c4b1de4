// Stand-in for the Input System's InputActionPhase.
namespace UnityEngine.InputSystem
{
	public enum InputActionPhase
	{
		Disabled,
		Waiting,
		Started,
		Performed,
		Canceled
	}
}
