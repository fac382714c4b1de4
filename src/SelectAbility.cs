/*
 * Drives one ability slot in a character-select box: it shows the chosen ability's icon and
 * localized name, steps through the icon list from keyboard or the box's gamepad, and reports the
 * choice into a PlayerInit. Picks past the demo icon count show a lock when the DLC is missing and
 * are written out as index 1. With three abilities, slots 1 and 2 are swapped against the player's
 * ability order both when loading a player's choices and when writing PlayerInit, so the two
 * mappings mirror each other.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Steamworks;

public class SelectAbility : SelectableMonoBehaviour
{
    /// <summary>
    /// Overwritten in Awake by the index of the sprite the icon renderer starts with.
    /// </summary>
    private int selectedIndex = 1; // a bit hacky
    public CharacterSelectBox csb;
    public int SelectedIndex
    {
        get { return selectedIndex; }
    }
    public NamedSpriteList abilityIcons;
    public Image abilityIconRenderer;
    public Image abilityIconLockRenderer;
    public Image BorderRenderer;
    public Image circlesRenderer;
    public Sprite circlesSprite_1_2;
    public Sprite circlesSprite_3;
    private AnimateTransformUI animateCircle;
    /// <summary>
    /// Large enough that the delayed animation does not fire until PlayDelayedScaleAnimation sets a
    /// real delay for Update to count down.
    /// </summary>
    private float timeBeforeNewScaleAnimation = 1000000000;

    public void DisableAbility()
    {
        abilityIconRenderer.enabled = false;
        BorderRenderer.enabled = false;
        circlesRenderer.enabled = false;
        // Disabling the component stops Update and with it this slot's input handling.
        this.enabled = false;
        this.Skip = true;
    }

    public void EnableAbility()
    {
        abilityIconRenderer.enabled = true;
        BorderRenderer.enabled = true;
        circlesRenderer.enabled = true;
        this.Skip = false;
    }

    void Awake()
    {
        animateCircle = GetComponent<AnimateTransformUI>();
        text.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language);
        selectedIndex = abilityIcons.IndexOf(abilityIconRenderer.sprite);
    }

    public override void SetToPlayerChoices(Player player, int index)
    {
        if (Settings.Get().NumberOfAbilities == 3)
        {
            if (index == 2) index = 1;
            else if (index == 1) index = 2;
        }

        if (index >= player.Abilities.Count)
            return;

        string name = player.Abilities[index].name;

        // If no icon name matches the player's ability the current selection is kept; if several
        // match, the last one wins.
        int TemporaryAbilityPlaceholder = selectedIndex;
        for (int i = 0; i < (abilityIcons.sprites.Count); ++i)
        {
            if (abilityIcons.sprites[i].name == name) TemporaryAbilityPlaceholder = i;
        }

        Select(TemporaryAbilityPlaceholder);
    }

    public override void Select(int index)
    {
        // Index 0 is never kept: from 1 it wraps to the last icon, from anywhere else it goes to
        // 1. With five icons, moving left from 1 goes to 4, then 3, 2, 1; moving right from 4 goes
        // to 1.
        if (index < 0) index = selectedIndex;
        else if (index == 0)
        {
            index = (selectedIndex == 1) ? abilityIcons.sprites.Count - 1 : 1;
        }
        selectedIndex = index;
        text.text = LocalizedText.localizationTable.GetText(abilityIcons.sprites[selectedIndex].name.ToLower(), Settings.Get().Language);
        // Both branches set the same sprite; they differ only in whether the lock overlay shows.
        if (SteamManager.instance.dlc.HasDLC() || selectedIndex < csb.abilityGrid.abilityIcons_demo.sprites.Count)
        {
            abilityIconRenderer.sprite = abilityIcons.sprites[selectedIndex].sprite;
            abilityIconLockRenderer.enabled = false;
        }
        else
        {
            abilityIconRenderer.sprite = abilityIcons.sprites[selectedIndex].sprite;
            abilityIconLockRenderer.enabled = true;
        }
    }

    public void PlayScaleAnimation()
    {
        animateCircle.Animate();
    }

    public void PlayDelayedScaleAnimation(float delay)
    {
        timeBeforeNewScaleAnimation = delay;
    }

    public override void Move(bool moveRight)
    {
        // No stepping while the box's ability grid is open or the slot is skipped.
        if (Skip || csb.menuState == CharSelectMenu.abilityGrid)
            return;

        animateCircle.Animate();
        int dir = (moveRight) ? 1 : -1;
        int NewIndex = (selectedIndex + dir + abilityIcons.sprites.Count) % abilityIcons.sprites.Count;
        Select(NewIndex);
        AudioManager.Get().Play("navigateMenu2");
    }

    public override void UpdatePlayerInit(ref PlayerInit init, int index)
    {
        // Falls back to three slots when no Settings instance has been initialised.
        int NumberOfAbilities = (Settings.Get() == null) ? 3 : Settings.Get().NumberOfAbilities;
        int TemporaryAbilityPlaceholder = selectedIndex;
        if (!SteamManager.instance.dlc.HasDLC() && selectedIndex >= csb.abilityGrid.abilityIcons_demo.sprites.Count)
        {
            TemporaryAbilityPlaceholder = 1;
        }

        // Mirrors the swap in SetToPlayerChoices: slot 1 feeds ability2 and slot 2 feeds ability1.
        if (NumberOfAbilities == 3)
        {
            switch (index)
            {
                case 0:
                    init.ability0 = TemporaryAbilityPlaceholder; break;
                case 1:
                    init.ability2 = TemporaryAbilityPlaceholder; break;
                case 2:
                    init.ability1 = TemporaryAbilityPlaceholder; break;
                default: break;
            }
        }
        else
        {
            switch (index)
            {
                case 0:
                    init.ability0 = TemporaryAbilityPlaceholder; break;
                case 1:
                    init.ability1 = TemporaryAbilityPlaceholder; break;
                case 2:
                    init.ability2 = TemporaryAbilityPlaceholder; break;
                default: break;
            }
        }

    }

    void Update()
    {
        int NumberOfAbilities = (Settings.Get() == null) ? 3 : Settings.Get().NumberOfAbilities;

        if (NumberOfAbilities == 3)
        {
            circlesRenderer.sprite = circlesSprite_3;
        }
        else
        {
            circlesRenderer.sprite = circlesSprite_1_2;
        }

        timeBeforeNewScaleAnimation -= Time.deltaTime;
        // Fires once after the delay, then parks the timer at 1e10 so it does not repeat.
        if (timeBeforeNewScaleAnimation < 0)
        {
            animateCircle.Animate();
            timeBeforeNewScaleAnimation = 1e10f; // high number
        }
        Keyboard keyboard = Keyboard.current;
        Gamepad gamepad = csb.currentGamePad;
        // Keyboard input counts only when the box uses keyboard and mouse; if right and left are
        // both pressed in one frame, right wins.
        if ((csb.UseskeyboardMouse && (keyboard.dKey.wasPressedThisFrame || keyboard.rightArrowKey.wasPressedThisFrame)) || gamepad != null && (gamepad.leftStick.right.wasPressedThisFrame || gamepad.dpad.right.wasPressedThisFrame))
        {
            Move(true);
        }
        else if ((csb.UseskeyboardMouse && (keyboard.aKey.wasPressedThisFrame || keyboard.leftArrowKey.wasPressedThisFrame)) || gamepad != null && (gamepad.leftStick.left.wasPressedThisFrame || gamepad.dpad.left.wasPressedThisFrame))
        {
            Move(false);
        }
    }
}
