/*
 * Lets a character-select box pick a player colour, tinting the character, wobble and ready images
 * with that colour's UI material. Move steps in the chosen direction past colours another player
 * has taken, using the online or local taken check depending on GameLobby.isOnlineGame.
 * UpdatePlayerInit moves off a colour that has become taken before writing the colour index into
 * PlayerInit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using Unity.Mathematics;

public class SelectColor : SelectableMonoBehaviour
{
    public CharacterSelectBox csb;
    public PlayerColors playerColors;
    public int selectedIndex;
    public Image character;
    public Image wobbleCharacter;
    public Image readyCharacter;
    private AnimateTransformUI animateOnColorChange;
    public WobbleAnimation wobbleAnimation;

    void Awake()
    {
        animateOnColorChange = GetComponent<AnimateTransformUI>();
        text.font = LocalizedText.localizationTable.GetFont(Settings.Get().Language);
        // Applies the serialized selectedIndex so the images show the right material before any
        // input.
        Select(-1);
    }

    public override void Select(int index)
    {
        if (index < 0)
            index = selectedIndex;

        selectedIndex = index;
        text.text = LocalizedText.localizationTable.GetText("color", Settings.Get().Language);
        character.material = playerColors[index].uiMaterial;
        wobbleCharacter.material = playerColors[index].uiMaterial;
        readyCharacter.material = playerColors[index].uiMaterial;
    }

    public override void UpdatePlayerInit(ref PlayerInit init, int index)
    {
        if ((GameLobby.isOnlineGame) ?
            CharacterSelectHandler_online.IsColorTaken(playerColors[selectedIndex].colorIndex) :
            CharacterSelectHandler.IsColorTaken(playerColors[selectedIndex].colorIndex, csb))
        {
            // Moving right lands on the next free colour, which is then written to init instead.
            Move(true);
        }

        init.color = playerColors[selectedIndex].colorIndex;
    }

    public override void SetToPlayerChoices(Player player, int index)
    {
        for (int i = 0; i < (playerColors.Length); ++i)
        {
            // Matches on the in-game material; if none match, the selection is left as is.
            if (playerColors[i].playerMaterial == player.Color)
            {
                Select(i);
                return;
            }
        }
    }

    public override void Move(bool moveRight)
    {
        int dir = (moveRight) ? 1 : -1;
        // Wraps both ways: with 8 colours, moving left from 0 gives (0 - 1 + 8) % 8 = 7.
        int NewIndex = (selectedIndex + dir + playerColors.Length) % playerColors.Length;
        // Keeps stepping in the same direction past each taken colour, so with colours 1 and 2
        // taken, moving right from 0 lands on 3.
        while ((GameLobby.isOnlineGame) ?
            CharacterSelectHandler_online.IsColorTaken(playerColors[NewIndex].colorIndex) :
            CharacterSelectHandler.IsColorTaken(playerColors[NewIndex].colorIndex, csb))
        {
            
            NewIndex = (NewIndex + dir + playerColors.Length) % playerColors.Length;
        }

        animateOnColorChange.Animate();
        Select(NewIndex);
        wobbleAnimation.PlayWobbleAnimation();
        AudioManager.Get().PlayRandomWithPrefix("transform", 0);
    }

    void Update()
    {
        Keyboard keyboard = Keyboard.current;
        Gamepad gamepad = csb.currentGamePad;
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
