/*
 * A menu item that quits the application when the menu Accept action fires, but only if the item
 * is active and input is enabled.
 */
using UnityEngine;

public class ExitButton : MonoBehaviour, IMenuItem
{
	public bool InputActive { get; set; }

	public void Init()
	{
	}

	private void Awake()
	{
		// Unsubscribing first keeps the handler registered only once.
		MenuInputHandler.Instance.MenuMap.Accept.performed -= OnClick;
		MenuInputHandler.Instance.MenuMap.Accept.performed += OnClick;
	}

	private void OnDestroy()
	{
		MenuInputHandler.Instance.MenuMap.Accept.performed -= OnClick;
	}

	private void OnClick(UnityEngine.InputSystem.InputAction.CallbackContext context)
	{
		Click();
	}

	public void Click()
	{
		if (InputActive && base.isActiveAndEnabled)
		{
			Application.Quit();
		}
	}
}
