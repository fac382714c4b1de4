using UnityEngine.InputSystem;

/// <summary>
/// The choices of one character select box. Ability values index the ability table.
/// </summary>
public struct PlayerInit
{
	public int team;
	public int color;
	public int ability0;
	public int ability1;
	public int ability2;
	public bool usesKeyboardMouse;
	public Gamepad inputDevice;
	public InputControl[] keybindOverride;
}
