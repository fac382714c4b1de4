/*
 * A character-select button that, when clicked, walks the player through picking one control per
 * action, for keyboard and mouse or for the box's current gamepad depending on
 * CharacterSelectBox.UseskeyboardMouse. LateUpdate drives it. While rebinding, it polls for a
 * newly pressed control, rejects any already chosen in this session, and stores the next one at
 * rebindKeyIndex. After the last slot is filled it hands the array to the box's playerInit through
 * UpdateKeybind. RebindAllKeys snapshots and clears both binding arrays first so a cancel can
 * restore them. Outside rebinding, the button animates its hover scale and color and starts
 * rebinding on Enter or the A button.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class KeyBindButton : SelectableMonoBehaviour, IPointerEnterHandler, IPointerClickHandler, IPointerExitHandler
{
	public float fadeTime = 0.1f;
	public CharacterSelectBox charSelectBox;
	public Image buttonImage;
	/// <summary>
	/// Starts very large so that, before any interaction, the color fade reads as already complete.
	/// </summary>
	private float timeSinceInteracted = 10000f;
	public Color hoverColorAddition;
	public Color clickColorAddition;
	private Color baseColor;
	private Color targetColor;
	private bool isSelected;
	public GameObject FakeArrows;

	public AnimationCurve HoverScaleAnim;

	public GameObject RebindKeysCover;

	public TextMeshProUGUI RebindKeyText;
	public Image rebindImage;
	public string[] KeyListGamePad;
	public string[] KeyListKeyboardMouse;
	public bool[] MouseOnlyKeyList;
	public Sprite[] CircleIndicators_gamePad;
	public Sprite[] CircleIndicators_keyboard;
	public float[] indicatorRotations_keyboard;
	public TextMeshProUGUI mouseOnlyText;
	AnimateTransformUI mouseOnlyTextAnimate;

	public RectTransform bindListParentTop;
	public RectTransform bindListParentBottom;
	public TextMeshProUGUI[] bindingListHypens;
	public TextMeshProUGUI[] bindingListLabels;
	public Image[] bindingListArrows;
	public TextMeshProUGUI[] bindingListChoices;
	Vector2 bindListParentTopOriginalPos;
	const int bindListKeys = 4;

	private float baseScale;

	string[] keyListGamepad_spaced;
	string[] KeyListKeyboardMouse_spaced;

	AnimateTransformUI animateOnButtonBinded;
	AnimateTransformUI[] animateOnButtonWasAlreadyBinded;
	bool leaveKeyRebind = false;

	/// <summary>
	/// Bindings being built, one slot per entry of the matching key list; a null slot has not been
	/// chosen yet.
	/// </summary>
	InputControl[] newBinding_gamepad;
	InputControl[] newBinding_keyboardMouse;
	/// <summary>
	/// Copies taken in RebindAllKeys; a cancel copies them back over the new arrays.
	/// </summary>
	InputControl[] savedBinding_gamepad;
	InputControl[] savedBinding_keyboardMouse;

	const string onClickSound = "navigateMenu", onDone = "accept2", onCancel = "decline2", onAlreadyUsed = "smallError";
	public void Init()
	{

	}

	void Awake()
	{
		text.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language);

		RebindKeyText.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language);
		bindListParentTopOriginalPos = bindListParentTop.anchoredPosition;
		animateOnButtonBinded = GetComponent<AnimateTransformUI>();
		mouseOnlyTextAnimate = mouseOnlyText.GetComponent<AnimateTransformUI>();

		animateOnButtonWasAlreadyBinded = new AnimateTransformUI[bindingListChoices.Length];
		for(int i = 0; i < bindingListChoices.Length; i++)
		{
			animateOnButtonWasAlreadyBinded[i] = bindingListChoices[i].GetComponent<AnimateTransformUI>();
		}
		baseScale = transform.localScale.x;

		baseColor = buttonImage.color;
		targetColor = baseColor;

		keyListGamepad_spaced = new string[KeyListGamePad.Length];
		KeyListKeyboardMouse_spaced = new string[KeyListKeyboardMouse.Length];

		for(int i = 0; i < KeyListGamePad.Length; i++)
		{
			// The localized name has spaces turned into line breaks and underscores into spaces,
			// so "a_b c" is shown as "a b" above "c".
			keyListGamepad_spaced[i] = LocalizedText.localizationTable.GetText(KeyListGamePad[i], Settings.Get().Language).Replace(' ', '\n').Replace('_', ' ');
		}
		for(int i = 0; i < KeyListKeyboardMouse.Length; i++)
		{
			KeyListKeyboardMouse_spaced[i] = LocalizedText.localizationTable.GetText(KeyListKeyboardMouse[i], Settings.Get().Language).Replace(' ', '\n').Replace('_', ' ');
		}
		// These lengths decide how many presses a full rebind takes, since LateUpdate finishes
		// once rebindKeyIndex reaches the key list length.
		newBinding_gamepad = new InputControl[KeyListGamePad.Length];
		newBinding_keyboardMouse = new InputControl[KeyListKeyboardMouse.Length];
	}
	public override void SetToPlayerChoices(Player player, int index)
	{
		if(player.UsesKeyboardAndMouse && player.CustomKeyBinding != null)
		{
			// This keeps a reference to the player's array rather than a copy, so the later
			// Array.Clear and slot writes change that same array. A null CustomKeyBinding leaves
			// both arrays as they were.
			newBinding_keyboardMouse = player.CustomKeyBinding;
		}
		else if(player.CustomKeyBinding != null)
		{
			newBinding_gamepad = player.CustomKeyBinding;
		}
		UpdateKeybind();
	}
	void UpdateKeybind()
	{
		if(charSelectBox.UseskeyboardMouse)
		{
			charSelectBox.playerInit.keybindOverride = newBinding_keyboardMouse;

		}
		else
		{
			charSelectBox.playerInit.keybindOverride = newBinding_gamepad;
		}
	}
	public void SetBaseColor(Color color)
	{
		baseColor = color;
		targetColor = color;
	}
	/// <summary>
	/// Reference comparison over every slot; returns the first matching index or -1. Cleared slots
	/// are null and never match, so only controls picked earlier in the current rebind count as
	/// taken.
	/// </summary>
	int IsControlAlreadyBinded(InputControl control, InputControl[] occupied)
	{
		for(int i = 0; i < occupied.Length; i++)
		{
			if(occupied[i] == control)
			{
				return i;
			}
		}
		return -1;
	}
	private void LateUpdate()
	{
		// Finishing waits for the LateUpdate after the completing or cancelling press, so the
		// box's inputs stay disabled through that press's frame.
		if(leaveKeyRebind)
		{
			FinishRebindingKeys();

			leaveKeyRebind = false;
			return;
		}
		if(rebindingKeys)
		{
			if(charSelectBox.UseskeyboardMouse)
			{
				// Escape cancels, so it can never be bound; the binding held before rebinding is put back.
				if(Keyboard.current.escapeKey.wasPressedThisFrame)
				{
					Array.Copy(savedBinding_keyboardMouse, newBinding_keyboardMouse, newBinding_keyboardMouse.Length);
					leaveKeyRebind = true;
					AudioManager.Get().Play(onCancel);
					return;
				}
				// At most one key is accepted per frame: a taken key is skipped with continue,
				// while an accepted key returns, which also skips the mouse loop.
				foreach(var keyCtrl in Keyboard.current.allKeys)
				{
					if(keyCtrl.wasPressedThisFrame)
					{
						int alreadyBinded_index = IsControlAlreadyBinded(keyCtrl, newBinding_keyboardMouse);

						if(alreadyBinded_index >= 0)
						{
							AudioManager.Get().Play(onAlreadyUsed);

							// The returned slot index selects the list entry showing the control
							// that already holds it.
							animateOnButtonWasAlreadyBinded[alreadyBinded_index].Animate();
							continue;
						}


						newBinding_keyboardMouse[rebindKeyIndex] = keyCtrl;
						rebindKeyIndex++;

						// When the index reaches the list length every slot is filled; returning
						// here keeps UpdateKeyText from indexing past its arrays.
						if(rebindKeyIndex >= KeyListKeyboardMouse_spaced.Length)
						{
							leaveKeyRebind = true;
							UpdateKeybind();
							animateOnButtonBinded.Animate();
							AudioManager.Get().Play(onDone);
							return;
						}

						UpdateKeyText();
						AudioManager.Get().Play(onClickSound);
						animateOnButtonBinded.Animate();
						return;
					}
				}
				foreach(var mouseCtrl in Mouse.current.allControls)
				{
					// The pointer's generic press control is skipped, so a click is stored through
					// its individual button control.
					if(mouseCtrl.path == "/Mouse/press")
					{
						continue;
					}
					// allControls also holds non-button controls such as position, so only
					// ButtonControls can be bound.
					if(mouseCtrl is ButtonControl && ((ButtonControl)mouseCtrl).wasPressedThisFrame)
					{
						int alreadyBinded_index = IsControlAlreadyBinded(mouseCtrl, newBinding_keyboardMouse);

						if(alreadyBinded_index >= 0)
						{
							animateOnButtonWasAlreadyBinded[alreadyBinded_index].Animate();
							AudioManager.Get().Play(onAlreadyUsed);
							continue;
						}

						newBinding_keyboardMouse[rebindKeyIndex] = mouseCtrl;
						rebindKeyIndex++;
						if(rebindKeyIndex >= KeyListKeyboardMouse_spaced.Length)
						{
							leaveKeyRebind = true;
							UpdateKeybind();
							animateOnButtonBinded.Animate();
							AudioManager.Get().Play(onDone);
							return;
						}

						UpdateKeyText();
						animateOnButtonBinded.Animate();
						AudioManager.Get().Play(onClickSound);
						return;
					}
				}
			}
			else
			{
				if(charSelectBox.currentGamePad.selectButton.wasPressedThisFrame)
				{
					Array.Copy(savedBinding_gamepad, newBinding_gamepad, newBinding_gamepad.Length);
					leaveKeyRebind = true;
					AudioManager.Get().Play(onCancel);
					return;
				}
				foreach(var control in charSelectBox.currentGamePad.allControls)
				{
					// Excludes stick direction buttons, start, select (which cancels), two
					// trigger-button paths and every d-pad control.
					if(control is ButtonControl && ((ButtonControl)control).wasPressedThisFrame && !(control.parent is StickControl) && control != charSelectBox.currentGamePad.startButton && control != charSelectBox.currentGamePad.selectButton && control.path != "/DualSenseGamepadHID/leftTriggerButton" && control.path != "/DualSenseGamepadHID/rightTriggerButton" && !control.path.Contains("/dpad"))
					{
						int alreadyBinded_index = IsControlAlreadyBinded(control, newBinding_gamepad);


						if(alreadyBinded_index >= 0)
						{
							animateOnButtonWasAlreadyBinded[alreadyBinded_index].Animate();
							AudioManager.Get().Play(onAlreadyUsed);
							continue;
						}
						newBinding_gamepad[rebindKeyIndex] = control;


						rebindKeyIndex++;
						if(rebindKeyIndex >= keyListGamepad_spaced.Length)
						{
							leaveKeyRebind = true;
							UpdateKeybind();
							animateOnButtonBinded.Animate();
							AudioManager.Get().Play(onDone);
							return;
						}

						UpdateKeyText();
						animateOnButtonBinded.Animate();
						AudioManager.Get().Play(onClickSound);
						return;
					}
				}
			}
			return;
		}
		// Selected plays the hover curve forward from the last interaction; unselected reads it
		// backwards from its last key. For example, with a last key at 0.2, 0.05 s after DeSelect
		// the curve is read at 0.15.
		if(isSelected)
		{
			transform.localScale = baseScale * Vector2.one * HoverScaleAnim.Evaluate(timeSinceInteracted);

		}
		else
		{
			transform.localScale = baseScale * Vector2.one * HoverScaleAnim.Evaluate(HoverScaleAnim.keys[HoverScaleAnim.keys.Length - 1].time - timeSinceInteracted);
		}



		// Color.Lerp clamps t, so the color reaches the target once fadeTime has passed. Before
		// that, each frame moves a growing fraction of the remaining distance; at 0.05 s with
		// fadeTime 0.1 it moves halfway.
		if(!buttonImage.color.Equals(targetColor))
			buttonImage.color = Color.Lerp(buttonImage.color, targetColor, timeSinceInteracted / fadeTime);
		timeSinceInteracted += Time.deltaTime;


		// Enter and A only start rebinding in the select state. Enter also needs keyboard mode,
		// while A needs only a current gamepad.
		if(charSelectBox.menuState != CharSelectMenu.select)
			return;

		Keyboard keyboard = Keyboard.current;
		Gamepad gamepad = charSelectBox.currentGamePad;



		if(keyboard != null && charSelectBox.UseskeyboardMouse && keyboard.enterKey.wasPressedThisFrame && isSelected)
		{
			OnClick();
		}
		else if(gamepad != null && gamepad.aButton.wasPressedThisFrame && isSelected)
		{
			OnClick();
		}

	}

	public override void Activate()
	{
		Select(0);
	}

	public override void DeActivate()
	{
		DeSelect();
	}
	private void DeSelect()
	{
		// Resetting the timer starts the reverse scale curve and the fade back to the base color.
		timeSinceInteracted = 0;
		isSelected = false;
		targetColor = baseColor;
		FakeArrows.SetActive(false);
	}

	public override void Select(int index)
	{
		timeSinceInteracted = 0;


		// Selecting also rewrites the button label with the localized rebind text.
		text.text = LocalizedText.localizationTable.GetText("rebind keys", Settings.Get().Language);
		isSelected = true;
		targetColor = baseColor + hoverColorAddition;
		FakeArrows.SetActive(true);
	}

	void OnClick()
	{
		timeSinceInteracted = 0;
		targetColor = baseColor + clickColorAddition;
		RebindAllKeys();
	}
	bool rebindingKeys = false;
	int rebindKeyIndex = 0;
	/// <summary>
	/// The guard stops a second click from re-snapshotting arrays that are already cleared.
	/// </summary>
	void RebindAllKeys()
	{
		if(rebindingKeys)
			return;
		AudioManager.Get().Play("accept");

		if(newBinding_keyboardMouse != null)
		{
			// Array Clone is shallow, so the snapshot holds the same InputControl references, and
			// clearing the live array leaves the snapshot intact.
			savedBinding_keyboardMouse = (InputControl[])newBinding_keyboardMouse.Clone();
			Array.Clear(newBinding_keyboardMouse, 0, newBinding_keyboardMouse.Length);
		}
		if(newBinding_gamepad != null)
		{
			savedBinding_gamepad = (InputControl[])newBinding_gamepad.Clone();
			Array.Clear(newBinding_gamepad, 0, newBinding_gamepad.Length);
		}

		rebindingKeys = true;
		// Box inputs stay off until FinishRebindingKeys, so presses during capture go only to this
		// button.
		charSelectBox.SetInputsEnabled(false);

		RebindKeysCover.SetActive(true);
		rebindKeyIndex = 0;
		UpdateKeyText();

	}
	void UpdateKeyText()
	{
		if(charSelectBox.UseskeyboardMouse)
		{
			// MouseOnlyKeyList, CircleIndicators_keyboard and indicatorRotations_keyboard are
			// indexed by rebindKeyIndex and need at least as many entries as KeyListKeyboardMouse.
			mouseOnlyText.gameObject.SetActive(MouseOnlyKeyList[rebindKeyIndex]);
			RebindKeyText.text = KeyListKeyboardMouse_spaced[rebindKeyIndex];
			rebindImage.sprite = CircleIndicators_keyboard[rebindKeyIndex];
			rebindImage.rectTransform.localEulerAngles = new Vector3(0, 0, indicatorRotations_keyboard[rebindKeyIndex]);
			bindListParentTop.anchoredPosition = bindListParentTopOriginalPos;
			bindListParentBottom.gameObject.SetActive(true);

			bindingListHypens[0].gameObject.SetActive(true);
			bindingListHypens[1].gameObject.SetActive(true);

			for(int i = 0; i < bindingListChoices.Length; i++)
			{
				bindingListChoices[i].gameObject.SetActive(true);
				if(i < newBinding_keyboardMouse.Length && newBinding_keyboardMouse[i] != null )
				{
					bindingListChoices[i].text = newBinding_keyboardMouse[i].displayName;
				}
				else
				{
					bindingListChoices[i].text = "";
				}
			} 


		}
		else
		{
			mouseOnlyText.gameObject.SetActive(false);
			RebindKeyText.text = keyListGamepad_spaced[rebindKeyIndex];
			rebindImage.sprite = CircleIndicators_gamePad[rebindKeyIndex];
			// Gamepad mode hides the bottom list and restores only the top list's original y.
			bindListParentTop.anchoredPosition = new Vector2(bindListParentTop.anchoredPosition.x, bindListParentTopOriginalPos.y);
			bindListParentBottom.gameObject.SetActive(false);

			for(int i = 0; i < bindingListChoices.Length; i++)
			{
				bindingListChoices[i].gameObject.SetActive(true);
				if(i < newBinding_gamepad.Length && newBinding_gamepad[i] != null)
				{
					bindingListChoices[i].text = newBinding_gamepad[i].displayName;
				}
				else
				{
					bindingListChoices[i].text = "";
				}
			}
			
		}
		// Hides the indicator when the current step has no sprite.
		rebindImage.enabled = rebindImage.sprite != null;
	}
	void FinishRebindingKeys()
	{
		// Puts every pending list and mouse-only animation in its final state before the cover is
		// hidden.
		for(int i = 0; i < animateOnButtonWasAlreadyBinded.Length; i++)
		{
			animateOnButtonWasAlreadyBinded[i].SetToFinalState();
		}
		mouseOnlyTextAnimate.SetToFinalState();
		rebindingKeys = false;
		charSelectBox.SetInputsEnabled(true);

		RebindKeysCover.SetActive(false);
		rebindKeyIndex = 0;

	}


	public void OnPointerClick(PointerEventData eventData)
	{
		if(charSelectBox.menuState == CharSelectMenu.select && !rebindingKeys && charSelectBox.UseskeyboardMouse)
			OnClick();
	}
	public void OnPointerEnter(PointerEventData eventData)
	{
		if(charSelectBox.menuState == CharSelectMenu.select && !rebindingKeys && charSelectBox.UseskeyboardMouse)
			charSelectBox.SetSelected(0);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		// Unlike click and enter, exit is not blocked while rebinding.
		if(charSelectBox.menuState == CharSelectMenu.select && charSelectBox.UseskeyboardMouse)
			DeSelect();
	}
}
