/*
 * Starts a scene load on `Accept` or `Click`: the online character select, the tutorial, or the
 * local character select, depending on its flags. Activation is held back until `Update` has
 * counted `timeBeforeSceneSwap` seconds since the click. The online mode needs a valid Steam
 * client.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Steamworks;

public class PlayButton : MonoBehaviour, IMenuItem {
    public Settings settings;

    public int NumberOfStates {
        get {
            return 0;
        }
    }

    public MainMenu mainMenu;
    public bool InputActive { get; set; }
    public bool startOnlineInstead;
    public bool startTutorialInstead;
    public AnimateInOutUI discordButton;
    public float timeBeforeSceneSwap = 1;
    AsyncOperation sceneLoading;
    float timeSinceClicked;

    public void Init() {

    }

    void Awake() {
        // Removing before adding keeps the handler from being registered twice.
        MenuInputHandler.Instance.MenuMap.Accept.performed -= OnClick;
        MenuInputHandler.Instance.MenuMap.Accept.performed += OnClick;
    }

    void OnDestroy() {
        MenuInputHandler.Instance.MenuMap.Accept.performed -= OnClick;
    }

    void Start() {
        timeSinceClicked = 0;
        sceneLoading = null;
    }

    void Update() {
        if (sceneLoading != null) {
            // The timer only advances once a load exists, so activation is released only after a
            // click.
            timeSinceClicked += Time.deltaTime;
        }
        if (timeSinceClicked >= timeBeforeSceneSwap) {
            sceneLoading.allowSceneActivation = true;
        }
    }

    /// <summary>
    /// Sets the tutorial's gamepad flag when the clicking device is one of the connected gamepads.
    /// Other devices leave the flag unchanged.
    /// </summary>
    public void PrepareTutorial(InputDevice deviceUsedToClick) {
        for (int i = 0; i < Gamepad.all.Count; i++) {
            if (deviceUsedToClick != null) {
                if (deviceUsedToClick.deviceId == Gamepad.all[i].deviceId) {
                    TutorialGameHandler.SwapToGamePadNextUpdate = true;
                }
            }
        }
    }

    public void Click() {
        // A non-null `sceneLoading` means a load has already begun, so repeat clicks are ignored.
        if (!InputActive || sceneLoading != null || !isActiveAndEnabled) {
            return;
        }
        if (startOnlineInstead && !SteamClient.IsValid) {
            return;
        }
        AudioManager.Get().Play("menuWhoosh1");
        AudioManager.Get().Play("startGame");
        if (startOnlineInstead) {
            sceneLoading = SceneManager.LoadSceneAsync("ChSelect_online");
        }  else if (startTutorialInstead) {
            sceneLoading = SceneManager.LoadSceneAsync("Tutorial");
        }
        else {
            sceneLoading = SceneManager.LoadSceneAsync("CharacterSelect");
        }
        // The scene loads in the background but does not activate until `Update` releases it.
        sceneLoading.allowSceneActivation = false;
        mainMenu.DisableAll();
        discordButton.AnimateIn_reverse();
    }

    void OnClick(InputAction.CallbackContext context) {

        // The device has to be read from the callback context here, because `Click` takes no
        // context.
        if (startTutorialInstead) {
            PrepareTutorial(context.control.device);
        }
        Click();
    }
}
