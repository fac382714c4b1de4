/*
 * Switches between the main and options menus. `Accept` or a direct `Click` enables one menu and
 * disables the other, depending on `reverse`. `Back` returns to the main menu only through a
 * reverse button, and only after a delay spent in the options menu. A static flag shared by every
 * instance stops a second button from acting in the same frame, and `Update` clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class OptionsButton : MonoBehaviour, IMenuItem {

    public Constants.Button[] ClickButtons;
    public List<int> players;
    public bool reverse;
    public MainMenu optionsMenu;
    public MainMenu mainMenu;
    /// <summary>
    /// Seconds the options menu must stay enabled before `Back` works.
    /// </summary>
    public float timeBeforeBackButtonsAreAvailable = 1;
    float timeInOptionsMenu;
    public UnityEvent onClick;
    /// <summary>
    /// Static, so one click blocks every other `OptionsButton` until the next `Update` clears it.
    /// </summary>
    private static bool optionbuttonWasPressedThisFrame = false;
    public bool InputActive { get; set; }

    void Awake() {
        // Removing before adding keeps a re-run `Awake` from registering the handlers twice.
        MenuInputHandler.Instance.MenuMap.Accept.performed -= OnAccept;
        MenuInputHandler.Instance.MenuMap.Accept.performed += OnAccept;
        MenuInputHandler.Instance.MenuMap.Back.performed -= OnBack;
        MenuInputHandler.Instance.MenuMap.Back.performed += OnBack;
    }
    void OnDestroy() {
        MenuInputHandler.Instance.MenuMap.Accept.performed -= OnAccept;
        MenuInputHandler.Instance.MenuMap.Back.performed -= OnBack;
    }

    void OnAccept(InputAction.CallbackContext context) {
        Click();
    }

    public void Click() {
        if (!InputActive || !isActiveAndEnabled || optionbuttonWasPressedThisFrame) {
            return;
        }

        if (reverse) {
            onClick?.Invoke();

            mainMenu.EnableAll();
            optionsMenu.DisableAll();
            AudioManager.Get().Play("return3");
            optionbuttonWasPressedThisFrame = true;
        }
        else {
            onClick?.Invoke();

            mainMenu.DisableAll();
            optionsMenu.EnableAll();
            AudioManager.Get().Play("return3");
            optionbuttonWasPressedThisFrame = true;
        }
    }

    void OnBack(InputAction.CallbackContext context) {
        // `timeInOptionsMenu` grows only while the options menu is enabled, so with the default of
        // 1, `Back` is ignored for the first second.
        if (reverse && optionsMenu.IsEnabled && timeInOptionsMenu > timeBeforeBackButtonsAreAvailable && isActiveAndEnabled) {
            mainMenu.EnableAll();
            optionsMenu.DisableAll();
            AudioManager.Get().Play("return");
        }
    }

    // Update is called once per frame
    void Update() {
        optionbuttonWasPressedThisFrame = false;
        if (optionsMenu.IsEnabled) {
            timeInOptionsMenu += Time.deltaTime;
        }
        else {
            // Leaving the options menu restarts the delay for the next visit.
            timeInOptionsMenu = 0;
        }
    }

    public void Init() {

    }
}
