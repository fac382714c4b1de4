using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using System.Collections.Generic;
using Steamworks;

/**
 * The menu which deals with users leaving the game.
 * This is currently assigned to all players. 
 */
public class ExitGameMenu : MonoBehaviour
{
    public GameObject canvas;
    public AnimationCurve scaleAnim;
    public RectTransform leaveGameButton;
    public RectTransform exitButton;
    public Color yesSelectedColor;
    public Color noSelectedColor;

    private Color yesColor;
    private Color noColor;

    private bool isOpen;

    private Player controllingPlayer;
    private bool leaveGameSelected;


    // Gamepad navigation logic
    // ----------------------------------------------
    private bool padClickedLeft    = false;
    private bool padClickedRight   = false;
    private bool padClickedLeft2   = false;
    private bool padClickedRight2  = false;


    // Animation
    // ----------------------------------------------
    [SerializeField] private Image vImage;
    [SerializeField] private Image vCircleImage;

    [SerializeField] private Image xImage;
    [SerializeField] private Image xCircleImage;
    private float timeSinceFlip = 0.0f;

    /**
     *  Unity hook which is called when an object is created. 
     */
    private void Awake()
    {
        canvas.SetActive(false);
        isOpen = false;

        // The colors set in the editor are taken as the unselected colors before Update starts
        // overwriting them.
        yesColor = vImage.color;
        noColor  = xImage.color;
    }

    /**
     *  Opens the exit dialogue.
     */
    private void Open(Player player)
    {
        isOpen = true;

        controllingPlayer = player;

        canvas.SetActive(true);
        // The opening player's own inputs are suppressed until Close, which relies on
        // controllingPlayer still being set.
        player.ignoreAllInputs = true;

        AudioManager.Get().Play("return");
    }

    /**
     *  Closes the exit dialogue.
     */
    public void Close()
    {
        isOpen = false;
        // Close dereferences controllingPlayer, so it must only run while the dialog is open; a
        // second call throws.
        controllingPlayer.ignoreAllInputs = false;

        controllingPlayer = null;
        canvas.SetActive(false);


        AudioManager.Get().Play("return");
    }

    /**
     * Sets the hovering state of the exit game button to true. 
     */
    public void  HoverLeaveGame()
    {
        leaveGameSelected = true;
    }

    /**
     * Sets the hovering state of the exit game button to false. 
     */
    public void HoverCancel()
    {
        leaveGameSelected = false;
    }

    /**
     *  Called when the accept button is pressed after the accept button has been selected. 
     *  This is single-client function, open to improvement. 
     */
    public void LeaveGame()
    {
        // The dialog is not closed here, so the controlling player keeps ignoring inputs unless
        // leaving the game replaces this object.
        GameSessionHandler.LeaveGame(false, true);
    }

    /**
     *  Determines whether to leave the game or close the exit game menu depending on the currently selected button state. 
     */ 
    private void clickSelectedButton()
    {
        if (leaveGameSelected)
        {
            LeaveGame();
        }
        else
        {
            Close();
        }

    }

