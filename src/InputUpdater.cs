/*
 * Bridges Unity Input System callbacks for one player to that player's simulation input. The On*
 * handlers store button states and stick or mouse values in a private InputProfile, and each
 * Update turns the current aim into a joystick angle byte and pushes the whole profile to the
 * linked Player with ForceSetInputProfile. Update also drives gamepad rumble from the player's
 * RumbleState. Init must run first with a player id: until it sets linkedPlayer, Update does
 * nothing, and during replays Init returns early so Update stays idle. The IsUsable_ extension
 * reports whether a gamepad exists and is absent from the disconnected devices list.
 */
using BoplFixedMath;

using UnityEngine;
using UnityEngine.InputSystem;

public static class InputSystemExtensions {
    public static bool IsUsable_(this Gamepad gamepad) {
        if (gamepad == null)
            return false;
        // A gamepad counts as unusable when any disconnected device shares its deviceId.
        for (int i = 0; i < InputSystem.disconnectedDevices.Count; i++)
        {
            if (gamepad.deviceId == InputSystem.disconnectedDevices[i].deviceId)
            {
                return false;
            }
        }

        return true;
    }
}

public class InputUpdater : MonoBehaviour
{
    private Player.InputProfile inputProfile = new Player.InputProfile();

    private Player linkedPlayer;
    private Camera mainCam;
    private PlayerInput playerInput;

    bool controlSchemeHasBeenInitialized = false;
    bool hasBeenInited = false;

    /// <summary>
    /// -1 means unclaimed; HasBeenClaimed treats any non-negative id as claimed.
    /// </summary>
    int ClaimerId = -1;

    /// <summary>
    /// Seconds spent in Small or Big rumble, compared against rumbleSeconds to stop the motors.
    /// </summary>
    float timeRumbling = 0;
    public float rumbleSeconds = 2f;

    /// <summary>
    /// Rumble state seen in the previous Update, so motors are changed only when the player's state
    /// changes.
    /// </summary>
    private Rumble prevRumbleState;

    public Vector2 ExtraSmallRumbleMotorSpeeds = new Vector2(.05f, .05f);
    public Vector2 SmallRumbleMotorSpeeds = new Vector2(.2f, .1f);
    public Vector2 BigRumbleMotorSpeeds = new Vector2(.4f, .3f);

    public float TensionAccelerationTime = 3f;
    Vector2 CurrentTension = Vector2.zero;

    private Vector2 move0;
    private Vector2 move1;
    private Vector2 move2;
    private Vector2 mousePos;

    /// <summary>
    /// Index i of the player's CustomKeyBinding is applied to the action named at index i here, so
    /// this order is fixed: index 2 is "Ability2" and index 3 is "Ability1".
    /// </summary>
    static readonly string[] swappableControls = new string[]{"Jump", "Ability0", "Ability2", "Ability1", "W", "A", "S", "D" };

    /// <summary>
    /// Static, so the polling frequency is set once for all instances.
    /// </summary>
    static bool IsPollingFreqSet = false;

