/*
 * Runs a vertical menu list. Start keeps each configured object that has an IMenuItem, recording
 * its RectTransform and starting position, then enables or disables the list. Only the item at
 * yPos has InputActive set, and five shared move actions step yPos up or down with wraparound.
 * Each frame every item is offset from its start position: rightward by the in curve while
 * enabled, staggered from the top, or upward by the out curve while disabled, staggered from the
 * bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{

	public AnimationCurve AnimateInOptions;
	public AnimationCurve AnimateOutOptions;
	public float optionAnimateDelay = 0.3f;

	public List<GameObject> ConfiguredMenuItems;

	List<Vector2> originalMenuItemPositions;
	List<RectTransform> MenuItemTransforms;
	List<IMenuItem> MenuItems;
	List<int> Indices;
	List<int> MaxIndices;

	public bool startDisabled = true;

	int yPos = 0;

	bool isEnabled = false;

	float timeSinceEnabled;
	float timeSinceDisabled;
	void Start()
	{
		SteamFrame.SetHidden(false);
		Application.targetFrameRate = 300;

		yPos = 0;

		Indices = new List<int>();
		MenuItems = new List<IMenuItem>();

		originalMenuItemPositions = new List<Vector2>();
		MenuItemTransforms = new List<RectTransform>();


		for(int i = 0; i < ConfiguredMenuItems.Count; i++)
		{
			IMenuItem item = ConfiguredMenuItems[i].GetComponent<IMenuItem>();
			if(item != null)
			{
				Indices.Add(0);
				MenuItems.Add(item);
				RectTransform rt = ConfiguredMenuItems[i].GetComponent<RectTransform>();
				MenuItemTransforms.Add(rt);
				originalMenuItemPositions.Add(rt.anchoredPosition);
			}
		}
		if(startDisabled)
		{
			DisableAll();
			// A large elapsed time makes every item read the out curve far past its stagger delay
			// from the first frame, instead of playing the exit.
			timeSinceDisabled = 1000;
		}
		else
		{
			EnableAll();
		}

		AudioManager.Get()?.OnEnteredMenus();

		GameSession.inMenus = true;

		// In an online game, the lobby owner reopens the lobby to joining on reaching the menus.
		if(GameLobby.isOnlineGame && SteamManager.LocalPlayerIsLobbyOwner)
			SteamManager.instance.currentLobby.SetJoinable(true);
	}

	void Awake()
	{
		// Removing before adding keeps this menu subscribed at most once to each action.
		MenuInputHandler.Instance.MenuMap.Move0.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move0.performed += OnMove;

		MenuInputHandler.Instance.MenuMap.Move1.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move1.performed += OnMove;

		MenuInputHandler.Instance.MenuMap.Move2.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move2.performed += OnMove;

		MenuInputHandler.Instance.MenuMap.Move3.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move3.performed += OnMove;

		MenuInputHandler.Instance.MenuMap.Move4.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move4.performed += OnMove;
	}
	/// <summary>
	/// Unsubscribing stops the shared actions from calling OnMove on a destroyed menu.
	/// </summary>
	void OnDestroy()
	{
		MenuInputHandler.Instance.MenuMap.Move0.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move1.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move2.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move3.performed -= OnMove;
		MenuInputHandler.Instance.MenuMap.Move4.performed -= OnMove;
	}
	public void DisableAll()
	{
		for(int i = 0; i < MenuItems.Count; i++)
		{
			MenuItems[i].InputActive = false;
		}
		isEnabled = false;
		timeSinceDisabled = 0;
	}
	public void EnableAll()
	{
		for(int i = 0; i < MenuItems.Count; i++)
		{
			MenuItems[i].Init();
		}

		AudioManager.Get().Play("menuWhoosh1");
		isEnabled = true;
		yPos = 0;
		// Needs at least one menu item, since index 0 is read directly.
		MenuItems[yPos].InputActive = true;

		timeSinceEnabled = 0;
		timeSinceDisabled = 1000;
	}

	public bool IsEnabled => isEnabled;

	// Update is called once per frame
	void Update()
	{
		timeSinceDisabled += Time.deltaTime;
		timeSinceEnabled += Time.deltaTime;

		if(isEnabled)
		{
			for(int i = 0; i < MenuItems.Count; i++)
			{
				// For example, with a 0.3 s delay, the third item (i = 2) at 1.0 s after enabling
				// reads the curve at 0.4.
				MenuItemTransforms[i].anchoredPosition = originalMenuItemPositions[i] + Vector2.right * AnimateInOptions.Evaluate(timeSinceEnabled - optionAnimateDelay * i);
			}
		}
		else
		{
			for(int i = 0; i < MenuItems.Count; i++)
			{
				// The order is reversed: with four items, the last uses no delay and the first
				// waits 0.9 s.
				MenuItemTransforms[i].anchoredPosition = originalMenuItemPositions[i] + Vector2.up * AnimateOutOptions.Evaluate(timeSinceDisabled - optionAnimateDelay * (MenuItems.Count - 1 - i));
			}
		}
	}

	private void OnMove(InputAction.CallbackContext context)
	{
		if(!isActiveAndEnabled)
			return;

		if(!isEnabled)
			return;

		Vector2 direction = context.ReadValue<Vector2>();

		// Only vertical input past the dead zone moves the selection. InputActive is still
		// reapplied on any move event.
		if(direction.y > (float)Constants.DEADZONE)
		{
			AudioManager.Get().Play("navigateMenu");
			Up();
		}
		else if(-direction.y > (float)Constants.DEADZONE)
		{
			AudioManager.Get().Play("navigateMenu");
			Down();
		}
		for(int i = 0; i < MenuItems.Count; i++)
		{	
			MenuItems[i].InputActive = yPos == i;
		}

		IMenuItem selected = MenuItems[yPos];
	}
	public void Down()
	{
		// Wraps around: with three items, Down from 2 gives 0, and Up from 0 gives (0 - 1 + 3) % 3
		// = 2.
		yPos = (yPos + 1) % MenuItems.Count;
	}
	public void Up()
	{
		yPos = (yPos - 1 + MenuItems.Count) % MenuItems.Count;
	}

	public void Select(int newYPos)
	{
		if(!isActiveAndEnabled)
			return;

		if(!isEnabled)
			return;

		// No range check is done here, so newYPos must be a valid item index.
		yPos = newYPos;
		for(int i = 0; i < MenuItems.Count; i++)
		{
			MenuItems[i].InputActive = yPos == i;
		}

		IMenuItem selected = MenuItems[yPos];

		AudioManager.Get().Play("navigateMenu");
	}
}