    /**
     *  Toggles the currently selected state for the buttons. 
     */
    private void flipSelected()
    {
        AudioManager.Get().Play("navigateMenu");

        timeSinceFlip = 0.0f;

        // reset the scale of the currently selected button. 
        if (leaveGameSelected)
        {
            
            // Only the button losing selection is reset to unit scale; Update keeps rescaling the
            // selected one, so without this the old button would stay at whatever scale the curve
            // last gave it.
            leaveGameButton.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else
        {
            exitButton.localScale  = new Vector3(1.0f, 1.0f, 1.0f);
        }

        leaveGameSelected = !leaveGameSelected;
    }


    /**
     *  Receives input and processes it according to what device was last used by the leaving player.
     *  Clicking and navigation logic is contained here. 
      */
    private void UpdatePlayer(Player player)
    {
        var id = player.Id;

        if(player.UsesKeyboardAndMouse)
        {
            var kb = Keyboard.current;

            if (kb.enterKey.wasPressedThisFrame)
            {
                clickSelectedButton();
            }
            else if (kb.escapeKey.wasPressedThisFrame)
            {
                Close();
            }
            else if (kb.rightArrowKey.wasPressedThisFrame || kb.leftArrowKey.wasPressedThisFrame || kb.dKey.wasPressedThisFrame || kb.aKey.wasPressedThisFrame)
            {
                    flipSelected();
            }


        }
        else 
        { 
            // The cast assumes any non-keyboard player's device is a Gamepad; another device type
            // throws here.
            var pad = (Gamepad)player.inputDevice;

            if (pad.IsUsable_())
            {
                if (pad.aButton.wasPressedThisFrame)
                {
                    clickSelectedButton();
                }
                else if (pad.bButton.wasPressedThisFrame || pad.selectButton.wasPressedThisFrame)
                {
                    Close();
                }

                // Process ultimate controller joystick state. 
                if(pad.rightStick.ReadValue().x > Constants.DEADZONE && !padClickedRight)
                {
                    padClickedRight = true;
                    padClickedLeft = false;
                    flipSelected();
                }         
                else if(pad.rightStick.ReadValue().x < -Constants.DEADZONE && !padClickedLeft)
                {
                    padClickedRight = false;
                    padClickedLeft = true;
                    flipSelected();
                }
                else if(Mathf.Abs(pad.rightStick.ReadValue().x) < Constants.DEADZONE)
                {
                    padClickedRight = false;
                    padClickedLeft = false;
                }

                // Process default controller joystick state.
                if (pad.leftStick.ReadValue().x > Constants.DEADZONE && !padClickedRight2)
                {
                    padClickedRight2 = true;
                    padClickedLeft2 = false;
                    flipSelected();
                }         
                else if(pad.leftStick.ReadValue().x < -Constants.DEADZONE && !padClickedLeft2)
                {
                    padClickedRight2 = false;
                    padClickedLeft2 = true;
                    flipSelected();
                }
                else if(Mathf.Abs(pad.leftStick.ReadValue().x) < Constants.DEADZONE)
                {
                    padClickedRight2 = false;
                    padClickedLeft2 = false;
                }

                if(pad.dpad.right.wasPressedThisFrame || pad.dpad.left.wasPressedThisFrame)
                {
                    flipSelected();
                }
            }
            else
            {
                // Reset state of controller joystick on controller disconnect.
                padClickedRight2= false;
                padClickedLeft2= false;
                padClickedRight = false;
                padClickedLeft = false;
            }
        }

    }

    /**
     *  Most basic update function, waiting for the escape key to be pressed.
     *  Once the escape key is pressed then we update the players. This particular function is updated for all players, but the
     *  Open() call will yield to lock all players in the session 
     */ 
    private void updateUnOpenend(Player player)
    {
        if (player.UsesKeyboardAndMouse)
        {
            var kb = Keyboard.current;
            if (kb.escapeKey.wasPressedThisFrame)
            {
                Open(player);
            }
        }
        else
        {
            var pad = (Gamepad)player.inputDevice;
            if (pad.IsUsable_())
            {
                if (pad.startButton.wasPressedThisFrame)
                {
                    Open(player);
                }
            }
        }
    }

    /**
     * Unity hook which runs every frame of the game. 
     */
    private void Update()
    {
        // The counter grows while the menu is closed and is never read in this file.
        timeSinceFlip += Time.deltaTime;

        // Close if pause menu.
        if (GameSessionHandler.GameIsPaused)
        {
            if (isOpen)
            {
                Close();
            }
            return;
        }

        if (isOpen)
        {
            // Animate the menu button selection scaling. 
            float scale = scaleAnim.Evaluate(Time.timeSinceLevelLoad);

            if (leaveGameSelected)
            {
                leaveGameButton.localScale = new Vector3(scale, scale, 1.0f);
                vImage.color = yesSelectedColor;
                vCircleImage.color = yesSelectedColor;

                xImage.color = noColor;
                xCircleImage.color = noColor;
            }
            else
            {
                exitButton.localScale = new Vector3(scale, scale, 1.0f);
                vImage.color = yesColor;
                vCircleImage.color = yesColor;

                xImage.color = noSelectedColor;
                xCircleImage.color = noSelectedColor;
            }
        }

        if (GameLobby.isOnlineGame)
        {
            if (isOpen)
            {
                UpdatePlayer(controllingPlayer);
            }
            else
            {
                // Online, only local players can open the dialog; there is no break, so if two
                // press in one frame the later one in the list becomes the controller and the
                // earlier stays with inputs ignored.
                List<Player> players = PlayerHandler.Get().PlayerList();

                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].IsLocalPlayer)
                    {
                        updateUnOpenend(players[i]);
                    }
                }
            }
        }
        else
        {
            if (isOpen)
            {
                UpdatePlayer(controllingPlayer);
            }
            else
            {
                // Offline, the first player in list order who presses open takes control, and the
                // loop stops so a later player in the same frame cannot replace them.
                List<Player> players = PlayerHandler.Get().PlayerList();
                for (int i = 0; i < players.Count; i++)
                {
                    updateUnOpenend(players[i]);
                    if (isOpen)
                    {
                        break; // player has been opened
                    }
                }
            }
        }
    }
}