    public int GetClaimerId()
    {
        return ClaimerId;
    }
    public void Claim(int playerId)
    {
        ClaimerId = playerId;
    }
    public void UnClaim()
    {
        ClaimerId = -1;
    }
    public bool HasBeenClaimed()
    {
        return ClaimerId >= 0;
    }
    public void Init(int playerId)
    {
        if (GameLobby.isPlayingAReplay)
        {
            return;
        }

        hasBeenInited = true;
        playerInput = GetComponent<PlayerInput>();

        linkedPlayer = PlayerHandler.Get().GetPlayer(playerId);
        mainCam = Camera.main;

        timeRumbling = 0;
        prevRumbleState = Rumble.None;

        // If the player's gamepad is not valid yet, the flag stays false and Update retries the
        // scheme switch on later frames.
        if (!linkedPlayer.UsesKeyboardAndMouse)
        {
            if (linkedPlayer.PlayerHasValidGamepad())
            {
                playerInput.SwitchCurrentControlScheme("GamePad", linkedPlayer.inputDevice);
                controlSchemeHasBeenInitialized = true;
            }
            else
            {
                controlSchemeHasBeenInitialized = false;
            }
        }

        if (linkedPlayer.CustomKeyBinding == null)
        {

            // Without custom bindings, each action of the current map that resolved to no controls
            // gets an empty binding override at index groupInd, which is 1 instead of 0 for
            // keyboard-and-mouse players on actions 1 through 4.
            for (int i = 0; i < playerInput.currentActionMap.actions.Count; i++)
            {
                int groupInd = 0;
                if (linkedPlayer.UsesKeyboardAndMouse && i <= 4 && i > 0)
                {
                    groupInd = 1;
                }
                if (playerInput.currentActionMap.actions[i].controls.Count == 0)
                {
                    playerInput.currentActionMap.actions[i].ApplyBindingOverride(groupInd, default(InputBinding));
                    // For a keyboard-and-mouse player, action 4 also has its bindings at indices 2
                    // and 3 overridden.
                    if (linkedPlayer.UsesKeyboardAndMouse && i == 4)
                    {
                        playerInput.currentActionMap.actions[i].ApplyBindingOverride(2, default(InputBinding));
                        playerInput.currentActionMap.actions[i].ApplyBindingOverride(3, default(InputBinding));
                    }
                }
            }
        } else
        {
            for (int i = 0; i < linkedPlayer.CustomKeyBinding.Length; i++)
            {
                if(linkedPlayer.CustomKeyBinding[i] != null)
                {
                    // Null entries keep the action's existing binding; CustomKeyBinding may have
                    // at most as many entries as swappableControls.
                    playerInput.currentActionMap.FindAction(swappableControls[i]).ApplyBindingOverride(linkedPlayer.CustomKeyBinding[i].path);
                }
            }
        }
    }

