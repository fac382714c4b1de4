/*
 * Opens the Steam friends overlay when the menu's Accept action fires, provided InputActive is
 * set, the component is active and enabled, and the Steam client is valid.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class InviteFriendsButton: MonoBehaviour, IMenuItem
{
    public bool InputActive { get; set; }

    public void Init()
    {
    }

    private void Awake()
    {
        // Unsubscribing first keeps OnClick from being attached twice to the shared Accept action.
        MenuInputHandler.Instance.MenuMap.Accept.performed -= OnClick;
        MenuInputHandler.Instance.MenuMap.Accept.performed += OnClick;
    }

    private void OnDestroy()
    {
        // Detaches from the shared action so a destroyed button gets no more callbacks.
        MenuInputHandler.Instance.MenuMap.Accept.performed -= OnClick;
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void Click()
    {
        if (!InputActive || !isActiveAndEnabled)
        {
            return;
        }

        if (SteamClient.IsValid)
        {
            SteamFriends.OpenOverlay("friends");
        }
    }

    private void OnClick(InputAction.CallbackContext context)
    {
        Click();
    }
}
