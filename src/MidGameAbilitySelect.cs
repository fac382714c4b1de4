/*
 * Lets one player choose abilities between rounds: each visible circle is an ability slot, up/down
 * moves the selected slot and left/right cycles that slot's icon. `SetPlayer` must run before
 * `Update`, because `Update` reads `player` and the `XPos` array that `SetPlayer` builds. `XPos`
 * holds, for each circle, an index into the chosen icon list, and `YPos` is the selected circle.
 * Every left/right change writes the matching ability object and icon straight back into the
 * player. With exactly three abilities, circles 1 and 2 map to player slots 2 and 1.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MidGameAbilitySelect : MonoBehaviour {

    /// <summary>
    /// Placed beside the selected circle every frame, then pushed outward by `ArrowMovementX` for a
    /// short time after each click.
    /// </summary>
    public RectTransform ArrowR, ArrowL;
    /// <summary>
    /// One per possible slot. Those beyond `NumberOfAbilities` are hidden in `SetPlayer`, and child
    /// 0 of each must carry the icon `Image`.
    /// </summary>
    public RectTransform[] Circles;

    /// <summary>
    /// The full list is used when the DLC check passes, the demo list otherwise.
    /// </summary>
    public NamedSpriteList AbilityIcons, AbilityIcons_demo;
    public Sprite lockedSprite;

    /// <summary>
    /// The list picked in `SetPlayer`. Every value stored in `XPos` indexes into it.
    /// </summary>
    NamedSpriteList localAbilityIcons;

    Player player;
    [HideInInspector]
    public Image[] CircleImages;
    public Image[] ArrowImages;

    RectTransform rectTrans;
    int[] XPos;
    int YPos;

    // rescale animation for selected item
    [SerializeField]
    AnimationCurve ScaleAnimation;
    [SerializeField]
    AnimationCurve RotationAnimation;

    // lateral animation for arrow keys
    [SerializeField]
    public AnimationCurve ArrowMovementX;
    /// <summary>
    /// Vertical spacing between circles, used both for hiding circles and for `TotalYOffset`.
    /// </summary>
    [SerializeField]
    float circleDistance = 71.7001f;
    [SerializeField]
    float XScrollSpeed = 5;
    [SerializeField]
    Vector2 movementSensitivity = new Vector2(1, 1);
    [SerializeField]
    float arrowXOffset = 50;

    /// <summary>
    /// Resets the selection to the first circle, hides surplus circles, and loads each slot's
    /// current ability into `XPos` and its circle's sprite.
    /// </summary>
    public void SetPlayer(int playerId) {
        YPos = 0;

        player = PlayerHandler.Get().GetPlayer(playerId);

        CircleImages = new Image[Settings.Get().NumberOfAbilities];

        // update rect trans
        rectTrans = GetComponent<RectTransform>();
        rectTrans.anchoredPosition = Vector2.zero;

        // initialize same size abilities
        XPos = new int[Settings.Get().NumberOfAbilities];
        for (int i = 0; i < Circles.Length; i++) {
            if (i >= Settings.Get().NumberOfAbilities) {
                // ability isn't available for player
                Circles[i].gameObject.SetActive(false);
                // Each hidden circle lowers the whole panel by one spacing, applied on top of the
                // zeroed position set above.
                rectTrans.anchoredPosition += Vector2.down * circleDistance;
            }
            else {
                // ability is available
                CircleImages[i] = Circles[i].transform.GetChild(0).GetComponent<Image>();
            }
        }

        localAbilityIcons = SteamManager.instance.dlc.HasDLC() ? AbilityIcons : AbilityIcons_demo;

        for (int i = 0; i < CircleImages.Length; i++) {
            int circleIndex = i;
            // The three-slot swap: circle 1 shows player ability 2 and circle 2 shows ability 1.
            // `UpdatePlayerAbilityChoices` uses the same mapping when it writes back.
            if(XPos.Length == 3) {
                if (i == 2) {
                    circleIndex = 1;
                } else if (i == 1) {
                    circleIndex = 2;
                }
            }
            XPos[i] = localAbilityIcons.IndexOf(player.Abilities[circleIndex].name);
            // An ability whose name is not in the list falls back to entry 0.
            if (XPos[i] < 0) {
                XPos[i] = 0;
            }
            CircleImages[i].sprite = localAbilityIcons.GetSprite(XPos[i]);
        }

        // Only an initial placement. `Update` moves the arrows again every frame through
        // `SyncArrowPositionToCurrentYPos`.
        ArrowR.anchoredPosition = Circles[YPos].anchoredPosition;
        ArrowL.anchoredPosition = Circles[YPos].anchoredPosition;

    
    }

    void Awake() {
        
    }

    void Start() {
        // Large starting values mean the first frames sample every curve far from its start,
        // instead of replaying a click animation.
        timeSinceAbilitySwap = 10000;
        timeSinceLeftArrowClicked = 10000;
        timeSinceRightArrowClicked = 10000;
    }

    /// <summary>
    /// For example, 2 abilities with the default spacing give (3 - 2) * 71.7 = 71.7.
    /// </summary>
    public float TotalYOffset() {
        return (3 - Settings.Get().NumberOfAbilities) * circleDistance;
    }

    /// <summary>
    /// Only mouse users can select by hover. Gamepad selection goes through `Update`.
    /// </summary>
    public void HoverCircle(int index) {
        if (player.UsesKeyboardAndMouse) {
            AudioManager.Get().Play("navigateMenu");
            YPos = index;
        }
    }

    /// <summary>
    /// The right arrow calls `Right`, which steps the icon index down, and the left arrow steps it
    /// up.
    /// </summary>
    public void ClickArrow(bool right) {
        if (player.UsesKeyboardAndMouse) {
            timeSinceAbilitySwap = 0;
            if (right) {
                Right();
            }
            else {
                Left();
            }
        }
    }


    void Down() {
        AudioManager.Get().Play("navigateMenu");
        // Wraps downward. With 3 abilities, 2 goes to 0.
        YPos = (YPos + 1) % Settings.Get().NumberOfAbilities;
    }


    void Up() {
        AudioManager.Get().Play("navigateMenu");
        // Adding the count before the modulo keeps the result non-negative, so with 3 abilities 0
        // goes to 2.
        YPos = (YPos - 1 + Settings.Get().NumberOfAbilities) % Settings.Get().NumberOfAbilities;
    }

    void Left() {
        AudioManager.Get().Play("navigateMenu");
        timeSinceLeftArrowClicked = 0;
        // When the index wraps to 0 it is bumped to 1, so cycling never lands on entry 0. With 5
        // sprites, 4 goes to 0 and then to 1.
        XPos[YPos] = (XPos[YPos] + 1) % localAbilityIcons.sprites.Count;
        if (XPos[YPos] == 0) {
            XPos[YPos] = 1;
        }

        UpdatePlayerAbilityChoices();
    }

    /// <summary>
    /// Writes the selected circle's choice into the player. `YPos` indexes the circle, while the
    /// player slot is remapped only when there are three abilities.
    /// </summary>
    void UpdatePlayerAbilityChoices() {
        if (Settings.Get().NumberOfAbilities == 3) {
            int index = YPos;
            if(YPos == 2) {
                index = 1;
            }
            if(YPos == 1) {
                index = 2;
            }
            CircleImages[YPos].sprite = localAbilityIcons.GetSprite(XPos[YPos]);
            player.Abilities[index] = localAbilityIcons.sprites[XPos[YPos]].associatedGameObject;
            player.AbilityIcons[index] = localAbilityIcons.sprites[XPos[YPos]].sprite;
        }
        else {
            CircleImages[YPos].sprite = localAbilityIcons.GetSprite(XPos[YPos]);
            player.Abilities[YPos] = localAbilityIcons.sprites[XPos[YPos]].associatedGameObject;
            player.AbilityIcons[YPos] = localAbilityIcons.sprites[XPos[YPos]].sprite;
        }
    }

    void Right() {
        AudioManager.Get().Play("navigateMenu");
        timeSinceRightArrowClicked = 0;
        // Adding `Count` before the modulo avoids a negative index, and landing on 0 jumps to the
        // last entry. With 5 sprites, 1 goes to 0 and then to 4.
        XPos[YPos] = (XPos[YPos] - 1 + localAbilityIcons.sprites.Count) % localAbilityIcons.sprites.Count;
        if (XPos[YPos] == 0) {
            XPos[YPos] = localAbilityIcons.sprites.Count - 1;
        }
        UpdatePlayerAbilityChoices();
    }

    private void OnEnable() {
        // Each time the menu is shown, the selection returns to the first circle.
        YPos = 0;
    }


    /// <summary>
    /// `timeSinceAbilitySwap` drives the selected circle's scale and rotation. The left and right
    /// timers drive each arrow's push.
    /// </summary>
    private float timeSinceAbilitySwap;
    private float timeSinceLeftArrowClicked;
    private float timeSinceRightArrowClicked;

    /// <summary>
    /// Previous-frame direction state, used so a held stick triggers only on the edge, apart from
    /// the horizontal repeat below.
    /// </summary>
    bool wasUp;
    bool wasDown;
    bool wasRight;
    bool wasLeft;
    void Update() {
        float dt = Time.deltaTime;

        float locktime = 100 / XScrollSpeed;

        // Only the selected circle follows the curves. All the others are reset to identity scale
        // and rotation.
        for (int i = 0; i < Circles.Length; i++) {
            if (i == YPos) {
                Circles[i].localScale = Vector3.one * ScaleAnimation.Evaluate(timeSinceAbilitySwap / locktime);
                Circles[i].localEulerAngles = Vector3.forward * RotationAnimation.Evaluate(timeSinceAbilitySwap / locktime);
            }
            else {
                Circles[i].localScale = Vector3.one;
                Circles[i].localEulerAngles = Vector3.zero;
            }
        }

        UpdateArrowsPosition(locktime);

        timeSinceAbilitySwap += dt;
        timeSinceLeftArrowClicked += dt;
        timeSinceRightArrowClicked += dt;

        bool up = false;
        bool down = false;
        bool right = false;
        bool left = false;

        // Keyboard `wasPressedThisFrame` already reports only edges, so the held flags are cleared
        // each frame.
        if (player.UsesKeyboardAndMouse) {
            // keyboard input
            Keyboard k = Keyboard.current;
            up = k.upArrowKey.wasPressedThisFrame || k.wKey.wasPressedThisFrame;
            down = k.downArrowKey.wasPressedThisFrame || k.sKey.wasPressedThisFrame;
            right = k.rightArrowKey.wasPressedThisFrame || k.dKey.wasPressedThisFrame;
            left = k.leftArrowKey.wasPressedThisFrame || k.aKey.wasPressedThisFrame;
            wasUp = false;
            wasDown = false;
            wasRight = false;
            wasLeft = false;
        }
        else {
            // gamepad input
            Gamepad g = (Gamepad)player.inputDevice;

            Vector2 leftStick;
            Vector2 rightStick;
            Vector2 dpad;
            if (g.IsUsable_()) {
                leftStick = g.leftStick.ReadValue();
                rightStick = g.rightStick.ReadValue();
                dpad = g.dpad.ReadValue();
            }
            else {
                leftStick = Vector2.zero;
                rightStick = Vector2.zero;
                dpad = Vector2.zero;
            }

            // Any of the three inputs passing the threshold counts as a direction.
            up = leftStick.y > Constants.DEADZONE + movementSensitivity.y;
            up |= rightStick.y > Constants.DEADZONE + movementSensitivity.y;
            up |= dpad.y > Constants.DEADZONE + movementSensitivity.y;

            down = leftStick.y < -(Constants.DEADZONE + movementSensitivity.y);
            down |= rightStick.y < -(Constants.DEADZONE + movementSensitivity.y);
            down |= dpad.y < -(Constants.DEADZONE + movementSensitivity.y);

            right = leftStick.x > Constants.DEADZONE + movementSensitivity.x;
            right |= rightStick.x > Constants.DEADZONE + movementSensitivity.x;
            right |= dpad.x > Constants.DEADZONE + movementSensitivity.x;

            left = leftStick.x < -(Constants.DEADZONE + movementSensitivity.x);
            left |= rightStick.x < -(Constants.DEADZONE + movementSensitivity.x);
            left |= dpad.x < -(Constants.DEADZONE + movementSensitivity.x);
        }


        // At most one vertical transition is handled per frame. Horizontal input is checked only
        // on frames without a vertical press or release.
        if (up && !wasUp) {
            wasUp = true;
            Up();
        }
        else if (wasUp && !up) {
            wasUp = false;
        }
        else if (down && !wasDown) {
            wasDown = true;
            Down();
        }
        else if (wasDown && !down) {
            wasDown = false;
        }
        else {
            // Holding right clears `wasRight` once `timeSinceAbilitySwap` passes `locktime`, so
            // the next frame fires again. A held stick therefore repeats every `locktime` seconds.
            if (right && !wasRight) {
                wasRight = true;
                timeSinceAbilitySwap = 0;
                Right();
            }
            else if ((wasRight && timeSinceAbilitySwap > locktime) || !right) {
                wasRight = false;
            }
            // Same repeat rule as right. Both share `timeSinceAbilitySwap`, which each press
            // resets.
            if (left && !wasLeft) {
                wasLeft = true;
                timeSinceAbilitySwap = 0;
                Left();
            }
            else if ((wasLeft && timeSinceAbilitySwap > locktime) || !left) {
                wasLeft = false;
            }
        }
    }

    /// <summary>
    /// The arrows sit at the selected circle's height, `arrowXOffset` to either side of x = 0.
    /// </summary>
    public void SyncArrowPositionToCurrentYPos() {
        ArrowR.anchoredPosition = Vector2.up * Circles[YPos].anchoredPosition.y + Vector2.right * arrowXOffset;
        ArrowL.anchoredPosition = Vector2.up * Circles[YPos].anchoredPosition.y + Vector2.left * arrowXOffset;
    }


    /// <summary>
    /// After snapping to the base position, each arrow is pushed outward by the curve sampled at
    /// the time since its own last click divided by `locktime`.
    /// </summary>
    private void UpdateArrowsPosition(float animationTime) {


        SyncArrowPositionToCurrentYPos();

        ArrowR.anchoredPosition += Vector2.right * ArrowMovementX.Evaluate(timeSinceRightArrowClicked / animationTime);
        ArrowL.anchoredPosition += Vector2.left * ArrowMovementX.Evaluate(timeSinceLeftArrowClicked / animationTime);
    }
}