    private void Awake()
    {
        if (!IsPollingFreqSet)
        {
            InputSystem.pollingFrequency = 120;
        }
        IsPollingFreqSet = true;
    }
    /// <summary>
    /// Drives only gamepads whose deviceId matches a device paired with this PlayerInput; Rumble
    /// setting 2 triples the speeds, so Big (0.4, 0.3) becomes (1.2, 0.9).
    /// </summary>
    void SetMotorSpeeds(Vector2 speeds)
    {
        foreach (var item in Gamepad.all)
        {
            foreach (var devItem in playerInput.devices)
            {
                if (item.deviceId == devItem.deviceId)
                {
                    if(Settings.Get().Rumble == 2) {
                        item.SetMotorSpeeds(speeds.x * 3, speeds.y * 3);
                    } else {
                        item.SetMotorSpeeds(speeds.x, speeds.y);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resets haptics on this player's paired gamepads only, whereas PauseAllRumble resets every
    /// gamepad.
    /// </summary>
    void PauseMotorSpeeds()
    {
        foreach (var item in Gamepad.all)
        {
            foreach (var devItem in playerInput.devices)
            {
                if (item.deviceId == devItem.deviceId)
                {
                    item.ResetHaptics();
                }
            }
        }
    }

    public static void PauseAllRumble()
    {
        var allGamePadMotors = Gamepad.all;
        for (int i = 0; i < allGamePadMotors.Count; i++)
        {
            allGamePadMotors[i].ResetHaptics();
        }
    }

    private void Update()
    {
        if (linkedPlayer == null || GameLobby.isPlayingAReplay)
            return;

        if (linkedPlayer.ignoreAllInputs) {
            return;
        }

        // Retries the gamepad control scheme switch that Init skipped because no valid gamepad was
        // present then.
        if (hasBeenInited && !controlSchemeHasBeenInitialized && !linkedPlayer.UsesKeyboardAndMouse && !GameLobby.isPlayingAReplay && linkedPlayer.PlayerHasValidGamepad())
        {
            playerInput.SwitchCurrentControlScheme("GamePad", linkedPlayer.inputDevice);
            controlSchemeHasBeenInitialized = true;
        }

        if (Settings.Get().Rumble != (int)RumbleOption.NONE) { 
            // BuildTension holds the rumble timer at zero so it never times out, and sets the
            // extra small speeds only on entering that state.
            if(linkedPlayer.RumbleState == Rumble.BuildTension) {
                timeRumbling = 0;
                if(prevRumbleState != Rumble.BuildTension) {
                    SetMotorSpeeds(ExtraSmallRumbleMotorSpeeds);
                }
            }

            bool isRumbling = linkedPlayer.RumbleState == Rumble.Small || linkedPlayer.RumbleState == Rumble.Big;

            if (linkedPlayer.RumbleState == Rumble.Small || linkedPlayer.RumbleState == Rumble.Big)
            {
                // Motors start only on entering Small or Big from another state; moving straight
                // between Small and Big keeps the speeds already set.
                if (prevRumbleState != Rumble.Small && prevRumbleState != Rumble.Big)
                {
                    timeRumbling = 0;
                    if (linkedPlayer.RumbleState == Rumble.Small)
                        SetMotorSpeeds(SmallRumbleMotorSpeeds);
                    else
                        SetMotorSpeeds(BigRumbleMotorSpeeds);
                }
            }

            // Example: with rumbleSeconds 2 at 60 frames per second, about 121 frames of Small or
            // Big pass before the motors are paused and the player's rumble is set back to None.
            timeRumbling = isRumbling ? timeRumbling + Time.deltaTime : 0;
            if (timeRumbling > rumbleSeconds)
            {
                PauseMotorSpeeds();
                linkedPlayer.Rumble(Rumble.None);
            }
            else if(linkedPlayer.RumbleState == Rumble.None && prevRumbleState != Rumble.None)
            {
                // Covers the player's state turning None by other means: the motors stop and the
                // timer and tension reset.
                timeRumbling = 0;
                CurrentTension = Vector2.zero;
                PauseMotorSpeeds();
            }

            prevRumbleState = linkedPlayer.RumbleState;
        }

        if (linkedPlayer.UsesKeyboardAndMouse)
        {
            if (mainCam == null)
            {
                mainCam = Camera.main;
            }

            // The screen-space mouse position stored by OnAimPosition is converted to world space
            // with the main camera, which is looked up again if it was lost.
            Vector2 mouseWorldPos = mainCam.ScreenToWorldPoint(mousePos);
            linkedPlayer.mouseWorldPos = mouseWorldPos;

            Vector2 targetPos = mouseWorldPos;
            // Aim is measured from CustomAimAbilityPosition while the player is InSparkShot,
            // InPlatformTransform or InMachoThrow, otherwise from the player's position.
            Vector2 raw = targetPos - (Vector2)((linkedPlayer.InSparkShot || linkedPlayer.InPlatformTransform || linkedPlayer.InMachoThrow) ? linkedPlayer.CustomAimAbilityPosition : linkedPlayer.Position);

            // A cursor closer than about 0.45 world units (squared distance under 0.2) gives no
            // aim direction; otherwise only the direction is kept.
            if (raw.SqrMagnitude() < 0.2f)
            {
                raw = Vector2.zero;
            }
            else
            {
                raw = raw.normalized;
            }

            inputProfile.joystickAngleByte = Player.InputProfile.JoyStickAngleByteFromVector((Vec2)raw);

        } else
        {
            // The strongest of the three move inputs is used, then dropped if inside the deadzone,
            // which is compared squared to avoid a square root.
            Vector2 raw = ControllerMoveVector();

            if (raw.sqrMagnitude < (float)Constants.DEADZONE * (float)Constants.DEADZONE)
            {
                raw = Vector2.zero;
            }
            else
            {
                raw = raw.normalized;
            }

            inputProfile.joystickAngleByte = Player.InputProfile.JoyStickAngleByteFromVector((Vec2)raw);
        }

        // The full profile is passed on every Update that reaches this point, whether or not any
        // input changed.
        linkedPlayer.ForceSetInputProfile(inputProfile.startButton_IS_DOWN, inputProfile.selectButton_IS_DOWN, inputProfile.jumpButton_IS_DOWN, inputProfile.firstAbilityButton_IS_DOWN, inputProfile.secondAbilityButton_IS_DOWN, inputProfile.thirdAbilityButton_IS_DOWN, inputProfile.joystickAngleByte, inputProfile.w_IS_DOWN, inputProfile.a_IS_DOWN, inputProfile.s_IS_DOWN, inputProfile.d_IS_DOWN);
    }

    /// <summary>
    /// Returns whichever of move0, move1 or move2 has the largest magnitude; ties favour move0,
    /// then move1.
    /// </summary>
    public Vector2 ControllerMoveVector()
    {
        float m0 = move0.sqrMagnitude;
        float m1 = move1.sqrMagnitude;
        float m2 = move2.sqrMagnitude;
        if (m0 >= m1 && m0 >= m2)
        {
            return move0;
        } else if (m1 >= m0 && m1 >= m2)
        {
            return move1;
        } else if (m2 >= m0 && m2 >= m1)
        {
            return move2;
        }

        return move0;

    }
    /// <summary>
    /// The keyboard movement keys and the aim position mark the profile as using the mouse; the
    /// gamepad button handlers leave UsesMouse alone.
    /// </summary>
    public void OnW(InputAction.CallbackContext context)
    {
        inputProfile.UsesMouse = true;
        inputProfile.w_IS_DOWN = context.ReadValueAsButton();
    }
    public void OnA(InputAction.CallbackContext context)
    {
        inputProfile.UsesMouse = true;
        inputProfile.a_IS_DOWN = context.ReadValueAsButton();
    }
    public void OnS(InputAction.CallbackContext context)
    {
        inputProfile.UsesMouse = true;
        inputProfile.s_IS_DOWN = context.ReadValueAsButton();
    }
    public void OnD(InputAction.CallbackContext context)
    {
        inputProfile.UsesMouse = true;
        inputProfile.d_IS_DOWN = context.ReadValueAsButton();
    }

    /// <summary>
    /// move0 to move2 hold the latest value of the main move action and its two fallbacks, and
    /// ControllerMoveVector chooses among them.
    /// </summary>
    public void OnMove(InputAction.CallbackContext context)
    {
        move0 = context.ReadValue<Vector2>();
    }
    public void OnMoveFallback0(InputAction.CallbackContext context)
    {
        move1 = context.ReadValue<Vector2>();
    }
    public void OnMoveFallback1(InputAction.CallbackContext context)
    {
        move2 = context.ReadValue<Vector2>();
    }

    public void OnJump(InputAction.CallbackContext context)
    {
        inputProfile.jumpButton_IS_DOWN = context.ReadValueAsButton();
    }

    public void OnAbility0(InputAction.CallbackContext context)
    {
        inputProfile.firstAbilityButton_IS_DOWN = context.ReadValueAsButton();
    }

    public void OnAbility1(InputAction.CallbackContext context)
    {
        inputProfile.secondAbilityButton_IS_DOWN = context.ReadValueAsButton();
    }

    public void OnAbility2(InputAction.CallbackContext context)
    {
        inputProfile.thirdAbilityButton_IS_DOWN = context.ReadValueAsButton();
    }

    public void OnStart(InputAction.CallbackContext context)
    {
        inputProfile.startButton_IS_DOWN = context.ReadValueAsButton();
    }

    public void OnSelect(InputAction.CallbackContext context)
    {
        inputProfile.selectButton_IS_DOWN = context.ReadValueAsButton();
    }

    public void OnAimPosition(InputAction.CallbackContext context)
    {
        inputProfile.UsesMouse = true;
        mousePos = context.ReadValue<Vector2>();
    }

    /// <summary>
    /// Called on a control change; only the profile is reset, while move0 to move2 and mousePos
    /// keep their values.
    /// </summary>
    public void OnControlsChanged()
    {
        inputProfile.Reset();
    }
}
