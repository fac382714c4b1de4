/*
 * Menu control in character select that cycles a team index with left and right input. It stores
 * the team in the owning box's playerInit and in PlayerInit, and eases the box's images, buttons
 * and texts toward that team's colours. Select restarts the fade by zeroing timeSinceSelect.
 * Update keeps calling UpdateColors until the first fill image matches the team fill, even while
 * input is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;

public class TeamSelector : SelectableMonoBehaviour
{
    public CharacterSelectBox csb;

    public TeamColors teams;

    private AnimateTransformUI animateOnTeamSwap;

    public float fadeDuration = 1;

    public Image[] saturatedColorImages;
    public Image[] fillColorImages;
    public Image[] borderColorImages;
    public Button[] borderColorButtons;
    public TextMeshProUGUI[] textsToColor;
    public ReadyButton readyButton;
    public KeyBindButton keybindButton;


    /// <summary>
    /// Starts large so the first colour update lands fully on the target palette.
    /// </summary>
    private float timeSinceSelect = 10000f;
    private bool isSelected = true;

    public int selectedIndex; 
    void Awake()
    {
        animateOnTeamSwap = GetComponent<AnimateTransformUI>();

        text.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language, false);
    }

    void UpdateColors(float deltaTime)
    {
        // Lerping from the current colour instead of a fixed start colour makes each frame move
        // only part of the remaining distance. Once the ratio reaches 1, the target colour is
        // reached.
        timeSinceSelect += deltaTime;

        var timeSinceSelect01 = timeSinceSelect / fadeDuration;

        // Element 0 of the border and fill arrays is read as the current colour, so both arrays
        // must not be empty.
        var teamBorderColor = Color.Lerp(borderColorImages[0].color, teams.teamColors[selectedIndex].border, timeSinceSelect01);
        var teamFillColor = Color.Lerp(fillColorImages[0].color, teams.teamColors[selectedIndex].fill, timeSinceSelect01);

        for(int i = 0;i < saturatedColorImages.Length; i++)
        {
            // Saturated colours switch at once, without a fade.
            saturatedColorImages[i].color = teams.teamColors[selectedIndex].saturated;
        }
        for (int i = 0; i < fillColorImages.Length; i++)
        {
            fillColorImages[i].color = teamFillColor;
        }

        for (int i = 0; i < borderColorImages.Length; i++)
        {
            borderColorImages[i].color = teamBorderColor;
        }

        for(int i = 0; i < borderColorButtons.Length; i++)
        {
            var colors = borderColorButtons[i].colors;
            colors.normalColor = teamBorderColor;
            borderColorButtons[i].colors = colors;
        }

        for(int i = 0; i < textsToColor.Length; i++)
        {
            textsToColor[i].color = teamBorderColor;
        }

        readyButton.SetBaseColor(teamFillColor);
        keybindButton.SetBaseColor(teamFillColor);
    }

    private void OnDisable()
    {
        // A huge delta pushes the ratio past 1, so disabling snaps every element to the final team
        // colours.
        UpdateColors(100000f);
    }

    public override void SetToPlayerChoices(Player player, int index)
    {
        Select(player.Team);
    }

    public override void Select(int index)
    {
        // A negative index reselects the current team, which restarts the fade and refreshes the
        // label.
        if(index < 0)
        {
            index = selectedIndex;
        }
        timeSinceSelect = 0f;
        selectedIndex = index;
        // The label is the localized word for "team"; the font is chosen for the language in
        // Awake.
        text.text = LocalizedText.localizationTable.GetText("team", Settings.Get().Language);
        csb.playerInit.team = index;
    }

    public override void UpdatePlayerInit(ref PlayerInit init, int index)
    {
        // XXX: index does not seem to be used for teams!

        init.team = selectedIndex;
    }

    public override void Move(bool moveRight)
    {
        var dir = moveRight ? 1 : -1;
        // Wraps at both ends: with 4 colours, moving left from 0 gives (0 - 1 + 4) % 4 = 3.
        var selection = (selectedIndex + dir + teams.teamColors.Length) % teams.teamColors.Length;
        Select(selection);

        AudioManager.Get().Play("navigateMenu2");

        animateOnTeamSwap.Animate();
    }

    public override void Activate()
    {
        isSelected = true;
    }

    public override void DeActivate()
    {
        isSelected = false;
    }

    void Update()
    {
        // The colour update runs only while the fill differs exactly from the target.
        if (!fillColorImages[0].color.Equals(teams.teamColors[selectedIndex].fill))
        {
            UpdateColors(Time.deltaTime);
        }

        // Input is read only after Activate; DeActivate stops navigation but not the fading.
        if (!isSelected)
        {
            return;
        }
        
        Keyboard keyboard = Keyboard.current;
        Gamepad gamePad = csb.currentGamePad;

        // Right is checked first, so if both directions are pressed in one frame, right wins. The
        // keyboard counts only when the box uses keyboard and mouse.
        if ((csb.UseskeyboardMouse && (keyboard.dKey.wasPressedThisFrame || keyboard.rightArrowKey.wasPressedThisFrame))
            || (gamePad != null && (gamePad.leftStick.right.wasPressedThisFrame || gamePad.dpad.right.wasPressedThisFrame)) )
        {
            Move(true);
        }
        else if ((csb.UseskeyboardMouse && (keyboard.aKey.wasPressedThisFrame || keyboard.leftArrowKey.wasPressedThisFrame))
            || (gamePad != null && (gamePad.leftStick.left.wasPressedThisFrame || gamePad.dpad.left.wasPressedThisFrame)))
        {
            Move(false);
        }
    }
}
