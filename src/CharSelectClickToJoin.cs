/*
 * Lets a player claim one character-select box, either by clicking it with the mouse or by
 * pressing a key or gamepad button while it is the first free box. All boxes share static state on
 * CharacterSelectBox. deviceIds holds each box's gamepad id, with 0 meaning keyboard and mouse or
 * no device. occupiedRectangles marks taken boxes, and keyboardMouseIsOccupied lets only one box
 * hold the keyboard and mouse. Each frame LateUpdate frees boxes whose gamepad has disconnected,
 * then checks for join presses, then fades the box colours toward their hover or base values.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class CharSelectClickToJoin : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler
{
	public CharacterSelectBox csb;

	public float fadeSpeed = 10f;

	public Color hoverColor;

	public Color baseColor;

	public Color borderHoverColor;

	public Color borderBaseColor;

	public Color textBaseColor;

	public Color textHoverColor;

	private bool isHovering;

	/// <summary>
	/// Grows while hovered and shrinks otherwise; multiplied by fadeSpeed it is the lerp factor,
	/// which Color.Lerp clamps to 0..1.
	/// </summary>
	private float timeSinceHover;

	public Image borderImage;

	public Image fillImage;

	public TextMeshProUGUI textComponent;

	private void Ready()
	{
		csb.OnEnterSelect();
		AudioManager.Get().Play("accept");
	}

	/// <summary>
	/// Returns the index of the first unoccupied box, or 4 when every box is taken. Because of
	/// this, only one box at a time reacts to keyboard and gamepad joins.
	/// </summary>
	private int CurrentlyActiveIndex()
	{
		for (int i = 0; i < CharacterSelectBox.occupiedRectangles.Length; i++)
		{
			if (!CharacterSelectBox.occupiedRectangles[i])
			{
				return i;
			}
		}
		return 4;
	}

	private bool respondsToNonMouseInput => CurrentlyActiveIndex() == csb.RectangleIndex;

	public void OnPointerClick(PointerEventData eventData)
	{
		// A click joins only when this box is free and no other box already owns the keyboard and
		// mouse.
		if (!CharacterSelectBox.occupiedRectangles[csb.RectangleIndex] && !CharacterSelectBox.keyboardMouseIsOccupied)
		{
			csb.UseskeyboardMouse = true;
			CharacterSelectBox.keyboardMouseIsOccupied = true;
			Ready();
		}
	}

	/// <summary>
	/// Restores a saved player's device into this box. A player not on keyboard and mouse must hold
	/// a Gamepad, or the cast throws.
	/// </summary>
	public void LoadPlayerChoice(Player player)
	{
		if (player.UsesKeyboardAndMouse)
		{
			CharacterSelectBox.deviceIds[csb.RectangleIndex] = 0;
			csb.UseskeyboardMouse = true;
			CharacterSelectBox.keyboardMouseIsOccupied = true;
		}
		else
		{
			CharacterSelectBox.deviceIds[csb.RectangleIndex] = player.inputDevice.deviceId;
			csb.UseskeyboardMouse = false;
			csb.currentGamePad = (Gamepad)player.inputDevice;
		}
		Ready();
	}

	private void LateUpdate()
	{
		Keyboard keyboard = Keyboard.current;
		Gamepad gamepad = null;
		for (int i = 0; i < CharacterSelectBox.deviceIds.Length; i++)
		{
			bool isDisconnected = true;
			foreach (Gamepad connectedGamepad in Gamepad.all)
			{
				if (CharacterSelectBox.deviceIds[i] == connectedGamepad.deviceId)
				{
					isDisconnected = false;
				}
			}
			// Id 0 is never matched against a gamepad, so keyboard slots and empty slots are
			// skipped. A slot whose pad is gone is cleared and its box freed.
			if (isDisconnected && CharacterSelectBox.deviceIds[i] != 0)
			{
				CharacterSelectBox.deviceIds[i] = 0;
				CharacterSelectBox.occupiedRectangles[i] = false;
			}
		}
		foreach (Gamepad pad in Gamepad.all)
		{
			bool isBound = false;
			for (int j = 0; j < CharacterSelectBox.deviceIds.Length; j++)
			{
				if (CharacterSelectBox.deviceIds[j] == pad.deviceId)
				{
					isBound = true;
				}
			}
			if (isBound)
			{
				continue;
			}
			gamepad = pad;
			// Only the first free box, and only while its menu is in state 0, acts on an unbound
			// pad's buttons; the break after a join stops other pads claiming the same box.
			if (csb.menuState != 0 || !respondsToNonMouseInput)
			{
				continue;
			}
			if (!CharacterSelectBox.keyboardMouseIsOccupied && keyboard.anyKey.wasPressedThisFrame && !keyboard.escapeKey.wasPressedThisFrame)
			{
				CharacterSelectBox.deviceIds[csb.RectangleIndex] = 0;
				csb.UseskeyboardMouse = true;
				CharacterSelectBox.keyboardMouseIsOccupied = true;
				Ready();
				break;
			}
			if (gamepad != null && (gamepad.startButton.wasPressedThisFrame || gamepad.aButton.wasPressedThisFrame))
			{
				CharacterSelectBox.deviceIds[csb.RectangleIndex] = gamepad.deviceId;
				csb.UseskeyboardMouse = false;
				csb.currentGamePad = gamepad;
				Ready();
				break;
			}
		}
		// t is taken before the timer moves. With fadeSpeed 10, hovering reaches full hover colour
		// after 0.1 s.
		float t = timeSinceHover * fadeSpeed;
		if (isHovering)
		{
			timeSinceHover += Time.deltaTime;
		}
		else
		{
			timeSinceHover -= Time.deltaTime;
		}
		fillImage.color = Color.Lerp(baseColor, hoverColor, t);
		borderImage.color = Color.Lerp(borderBaseColor, borderHoverColor, t);
		textComponent.color = Color.Lerp(textBaseColor, textHoverColor, t);
	}

	private void OnEnable()
	{
		isHovering = false;
		timeSinceHover = 0f;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (!CharacterSelectBox.keyboardMouseIsOccupied)
		{
			// Resets a negative timer from a long fade-out, so the fade-in starts at once.
			timeSinceHover = Mathf.Max(timeSinceHover, 0f);
			isHovering = true;
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// Caps the timer at the full-colour point, so the fade-out starts immediately however long
		// the pointer stayed. With fadeSpeed 10 the cap is 0.1 s.
		timeSinceHover = Mathf.Min(timeSinceHover, 1f / fadeSpeed);
		isHovering = false;
	}
}
