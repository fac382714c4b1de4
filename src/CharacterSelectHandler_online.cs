/*
 * Drives the online character-select screen: it mirrors remote lobby members into network boxes,
 * streams the local player's color, team and readiness over the Steam lobby, and decides when a
 * match may start. Update builds a ready request, which the lobby owner applies at once and any
 * other member sends as a request, with the answer arriving through OnReadyUpAccept or
 * OnReadyUpReject. Static fields and the selfRef instance let these static network callbacks reach
 * the live screen. Starting goes through TryStartGame and then ForceStartGame, which builds the
 * player list from SteamManager.startParameters and loads the level scenes. PlayerSorter orders
 * players with the most recent winner first, then by games won.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Steamworks;
using TMPro;
using UnityEngine.InputSystem;

public class CharacterSelectHandler_online : MonoBehaviour
{
    public float AnimateOutSpeed = 1f;

    public float BackDelay = 0.4f;

    public CharacterSelectBox characterSelectBox;
    public CSBox_online[] networkPlayerBoxes;
    public Image[] loadingCircles;

    public float maxBroadcastsPerSecond = 10f;
    /// <summary>
    /// Starts very large so the first Update after the scene loads broadcasts at once instead of
    /// waiting a full interval.
    /// </summary>
    private float timeSinceLastBroadcast = 100000f;

    public TextMeshProUGUI startText;
    public Image startBorder;
    public AnimateInOutUI startButton;

    public AnimateInOutUI findPlayersButton;
    public TextMeshProUGUI findPlayersText;
    public TextMeshProUGUI findPlayersStopText;
    public Image findPlayersBorder;

    /// <summary>
    /// True when a gamepad's confirm press should click Start, false when it should click Find
    /// Players; left or right input in Update flips it.
    /// </summary>
    bool selectedStartButton = true;

    public Color blue;
    public Color darkBlue;
    public Color orange;

    public Color disabledBlue;
    public Color disabledDarkBlue;
    public Color disabledOrange;
    public Color disabledWhite;

    public PlayerColors playerColors;
    /// <summary>
    /// Captured when the local ready is accepted, or applied directly by the owner, and read by
    /// ForceStartGame for the local player's input device, keyboard/mouse flag and key bindings.
    /// </summary>
    public static PlayerInit localPlayerInit;

    /// <summary>
    /// Recomputed every Update from the readiness of all lobby members; each change plays the
    /// available or not-available sound.
    /// </summary>
    public static bool startButtonAvailable;

    bool isStartingAGame;

    public float fadeSpeed = 10f;

    /// <summary>
    /// Set in Awake so static callbacks reach the current screen; the static methods that
    /// dereference it without a null check need Awake to have run first.
    /// </summary>
    static CharacterSelectHandler_online selfRef;
    /// <summary>
    /// Set while a non-owner waits for the answer to its ready request, so Update sends the request
    /// once instead of every frame spent in the ready state.
    /// </summary>
    static bool awaitingReadyResponse = false;

    public static bool hasMods = false;

    /// <summary>
    /// Number of extra components on the mod-loader object that CheckForMods tolerates before
    /// setting hasMods.
    /// </summary>
    public static int clientSideMods_you_can_increment_this_to_enable_matchmaking_for_your_mods__please_dont_use_it_to_cheat_thats_really_cringe_especially_if_its_desyncing_others___you_didnt_even_win_on_your_opponents_screen___I_cannot_imagine_a_sadder_existence;

    /// <summary>
    /// Becomes true only after startButtonAvailable has held on two consecutive Updates;
    /// TryStartGame requires it, so a start cannot fire on the very frame readiness first lines up.
    /// </summary>
    static bool allReadyForMoreThanOneFrame = false;

    public void HoverStartButton() {
        // Resetting the timer to zero makes the fade-in begin from the plain color even if the
        // timer had run far below zero while not hovered.
        isHoveringStart = true;
        
        timeSinceHoverStart = 0f;
    }
    public void DeHoverStartButton() {
        isHoveringStart = false;
        // Clamps so the fade-out starts from full highlight: with fadeSpeed 10 the timer is capped
        // at 0.1 s, and 0.1 times fadeSpeed gives exactly 1.
        timeSinceHoverStart = Mathf.Min(timeSinceHoverStart, 1f / fadeSpeed);
    }
    public void ClickStartButton() {
        TryStartGame();
    }

    public void HoverFindButton()
    {
        isHoveringFind = true;

        timeSinceHoverFind = 0f;
    }
    public void DeHoverFindButton()
    {
        isHoveringFind = false;
        timeSinceHoverFind = Mathf.Min(timeSinceHoverFind, 1f / fadeSpeed);
    }
    public void ClickFindButton()
    {
        if (CanClickFindPlayers()) {
            TryFindPlayers();
        }
    }

    /// <summary>
    /// Find Players works only for the owner of a real lobby (Id not 0) with a valid, logged-on
    /// Steam client and hasMods false.
    /// </summary>
    bool CanClickFindPlayers() {
        return SteamClient.IsValid && SteamClient.IsLoggedOn && SteamManager.instance.currentLobby.Id != 0 && SteamManager.instance.currentLobby.Owner.IsMe && !hasMods;
    }
    
    /// <summary>
    /// Flips the lobby's LFM data to "1" or "0" depending on
    /// SteamManager.currentlyLookingForPlayers, then shows either the find label or the stop label
    /// to match that flag; Update refreshes the labels every frame as well.
    /// </summary>
    public static void TryFindPlayers() {
        if (!SteamManager.currentlyLookingForPlayers) {
            SteamManager.instance.currentLobby.SetData("LFM", "1");
            print("finding players..");
        } else {
            SteamManager.instance.currentLobby.SetData("LFM", "0");
            print("stopped looking for players");
        }
        if (selfRef != null) {
            selfRef.findPlayersText.enabled = !SteamManager.currentlyLookingForPlayers;
            selfRef.findPlayersStopText.enabled = SteamManager.currentlyLookingForPlayers;
        }
    }

    public static void TryStartGame(bool errorSoundIfFail = true)
    {
        // Needs the start button available for more than one frame and no start already in
        // progress. The lobby owner hosts with its own choices and starts at once; any other
        // member only sends a start suggestion.
        if (startButtonAvailable && allReadyForMoreThanOneFrame && !selfRef.isStartingAGame)
        {
            if (SteamManager.instance.currentLobby.IsOwnedBy(SteamClient.SteamId))
            {
                // Set before hosting so a repeated call during the same start fails the guard
                // above.
                selfRef.isStartingAGame = true;
                SteamManager.instance.HostGame(selfRef.characterSelectBox.playerInit);
                ForceStartGame();
            }
            else
            {
                SteamManager.instance.SendStartSuggest();
            }
        }
    }

    /// <summary>
    /// Builds a Player from packet bytes: color indexes playerColors.playerColors and each ability
    /// byte indexes SteamManager.instance.abilityIcons.sprites. nrOfAbilities decides how many of
    /// the three are used, e.g. 2 adds ability1 and ability2 and ignores ability3. IsLocalPlayer
    /// starts false; ForceStartGame marks the local one.
    /// </summary>
    static Player InitPlayer(int id, byte color, byte team, byte ability1, byte ability2, byte ability3, int nrOfAbilities, PlayerColors playerColors) {
        NamedSpriteList abilityIcons = SteamManager.instance.abilityIcons;
        Player p = new Player();
        p.Id = id;
        p.Color = playerColors.playerColors[color].playerMaterial;
        p.Team = team;

        if (nrOfAbilities > 0)
        {
            p.Abilities.Add(abilityIcons.sprites[ability1].associatedGameObject);
            p.AbilityIcons.Add(abilityIcons.sprites[ability1].sprite);
        }

        if (nrOfAbilities > 1)
        {
            p.Abilities.Add(abilityIcons.sprites[ability2].associatedGameObject);
            p.AbilityIcons.Add(abilityIcons.sprites[ability2].sprite);
        }

        if (nrOfAbilities > 2)
        {
            p.Abilities.Add(abilityIcons.sprites[ability3].associatedGameObject);
            p.AbilityIcons.Add(abilityIcons.sprites[ability3].sprite);
        }

        p.IsLocalPlayer = false;
        return p;
    }

    public static void ForceStartGame(PlayerColors pcs = null) {

        // Falls back to this screen's colors, which needs selfRef to be set.
        if (pcs == null) {
            pcs = selfRef.playerColors;
        }
        
        StartRequestPacket startPacket = SteamManager.startParameters;

        
        
        Updater.ReInit();
        List<Player> PlayerList = new List<Player>();
        // The seed comes from the start packet rather than a local source, after ReInit has reset
        // the updater.
        Updater.InitSeed(startPacket.seed);

        int addedPlayers = 0;

        // Slots are scanned in order 1 to 4; a slot counts only if its ability1 is nonzero, and
        // adding stops once nrOfPlayers are in. Example: nrOfPlayers 2 with slots 1, 3 and 4
        // filled gives Ids 1 and 3, and slot 4 is skipped.
        if (startPacket.p1_ability1 != 0 && startPacket.nrOfPlayers > addedPlayers)
        {
            PlayerList.Add(InitPlayer(1, startPacket.p1_color, startPacket.p1_team, startPacket.p1_ability1, startPacket.p1_ability2, startPacket.p1_ability3, startPacket.nrOfAbilites, pcs));
            addedPlayers++;
        }


        if (startPacket.p2_ability1 != 0 && startPacket.nrOfPlayers > addedPlayers)
        {
            PlayerList.Add(InitPlayer(2, startPacket.p2_color, startPacket.p2_team, startPacket.p2_ability1, startPacket.p2_ability2, startPacket.p2_ability3, startPacket.nrOfAbilites, pcs));
            addedPlayers++;
        }


        if (startPacket.p3_ability1 != 0 && startPacket.nrOfPlayers > addedPlayers)
        {
            PlayerList.Add(InitPlayer(3, startPacket.p3_color, startPacket.p3_team, startPacket.p3_ability1, startPacket.p3_ability2, startPacket.p3_ability3, startPacket.nrOfAbilites, pcs));
            addedPlayers++;
        }


        if (startPacket.p4_ability1 != 0 && startPacket.nrOfPlayers > addedPlayers)
        {
            PlayerList.Add(InitPlayer(4, startPacket.p4_color, startPacket.p4_team, startPacket.p4_ability1, startPacket.p4_ability2, startPacket.p4_ability3, startPacket.nrOfAbilites, pcs));
            addedPlayers++;
        }


        Player localPlayer = null;

        // In a replay the first listed player is treated as local; otherwise the slot whose Steam
        // id equals this client's is found and the player with that Id is picked.
        if (GameLobby.isPlayingAReplay) {
            localPlayer = PlayerList[0];
        } else if (startPacket.p1_id == (ulong)SteamClient.SteamId) {
            for (int i = 0; i < PlayerList.Count; i++) {
                if (PlayerList[i].Id == 1) {
                    localPlayer = PlayerList[i];
                    break;
                }
            }
        } else if (startPacket.p2_id == (ulong)SteamClient.SteamId) {
            for (int i = 0; i < PlayerList.Count; i++) {
                if (PlayerList[i].Id == 2) {
                    localPlayer = PlayerList[i];
                    break;
                }
            }
        } else if (startPacket.p3_id == (ulong)SteamClient.SteamId) {
            for (int i = 0; i < PlayerList.Count; i++) {
                if (PlayerList[i].Id == 3) {
                    localPlayer = PlayerList[i];
                    break;
                }
            }
        } else if (startPacket.p4_id == (ulong)SteamClient.SteamId) {
            for (int i = 0; i < PlayerList.Count; i++) {
                if (PlayerList[i].Id == 4) {
                    localPlayer = PlayerList[i];
                    break;
                }
            }
        }

        // Copies each slot's Steam id onto the player with the matching Id; continue simply moves
        // on to the next player.
        for (int i = 0; i < PlayerList.Count; i++) {
            switch (PlayerList[i].Id) {
                case 1:
                    PlayerList[i].steamId = startPacket.p1_id;
                    continue;
                case 2:
                    PlayerList[i].steamId = startPacket.p2_id;
                    continue;
                case 3:
                    PlayerList[i].steamId = startPacket.p3_id;
                    continue;
                case 4:
                    PlayerList[i].steamId = startPacket.p4_id;
                    continue;
                default:
                    break;
            }
        }
        
        // set local player values

        localPlayer.IsLocalPlayer = true;
        // Input settings come from localPlayerInit, not from the packet, since only this client
        // knows its own devices.
        localPlayer.inputDevice = localPlayerInit.inputDevice;
        localPlayer.UsesKeyboardAndMouse = localPlayerInit.usesKeyboardMouse;
        localPlayer.CustomKeyBinding = localPlayerInit.keybindOverride;

        // Clearing availability makes further TryStartGame calls fail their guard until Update
        // recomputes it on this screen.
        startButtonAvailable = false;
        PlayerHandler.Get().SetPlayerList(PlayerList);
        SteamManager.instance.StartHostedGame();


        AudioManager.Get()?.Play("startGame");
        GameSession.Init();

        // Replays load the level stored in the packet, offset into the build order, e.g.
        // currentLevel 2 loads scene index 2 plus Constants.FirstLevelSceneIndex; live games begin
        // at "Level1".
        if (GameLobby.isPlayingAReplay)
        {
            SceneManager.LoadScene(startPacket.currentLevel + Constants.FirstLevelSceneIndex);
            
        }
        else
        {
            SceneManager.LoadScene("Level1");
        }

        // The winner overlay scene is added on top, only if it has not been spawned already.
        if (!WinnerTriangleCanvas.HasBeenSpawned)
        {
            SceneManager.LoadScene("winnerTriangle", LoadSceneMode.Additive);
        }
    }

    /// <summary>
    /// A rejected ready drops the local box back to selection if it was in either ready state, and
    /// clears the waiting flag so Update may send a fresh request.
    /// </summary>
    public static void OnReadyUpReject() {
        print("received ready up reject!");
        if (selfRef?.characterSelectBox?.menuState == CharSelectMenu.ready || selfRef?.characterSelectBox?.menuState == CharSelectMenu.trueReady) {
            selfRef?.characterSelectBox?.OnEnterSelect();
        }
        awaitingReadyResponse = false;
    }

    public static void OnLobbyInit() {
        // Lobby initialization resets readiness the same way a rejection does.
        if (selfRef?.characterSelectBox?.menuState == CharSelectMenu.ready || selfRef?.characterSelectBox?.menuState == CharSelectMenu.trueReady) {
            selfRef?.characterSelectBox?.OnEnterSelect();
        }
        awaitingReadyResponse = false;
    }

    public static void OnReadyUpAccept(LobbyReadyPacket lrp) {
        // Accepts addressed to other members are ignored; for the local one the box is promoted to
        // trueReady and its choices stored for ForceStartGame.
        if (lrp.steamId != (ulong)SteamClient.SteamId) {
            return;
        }

        awaitingReadyResponse = false;
        selfRef.characterSelectBox.menuState = CharSelectMenu.trueReady;
        localPlayerInit = selfRef.characterSelectBox.playerInit;
        print("received a readyup accept packet");
    }

    public static void CancelLocalReady() {
        SteamManager.instance.BroadcastNoLongerReady();

        // Clearing both hovers for a gamepad user means that on the next ready Update highlights
        // Find Players again by default.
        if (selfRef != null && selfRef.characterSelectBox.currentGamePad != null) {
            selfRef.DeHoverStartButton();
            selfRef.DeHoverFindButton();
        }
    }

    public static bool IsLocalPlayerReady() {
        return selfRef?.characterSelectBox?.menuState == CharSelectMenu.trueReady;
    }

    /// <summary>
    /// A color counts as taken when any ready connection uses it; with includeLocalChoice the local
    /// choice also counts, but only once the local box is trueReady.
    /// </summary>
    public static bool IsColorTaken(int playerColor, bool includeLocalChoice = false) {
        List<SteamConnection> cons = SteamManager.instance.connectedPlayers;
        for (int i = 0; i < cons.Count; i++) {
            if (cons[i].lobby_isReady && cons[i].lobby_color == playerColor) {
                return true;
            }
        }
        return includeLocalChoice && selfRef != null && selfRef.characterSelectBox != null && selfRef.characterSelectBox.menuState == CharSelectMenu.trueReady && selfRef.characterSelectBox.playerInit.color == playerColor;
    }

    public static void StopWaitingForLobbyReadyUpResponse() {
        awaitingReadyResponse = false;
    }

    private void Awake() {
        // Resets CharacterSelectBox's static slot, device and keyboard claims, because static
        // fields keep their values across scene loads; the local box starts with neither keyboard
        // nor gamepad bound.
        Application.targetFrameRate = 300;

        GameLobby.isOnlineGame = true;
        startButtonAvailable = false;
        selfRef = this;

        for (int i = 0; i < CharacterSelectBox.occupiedRectangles.Length; i++) {
            CharacterSelectBox.occupiedRectangles[i] = false;
        }
        
        for (int i = 0; i < CharacterSelectBox.deviceIds.Length; i++) {
            CharacterSelectBox.deviceIds[i] = 0;
        }

        characterSelectBox.UseskeyboardMouse = false;
        characterSelectBox.currentGamePad = null;
        CharacterSelectBox.keyboardMouseIsOccupied = false;

        // Loading circles stay hidden until Update decides which empty boxes should show one.
        for (int i = 0; i < loadingCircles.Length; i++) {
            loadingCircles[i].enabled = false;
        }

        if (selfRef != null)
        {
            selfRef.findPlayersText.enabled = !SteamManager.currentlyLookingForPlayers;
            selfRef.findPlayersStopText.enabled = SteamManager.currentlyLookingForPlayers;
        }
    }

    /// <summary>
    /// hasMods is set when the component count on the object found by that name exceeds the
    /// allowance plus one; the extra one covers the Transform every GameObject has. Example:
    /// allowance 0, Transform plus one more component gives 2 &gt; 1, so hasMods is true. No such
    /// object means false.
    /// </summary>
    public static void CheckForMods() {
        GameObject BepInMgr = GameObject.Find("BepInEx_Manager");
        if (BepInMgr != null) {
            if (BepInMgr.GetComponents(typeof(Component)).Length > clientSideMods_you_can_increment_this_to_enable_matchmaking_for_your_mods__please_dont_use_it_to_cheat_thats_really_cringe_especially_if_its_desyncing_others___you_didnt_even_win_on_your_opponents_screen___I_cannot_imagine_a_sadder_existence + 1) {
                hasMods = true;
            } else {
                hasMods = false;
            }
        } else {
            hasMods = false;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // Mods are checked first so CanClickFindPlayers sees the current state from the first
        // frame.
        CheckForMods();

        GameLobby.isOnlineGame = true;
        isStartingAGame = false;

        // The owner takes team option 0; other members take the first team from 1 to 3 that no
        // connected member uses. Example: teams 1 and 2 in use selects 3. If all three are in use
        // no team is selected here.
        if (SteamManager.instance.currentLobby.IsOwnedBy(SteamClient.SteamId))
        {
            characterSelectBox.selectables[1].Select(0);
        }
        else
        {
            for (byte team = 1; team < 4; team++)
            {
                bool isTeamTaken = false;
                for (int connection = 0; connection < SteamManager.instance.connectedPlayers.Count; connection++)
                {
                    SteamConnection playerConnection = SteamManager.instance.connectedPlayers[connection];
                    isTeamTaken |= playerConnection.lobby_team == team;
                }
                if (!isTeamTaken)
                {
                    characterSelectBox.selectables[1].Select(team);
                    break;
                }
            }
        }

        // make local player boxes display choices from previous game
        LoadPreviousChoices();

        AudioManager.Get()?.OnEnteredMenus();

        Updater.PreLevelLoad();
        GameSession.inMenus = true;

        // Only the owner reopens the lobby for joining when returning to this screen.
        if (GameLobby.isOnlineGame && SteamManager.LocalPlayerIsLobbyOwner) {
            SteamManager.instance.currentLobby.SetJoinable(true);
        }

        startButton.AnimateIn();
        findPlayersButton.AnimateIn();
    }

    /// <summary>
    /// Restores choices from the first local player of the previous match; an empty list, as left
    /// after backing out, keeps the defaults.
    /// </summary>
    private void LoadPreviousChoices()
    {
        List<Player> playerList = PlayerHandler.Get().PlayerList();
        if(playerList.Count == 0) {
            return;
        }

        for (int i = 0; i < playerList.Count; i++) {
            Player player = playerList[i];
            if (player.IsLocalPlayer) {
                characterSelectBox.SetToPlayerChoices(player);
                break;
            }
        }
    }

    /// <summary>
    /// Does nothing when no screen is active or selectables[1] has no TeamSelector.
    /// </summary>
    public static void SetTeamColor(int colorId) {
        if (selfRef != null) {
            selfRef.characterSelectBox.selectables[1].GetComponent<TeamSelector>()?.Select(colorId);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Work runs in this order: boxes, broadcasts, ready request, loading circles, then the
        // exit animation, which returns early so input, start availability and fades run only
        // while not leaving.
        List<SteamConnection> cons = SteamManager.instance.connectedPlayers;

        // Initialize networkPlayerBoxes 
        for (int connection = 0; connection < cons.Count; connection++)
        {
            // A connected member counts as shown when some box already holds its connection; a
            // disconnected one is also marked visible so it never takes a new box. Otherwise the
            // first hidden box is initialized with it, and if none is free the member is not
            // shown.
            bool isVisible = false;

            if (cons[connection].Connected)
            {
                for (int csBox = 0; csBox < networkPlayerBoxes.Length; csBox++)
                {
                    if (cons[connection] == networkPlayerBoxes[csBox].connectedPlayer)
                    {
                        if (networkPlayerBoxes[csBox].connectedPlayer.Connected)
                        {
                            isVisible = true;
                        }
                    }
                }
            }
            else
            {
                isVisible = true;
            }

            if (!isVisible)
            {
                for (int csBox = 0; csBox < networkPlayerBoxes.Length; csBox++)
                {
                    if (!networkPlayerBoxes[csBox].isVisible)
                    {
                        networkPlayerBoxes[csBox].Init(cons[connection]);
                        break;
                    }
                }
            }
        }

        timeSinceLastBroadcast += Time.deltaTime;

        // Select state broadcasts isReady 0 once more than 1/maxBroadcastsPerSecond seconds have
        // passed, 0.1 s at the default 10; trueReady broadcasts isReady 1 at half that rate, every
        // 0.2 s. Other states send nothing here.
        if (characterSelectBox.menuState == CharSelectMenu.select && timeSinceLastBroadcast > 1f / maxBroadcastsPerSecond) {
            SteamManager.instance.BroadcastLobbyStateUpdate(new LobbyStateUpdate()
                                    {
                                        color = (byte)characterSelectBox.playerInit.color,
                                        team = (byte)characterSelectBox.playerInit.team,
                                        isReady = 0
                                    });
            timeSinceLastBroadcast = 0f;
        } else if (characterSelectBox.menuState == CharSelectMenu.trueReady && timeSinceLastBroadcast > 2f / maxBroadcastsPerSecond) {
            SteamManager.instance.BroadcastLobbyStateUpdate(new LobbyStateUpdate()
                                    {
                                        color = (byte)characterSelectBox.playerInit.color,
                                        team = (byte)characterSelectBox.playerInit.team,
                                        isReady = 1
                                    });
            timeSinceLastBroadcast = 0f;
        }

        // The ready state means requested but not yet confirmed; the packet maps pi.ability0,
        // ability1 and ability2 to its ability1, ability2 and ability3.
        if (characterSelectBox.menuState == CharSelectMenu.ready) {
            if (!awaitingReadyResponse) {
                PlayerInit pi = characterSelectBox.playerInit;
                
                LobbyReadyPacket lrp = new LobbyReadyPacket() {
                    ability1 = (byte)pi.ability0,
                    ability2 = (byte)pi.ability1,
                    ability3 = (byte)pi.ability2,
                    color = (byte)pi.color,
                    team = (byte)pi.team,
                    usesKeyboardAndMouse = characterSelectBox.UseskeyboardMouse ? (byte)1 : (byte)0,
                    ownsFullGame = SteamManager.instance.dlc.HasDLC() ? (byte)1 : (byte)0,
                    steamId = SteamClient.SteamId};

                // The owner confirms its own request: it broadcasts the packet and moves straight
                // to trueReady without waiting.
                if (SteamManager.instance.currentLobby.IsOwnedBy(SteamClient.SteamId)) {
                    localPlayerInit = selfRef.characterSelectBox.playerInit;
                    SteamManager.instance.BroadcastLobbyReadyPacket(lrp);
                    selfRef.characterSelectBox.menuState = CharSelectMenu.trueReady;
                    awaitingReadyResponse = false;
                }
                else {
                    SteamManager.instance.SendLobbyReadyRequest(lrp);
                    awaitingReadyResponse = true;
                }
            }
        }

        // Circles are hidden when not searching or while leaving; otherwise each shows where the
        // box at the same index is empty and spins at loadingCircleRotationSpeed times 200 degrees
        // per second. The shared index needs networkPlayerBoxes to be at least as long as
        // loadingCircles.
        if (!SteamManager.currentlyLookingForPlayers || goingBackOperation != null) {
            for (int i = 0; i < loadingCircles.Length; i++) {
                loadingCircles[i].enabled = false;
            }
        } else {
            for (int i = 0; i < loadingCircles.Length; i++) {
                loadingCircles[i].enabled = !networkPlayerBoxes[i].isVisible;
                if (loadingCircles[i].enabled) {
                    RectTransform rt = loadingCircles[i].rectTransform;
                    rt.eulerAngles += new Vector3(0f, 0f, loadingCircleRotationSpeed * 200f * Time.deltaTime);
                }
            }
        }

        if (selfRef != null)
        {
            selfRef.findPlayersText.enabled = !SteamManager.currentlyLookingForPlayers;
            selfRef.findPlayersStopText.enabled = SteamManager.currentlyLookingForPlayers;
        }

        // we are trying to exit
        if (goingBackOperation != null) {
            // Once BackDelay has passed (0.4 s by default) the preloaded main menu is allowed to
            // activate.
            timeSinceBacking += Time.deltaTime;
            if (timeSinceBacking >= BackDelay) {
                goingBackOperation.allowSceneActivation = true;
                return;
            }
            // After animateOutDelays[0], the box is pushed away from center with a step that grows
            // with elapsed time, so it accelerates; at exactly center the normalized direction is
            // zero and it stays put.
            if (timeSinceBacking > animateOutDelays[0]) {
                RectTransform rt = characterSelectBox.GetComponent<RectTransform>();
                rt.anchoredPosition += (rt.anchoredPosition - center).normalized * AnimateOutSpeed * timeSinceBacking;
            }

            return;
        }

        Keyboard keyboard = Keyboard.current;

        bool wantsToAddPlayer = false;
        // check if new gamepads are trying to select stuff
        foreach (Gamepad gamepad in Gamepad.all)
        {
            // A gamepad is new when its deviceId is in none of CharacterSelectBox.deviceIds;
            // pressing select on one takes the same exit to the main menu as Escape.
            bool isNewPlayer = true;

            for (int i = 0; i < CharacterSelectBox.deviceIds.Length; i++) {
                isNewPlayer &= CharacterSelectBox.deviceIds[i] != gamepad.deviceId;
            }

            if ( isNewPlayer)
            {
                if (gamepad.selectButton.wasPressedThisFrame) {
                    wantsToAddPlayer = true;
                }
            }
        }

        // Gamepad navigation needs a ready state both now and at the end of the previous Update,
        // so the frame that first enters ready does not also navigate or click.
        if (characterSelectBox.currentGamePad != null) {
            if (characterSelectBox.menuState == CharSelectMenu.ready || characterSelectBox.menuState == CharSelectMenu.trueReady) {
                if (prevMenuState == CharSelectMenu.ready || prevMenuState == CharSelectMenu.trueReady) {
                    Gamepad device = characterSelectBox.currentGamePad;

                    // With neither button highlighted, Find Players becomes the default choice.
                    if (!isHoveringFind && !isHoveringStart) {
                        HoverFindButton();
                        selectedStartButton = false;
                    }
                    if (device.startButton.wasPressedThisFrame || device.aButton.wasPressedThisFrame) {
                        if (selectedStartButton) {
                            ClickStartButton();
                        } else { // find players button
                            ClickFindButton();
                        }
                    }

                    if (device.leftStick.right.wasPressedThisFrame || device.dpad.right.wasPressedThisFrame || device.leftStick.left.wasPressedThisFrame || device.dpad.left.wasPressedThisFrame) {
                        selectedStartButton = !selectedStartButton;
                        if (selectedStartButton) {
                            HoverStartButton();
                            DeHoverFindButton();
                        } else {
                            HoverFindButton();
                            DeHoverStartButton();
                        }
                    }
                }
            }
        }

        // Escape or Backspace count only when no local player has claimed the keyboard.
        bool goBackPressed = !CharacterSelectBox.keyboardMouseIsOccupied && (keyboard.escapeKey.wasPressedThisFrame || keyboard.backspaceKey.wasPressedThisFrame);
        
        if (wantsToAddPlayer || goBackPressed) {
            // The player list is cleared so the next visit's LoadPreviousChoices finds nothing;
            // the menu scene loads with activation held until the exit timer allows it.
            PlayerHandler.Get().SetPlayerList(new List<Player>());

            goingBackOperation = SceneManager.LoadSceneAsync("MainMenu");
            AudioManager.Get()?.Play("return");
            AudioManager.Get()?.Play("menuWhoosh2");
            goingBackOperation.allowSceneActivation = false;
            startButton.AnimateOut();
            findPlayersButton.AnimateOut();

            for (int i = 0; i < networkPlayerBoxes.Length; i++) {
                if (networkPlayerBoxes[i].isVisible) {
                    networkPlayerBoxes[i].AnimateOut();
                }
            }

            // Disabling the box stops it from taking more input during the exit animation.
            characterSelectBox.enabled = false;
            return;
        }

        bool startButtonAvailableLastFrame = startButtonAvailable;

        //check ready button state
        bool startButtonStateChanged = false;
        // The start button needs every member ready, at least one ready, and at least two distinct
        // teams among the ready, including the local trueReady choice.
        bool startButtonShouldBeAvailable = true;
        bool shouldBeReady = false;

        if (characterSelectBox.menuState == CharSelectMenu.trueReady) {
            shouldBeReady = true;
        } else if (characterSelectBox.menuState == CharSelectMenu.select || characterSelectBox.menuState == CharSelectMenu.abilityGrid) {
            startButtonShouldBeAvailable = false;
        }

        // Any unready member blocks the start. startButtonStateChanged is set when two ready
        // members differ in team, or a ready member differs from the local trueReady team.
        // Example: local trueReady on team 1 and one ready member on team 2 satisfies all
        // conditions.
        for (int i = 0; i < cons.Count; i++)
        {
            SteamConnection currentCon = cons[i];
            if (currentCon.lobby_isReady) {
                shouldBeReady = true;
            } else {
                startButtonShouldBeAvailable = false;
            }

            for (int connectedTo = 0; connectedTo < cons.Count; connectedTo++) {
                SteamConnection otherCon = cons[connectedTo];

                if(i != connectedTo && currentCon.lobby_isReady && otherCon.lobby_isReady && currentCon.lobby_team != otherCon.lobby_team) {
                    startButtonStateChanged = true;
                }
            }

            if (currentCon.lobby_isReady && characterSelectBox.menuState == CharSelectMenu.trueReady && currentCon.lobby_team != characterSelectBox.playerInit.team) {
                startButtonStateChanged = true;
            }
        }

        // does the local player show readiness properly?
        bool localPlayerStateConsistsWithReadiness = characterSelectBox.menuState == CharSelectMenu.ready || characterSelectBox.menuState == CharSelectMenu.trueReady;

        // Sounds play only when availability changes, not on every frame it holds.
        if (startButtonShouldBeAvailable && shouldBeReady && startButtonStateChanged && localPlayerStateConsistsWithReadiness) {
            if (!startButtonAvailable)
            {
                startButtonAvailable = true;

                AudioManager.Get()?.Play("startAvailable");
            }
        } else {
            if (startButtonAvailable)
            {
                startButtonAvailable = false;

                AudioManager.Get()?.Play("startNotAvailable");
            }

            allReadyForMoreThanOneFrame = false;
        }

        // The second consecutive available frame arms allReadyForMoreThanOneFrame for
        // TryStartGame.
        if (startButtonAvailable && startButtonAvailableLastFrame) {
            allReadyForMoreThanOneFrame = true;
        }

        // start game button fade
        float hoverSmooth = timeSinceHoverStart * fadeSpeed; // offsets attack, but whatever.

        // hoverSmooth uses the timer before this frame's change, so it lags one frame; the timer
        // keeps falling below zero while not hovered, and Color.Lerp clamps t to 0..1.
        if (isHoveringStart) {
            timeSinceHoverStart += Time.deltaTime;
        } else {
            timeSinceHoverStart -= Time.deltaTime;
        }

        if (startButtonAvailable) {
            startText.color = Color.Lerp(darkBlue, Color.white, hoverSmooth);
            startBorder.color = Color.Lerp(blue, orange, hoverSmooth);
        } else {
            startText.color = Color.Lerp(disabledDarkBlue, disabledWhite, hoverSmooth);
            startBorder.color = Color.Lerp(disabledBlue, disabledOrange, hoverSmooth);
        }

        // find players button fade
        hoverSmooth = timeSinceHoverFind * fadeSpeed;
        if (isHoveringFind) {
            timeSinceHoverFind += Time.deltaTime;
        } else {
            timeSinceHoverFind -= Time.deltaTime;
        }
        // Find Players colors follow CanClickFindPlayers, so non-owners and modded clients see the
        // disabled palette.
        if (CanClickFindPlayers()) {
            findPlayersText.color = Color.Lerp(darkBlue, Color.white, hoverSmooth);
            findPlayersStopText.color = Color.Lerp(darkBlue, Color.white, hoverSmooth);
            findPlayersBorder.color = Color.Lerp(blue, orange, hoverSmooth);
        } else {
            findPlayersText.color = Color.Lerp(disabledDarkBlue, disabledWhite, hoverSmooth);
            findPlayersStopText.color = Color.Lerp(disabledDarkBlue, Color.white, hoverSmooth); // stop text should never be disabled
            findPlayersBorder.color = Color.Lerp(disabledBlue, disabledOrange, hoverSmooth);
        }

        // Stored for the gamepad check on the next Update.
        prevMenuState = characterSelectBox.menuState;
    }

    /// <summary>
    /// Starts at zero and only grows while an exit is under way.
    /// </summary>
    private float timeSinceBacking;

    RectTransform rectTransform;

    /// <summary>
    /// Only the first element is read, as the delay before the box starts moving out.
    /// </summary>
    [SerializeField]
    private float[] animateOutDelays;

    CharSelectMenu prevMenuState;

    /// <summary>
    /// Point the character box is pushed away from during the exit animation.
    /// </summary>
    public Vector2 center;

    /// <summary>
    /// Non-null means the screen is leaving for the main menu; Update then skips input handling.
    /// </summary>
    AsyncOperation goingBackOperation;

    public float loadingCircleRotationSpeed;

    float timeSinceHoverStart;
    bool isHoveringStart;

    float timeSinceHoverFind;
    bool isHoveringFind;
}

public class PlayerSorter : IComparer<Player>
{
    /// <summary>
    /// The most recent winner sorts first and two such winners compare equal; otherwise players
    /// order by GamesWon descending. Example: x with 3 wins and y with 5 gives 5 - 3 = 2, so y
    /// comes before x.
    /// </summary>
    public int Compare(Player x, Player y)
    {
        if (x.IsMostRecentWinner && y.IsMostRecentWinner) {
            return 0;
        } else if (x.IsMostRecentWinner) {
            return -1000000;
        } else if (y.IsMostRecentWinner) {
            return 1000000;
        }

        return y.GamesWon - x.GamesWon;
    }
}
