/*
 * Builds one InputActionMap in code. The constructor creates the empty map, and MenuMapActions
 * fills it with Accept, Back and five movement actions. Accept and Back each bind two keys and one
 * gamepad button, and every move action maps one four-direction source. Actions report input only
 * while the whole map is enabled through Enable, and Disable silences them all together.
 */
using UnityEngine.InputSystem;

/// <summary>
/// The shared menu input actions. Each MoveN reads one source (arrow keys, WASD, left stick, dpad,
/// right stick) as a digital Vector2, so a push gives one performed callback and one source never
/// masks another.
/// </summary>
public class MenuControls
{
	InputActionMap menuMap;

	public MenuMapActions MenuMap { get; }

	public MenuControls()
	{
		// The map must exist before MenuMapActions adds to it. The Input System accepts new
		// actions only while a map is disabled, which a new map is.
		menuMap = new InputActionMap("MenuMap");
		MenuMap = new MenuMapActions(menuMap);
	}

	public void Enable()
	{
		menuMap.Enable();
	}

	public void Disable()
	{
		menuMap.Disable();
	}

	public class MenuMapActions
	{
		public InputAction Accept { get; }
		public InputAction Back { get; }
		public InputAction Move0 { get; }
		public InputAction Move1 { get; }
		public InputAction Move2 { get; }
		public InputAction Move3 { get; }
		public InputAction Move4 { get; }

		public MenuMapActions(InputActionMap map)
		{
			// Extra bindings on an action act as alternatives, so enter, space or the south button
			// each trigger Accept.
			Accept = map.AddAction("Accept", InputActionType.Button, "<Keyboard>/enter");
			Accept.AddBinding("<Keyboard>/space");
			Accept.AddBinding("<Gamepad>/buttonSouth");

			Back = map.AddAction("Back", InputActionType.Button, "<Keyboard>/escape");
			Back.AddBinding("<Keyboard>/backspace");
			Back.AddBinding("<Gamepad>/buttonEast");

			Move0 = AddMove(map, "Move0", "<Keyboard>/upArrow", "<Keyboard>/downArrow", "<Keyboard>/leftArrow", "<Keyboard>/rightArrow");
			Move1 = AddMove(map, "Move1", "<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d");
			Move2 = AddMove(map, "Move2", "<Gamepad>/leftStick/up", "<Gamepad>/leftStick/down", "<Gamepad>/leftStick/left", "<Gamepad>/leftStick/right");
			Move3 = AddMove(map, "Move3", "<Gamepad>/dpad/up", "<Gamepad>/dpad/down", "<Gamepad>/dpad/left", "<Gamepad>/dpad/right");
			Move4 = AddMove(map, "Move4", "<Gamepad>/rightStick/up", "<Gamepad>/rightStick/down", "<Gamepad>/rightStick/left", "<Gamepad>/rightStick/right");
		}

		static InputAction AddMove(InputActionMap map, string name, string up, string down, string left, string right)
		{
			// A Value action with a 2DVector composite. Holding up and right together gives a
			// diagonal, normalised by default to about 0.707 on each axis.
			InputAction action = map.AddAction(name, InputActionType.Value);
			action.AddCompositeBinding("2DVector")
				.With("Up", up)
				.With("Down", down)
				.With("Left", left)
				.With("Right", right);
			return action;
		}
	}
}
