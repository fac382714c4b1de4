/*
 * Coordinates the local character select scene around an array of CharacterSelectBox slots. Awake
 * resets the static slot, device and keyboard state the boxes share, and stores this instance in
 * selfRef for the static TryStartGame and IsColorTaken. Start restores boxes from the existing
 * player list. Each Update either plays the exit to the main menu, starts that exit on a back
 * press from an unclaimed device, or re-evaluates the boxes' ready states to show or hide the
 * start button, and fades the start button's hover colors. Starting rebuilds the player list from
 * the ready boxes and loads the level.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;


public class CharacterSelectHandler : MonoBehaviour
{
    
  
    public CharacterSelectBox[] characterSelectBoxes;
    public TextMeshProUGUI startText;
    public Image startBorder;
    public AnimateInOutUI startButton;

    [SerializeField]
    private PlayerColors playerColors;

    public Color blue;
    public Color darkBlue;
    public Color orange;
    public float AnimateOutSpeed = 1;
    public float BackDelay = 0.4f;

    /// <summary>
    /// Read by boxes before they accept a start press; true while the start button is shown.
    /// </summary>
    static public bool startButtonAvailable;

    /// <summary>
    /// Static entry points go through this, so a handler must have run Awake before they are
    /// called.
    /// </summary>
    static CharacterSelectHandler selfRef;

    /// <summary>
    /// True only after the start button has been available in two consecutive Updates.
    /// TryStartGame_inner requires it, so a start request in the first frame the button appears is
    /// ignored.
    /// </summary>
    static bool allReadyForMoreThanOneFrame;
    


    void Awake()
    {
        Application.targetFrameRate = 300;
        GameLobby.isOnlineGame = false;
        startButtonAvailable = false;

        selfRef = this;
        // Static fields keep their values across scene loads, so slot and device claims from an
        // earlier visit are cleared here.
        for (int i = 0; i < CharacterSelectBox.occupiedRectangles.Length; i++)
        {
            CharacterSelectBox.occupiedRectangles[i] = false;
        }
        for (int i = 0; i < CharacterSelectBox.deviceIds.Length; i++)
        {
            CharacterSelectBox.deviceIds[i] = 0;
        }


        for (int i = 0; i < characterSelectBoxes.Length; i++)
        {
            characterSelectBoxes[i].UseskeyboardMouse = false;
            characterSelectBoxes[i].currentGamePad = null;
        }
        CharacterSelectBox.keyboardMouseIsOccupied = false;

        SteamFrame.SetHidden(!SteamManager.currentlyLookingForPlayers);
    }

    /// <summary>
    /// Point the boxes fly away from when leaving the scene.
    /// </summary>
    public Vector2 center;

    /// <summary>
    /// Non-null once leaving; the main menu loads in the background, with activation held until
    /// BackDelay has passed.
    /// </summary>
    AsyncOperation goingBackOperation;
    float timeSinceBacking;

    RectTransform rectTransform;
    public float fadeSpeed = 10;

    /// <summary>
    /// One delay per box, indexed like characterSelectBoxes.
    /// </summary>
    [SerializeField]
    float[] animateOutDelays;

    void Start()
    {
        GameLobby.isOnlineGame = false;
        LoadPreviousChoices();
        AudioManager.Get()?.OnEnteredMenus();

        GameSession.inMenus = true;



        if (GameLobby.isOnlineGame && SteamManager.LocalPlayerIsLobbyOwner)
        {
            // need an event for player dying. In case last player leaves when game has already started.
            SteamManager.instance.currentLobby.SetJoinable(true);
        }



    }

    /// <summary>
    /// Player i restores box i, so list order decides slot placement; an empty list leaves every
    /// box in join.
    /// </summary>
    void LoadPreviousChoices() {
        List<Player> currentPlayers = PlayerHandler.Get().PlayerList() ;
        if (currentPlayers.Count == 0)
        {
            return;
        }

        for (int i = 0; i < currentPlayers.Count; i++)
        {
            var player = currentPlayers[i];
            characterSelectBoxes[i].SetToPlayerChoices(player);
        }


    }
    /// <summary>
    /// Hover fade timer; the fade amount is this value times fadeSpeed.
    /// </summary>
    float timeSinceHover = 0;
    bool isHovering = false;
    public void HoverStartButton() {
        isHovering = true;
        timeSinceHover = 0;
    }
    public void DeHoverStartButton() {

        isHovering = false;
        // Clamping to 1/fadeSpeed makes the fade-out start from the full hover colors. With
        // fadeSpeed 10 the cap is 0.1 s, so the colors return to base after 0.1 s. The timer keeps
        // falling below zero, and Color.Lerp clamps that to the base colors.
        timeSinceHover = Mathf.Min(timeSinceHover, 1/fadeSpeed);
    }

    public void ClickStartButton()
    {
        TryStartGame();                      
    }

    public static void TryStartGame()
    {
        selfRef.TryStartGame_inner();
    }
    /// <summary>
    /// Clearing startButtonAvailable first stops repeat calls from rebuilding the list. The shared
    /// player list is cleared and refilled in place. Ready boxes become players numbered from 1 in
    /// box order, so if boxes 0 and 2 are ready they become players 1 and 2.
    /// </summary>
    private void TryStartGame_inner() {
        if (startButtonAvailable && allReadyForMoreThanOneFrame) {

            AudioManager.Get()?.Play("startGame");

            // if start button is available, everyone press ready. Start
            startButtonAvailable = false;
            
            var playerList = PlayerHandler.Get().PlayerList();    
            
            playerList.Clear();

            int playerIndex = 1;

            var abilityIcons = SteamManager.instance.abilityIcons;

            for (int i = 0; i < characterSelectBoxes.Length; i++)
            {
                if (characterSelectBoxes[i].menuState == CharSelectMenu.ready) 
                { 
                    var pi = characterSelectBoxes[i].playerInit;
                
                    Player player = new Player(playerIndex, pi.team);
                    player.Color = playerColors[pi.color].playerMaterial;
                    player.UsesKeyboardAndMouse = pi.usesKeyboardMouse;
                    
                    player.CanUseAbilities = true;

                    player.inputDevice = pi.inputDevice;



                    // abilities

                    // abiltiy 1 always exist
                    player.Abilities = new List<GameObject>(3);
                    player.AbilityIcons = new List<Sprite>(3);

                    player.Abilities.Add(abilityIcons.sprites[pi.ability0].associatedGameObject);
                    player.AbilityIcons.Add(abilityIcons.sprites[pi.ability0].sprite);

                    // Without Settings, the null-conditional comparison is false, so only the
                    // first ability is added, unlike the boxes, which assume three.
                    if (Settings.Get()?.NumberOfAbilities > 1)
                    {
                        player.Abilities.Add(abilityIcons.sprites[pi.ability1].associatedGameObject);
                        player.AbilityIcons.Add(abilityIcons.sprites[pi.ability1].sprite);
                    }
                    if (Settings.Get()?.NumberOfAbilities > 2)
                    {
                        player.Abilities.Add(abilityIcons.sprites[pi.ability2].associatedGameObject);
                        player.AbilityIcons.Add(abilityIcons.sprites[pi.ability2].sprite);
                    }

                    player.CustomKeyBinding = pi.keybindOverride;

                    playerIndex++;
                    playerList.Add(player);
                }
            }
            GameSession.Init();

            
            // setup and change scene
            SceneManager.LoadScene("Level1");
            // Level1 replaces the current scene, and winnerTriangle is added on top only while
            // WinnerTriangleCanvas.HasBeenSpawned is false.
            if (!WinnerTriangleCanvas.HasBeenSpawned) {
                SceneManager.LoadScene("winnerTriangle", LoadSceneMode.Additive);
            }
            
         

        }
    }

    /// <summary>
    /// Only boxes in ready state claim a color, and the asking box is skipped so its own color
    /// never blocks it.
    /// </summary>
    public static bool IsColorTaken(int playerColor, CharacterSelectBox IgnoredCSB)
    {
        for (int i = 0; i < selfRef.characterSelectBoxes.Length; i++)
        {
            if (selfRef.characterSelectBoxes[i] == IgnoredCSB)
            {
                continue;
            }

            if (selfRef.characterSelectBoxes[i].menuState == CharSelectMenu.ready && selfRef.characterSelectBoxes[i].playerInit.color == playerColor)
            {
                return true;
            }
        }

        return false;
    }


    // Update is called once per frame
    void Update()
    {
        // While leaving, each box whose delay has passed moves away from center by AnimateOutSpeed
        // times the elapsed time every frame, not scaled by frame time, so it speeds up. Once
        // BackDelay is reached, the main menu may activate.
        if (goingBackOperation != null)
        {
            timeSinceBacking += Time.deltaTime;
            if (timeSinceBacking >= BackDelay)
            {
                goingBackOperation.allowSceneActivation = true;
                return;
            }
    


            for (int i = 0; i < characterSelectBoxes.Length; i++)
            {
                if (timeSinceBacking > animateOutDelays[i])
                {
                    var rt = characterSelectBoxes[i].GetComponent<RectTransform>();
                    rt.anchoredPosition += (rt.anchoredPosition - center).normalized * AnimateOutSpeed * timeSinceBacking;
                }
            }

            return;
        }

        var kb = Keyboard.current;




        // True when any gamepad not claimed by a slot presses select; claimed gamepads are left to
        // their own boxes.
        bool mouseAnyController = false;
        foreach (var gamepad in Gamepad.all)
        {
            bool isNotOccupied = true;
            for (int i = 0; i < CharacterSelectBox.deviceIds.Length; i++)
            {
                isNotOccupied &= CharacterSelectBox.deviceIds[i] != gamepad.deviceId;
            }

            if (isNotOccupied)
            {
                if (gamepad.selectButton.wasPressedThisFrame)
                {
                    mouseAnyController = true;
                }
            }
        }

        // Escape or Backspace leaves only while no box has claimed the keyboard.
        bool keyBoard_Mouse_backButton = !CharacterSelectBox.keyboardMouseIsOccupied && (kb.escapeKey.wasPressedThisFrame || kb.backspaceKey.wasPressedThisFrame);



        if (mouseAnyController || keyBoard_Mouse_backButton)
        {
            // go back to main menu scene
            PlayerHandler.Get().SetPlayerList(new List<Player>());



            // The emptied player list means the next visit starts with every box in join.
            // Activation is held so the boxes can animate out first, and disabling them stops
            // their input during the exit.
            goingBackOperation = SceneManager.LoadSceneAsync("MainMenu");
            AudioManager.Get()?.Play("return");
            AudioManager.Get()?.Play("menuWhoosh2");
            goingBackOperation.allowSceneActivation = false;

            if (startButtonAvailable) {
                startButton.AnimateOut();            
            }

            for (int i = 0; i < characterSelectBoxes.Length; i++)
            {
                characterSelectBoxes[i].enabled = false;
   
            }

            return;


        }

        // check ready

        bool wasStartButtonAvailable = startButtonAvailable;
        // Start is offered when no box is in select or abilityGrid and either two ready boxes
        // differ in team or exactly one box is ready. Boxes in join or trueReady do not block it.
        // Example: three ready boxes on one team give readyCounter 3 and no team difference, so
        // there is no start button.
        var allReadyCheck = false;
        var oneReady = false;
        var minOneisInMenu = true;

        var readyCounter = 0;


        for (int i = 0; i < characterSelectBoxes.Length; i++)  // iterate over box being checked
        {
            

            if (characterSelectBoxes[i].menuState == CharSelectMenu.ready)
            {
                oneReady = true;
                readyCounter++;
            }
            else if (characterSelectBoxes[i].menuState == CharSelectMenu.select || characterSelectBoxes[i].menuState == CharSelectMenu.abilityGrid)
            {
                minOneisInMenu = false;
            }

            for (int j = 0; j < characterSelectBoxes.Length; j++)
            {
                if (characterSelectBoxes[i].playerInit.team != characterSelectBoxes[j].playerInit.team && i != j)
                { 
                    if (characterSelectBoxes[j].menuState == CharSelectMenu.ready && characterSelectBoxes[i].menuState == CharSelectMenu.ready)
                    {
                        allReadyCheck = true;
                    }
                    

                }
            }
        }

        if ((minOneisInMenu && oneReady && allReadyCheck) || // multiplayer
            (readyCounter==1 && minOneisInMenu && oneReady)) // singleplayer
        {
            // show start button

            if (startButtonAvailable == false)
            {
                startButton.AnimateIn();
                startButtonAvailable = true;
            }

        }
        else
        {
            if (startButtonAvailable)
            {
                startButton.AnimateIn_reverse();
                startButtonAvailable = false;
            }
            // Hiding the button also resets the two-frame gate.
            allReadyForMoreThanOneFrame = false;
        }

        if (startButtonAvailable && wasStartButtonAvailable) {
            allReadyForMoreThanOneFrame = true;
        }
        
        // The fade uses the timer value from before this frame's change.
        float hoverLerp = timeSinceHover * fadeSpeed;
        if (isHovering)
        {
            timeSinceHover += Time.deltaTime;

            
        }
        else {
            timeSinceHover -= Time.deltaTime;
        }

        startText.color = Color.Lerp(darkBlue, Color.white, hoverLerp);
        startBorder.color = Color.Lerp(blue, orange, hoverLerp);
    }
}
