// Stand-in for the Input System's KeyControl: one keyboard key.
namespace UnityEngine.InputSystem.Controls
{
	public class KeyControl : ButtonControl
	{
	}
}
