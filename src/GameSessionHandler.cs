/*
 * Runs one round of a level: it slides the level's ground blocks in from offscreen, spawns each
 * player with their abilities after a short delay, watches the simulation for a winning team or a
 * draw, then shows the winner screen and slides the grounds back out. Timed steps go through two
 * RoutineQueues that UpdateSim advances each simulation tick, so spawning, the winner screen and
 * the level animations happen in queued order rather than at once. A static self reference set in
 * Init lets static methods such as LeaveGame, HasGameEnded and the scene loaders reach the live
 * instance. Scene changes either call SceneManager.LoadScene directly or start an async load whose
 * activation Update releases once the transition fade has finished.
 */
using System.Collections.Generic;
using BoplFixedMath;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameSessionHandler : MonoUpdatable
{
    public TeamColors teamColors;
    public SlimeController PlayerPrefab;
    public InputUpdater InputUpdaterPrefab;
    /// <summary>
    /// Filled by SpawnPlayers with one controller per entry of the player list, in the same order,
    /// so index i matches playerList[i].
    /// </summary>
    private SlimeController[] slimeControllers;

    /// <summary>
    /// One spawn point per team slot, indexed by a team's position in the sorted result of
    /// DifferentTeams, not by the raw team number; SpawnPlayers and OnDrawGizmos both assume four
    /// entries.
    /// </summary>
    public Vec2[] teamSpawns = new Vec2[4];
    /// <summary>
    /// Offset applied to the second and third teammate of a team so they do not spawn on top of the
    /// first.
    /// </summary>
    public Fix teammateSpawnSpacing = 1;

    public List<GameObject> AbilityReadyIndicators;

    public GameObject playerSpawnsRoot;
    /// <summary>
    /// Ground blocks found under the level root in Awake; the position, rotation and delay arrays
    /// below are parallel to it and share its indices.
    /// </summary>
    private StickyRoundedRectangle[] grounds;
    private Vec2[] targetPositions;
    private Vec2[] startPositions;
    public LevelType levelType;
    /// <summary>
    /// Per-ground stagger for the in and out animations, drawn in Init as a random fraction of
    /// MaxRandomDelay.
    /// </summary>
    private Fix[] randomDelay;
    private Fix[] startRotations;
    /// <summary>
    /// Distance each ground is pushed out from its resting spot before the in-animation pulls it
    /// back.
    /// </summary>
    public Fix levelAnimationRadius;
    public Fix MaxRandomDelay;
    public GameObject Level;

    /// <summary>
    /// Set in Awake to the same array object as teamSpawns, so later edits to either are seen
    /// through both.
    /// </summary>
    public static Vec2[] playerSpawns_readonly;
    
    /// <summary>
    /// Holds the delayed spawn step, the winner triangle preparation and the winner screen
    /// activation; stepped in UpdateSim.
    /// </summary>
    private RoutineQueue playerInitRoutine = new RoutineQueue();
    private RoutineQueue levelAnimationRoutine = new RoutineQueue();

    /// <summary>
    /// Assigned in Init; the static methods read the live handler through it, and HasGameEnded and
    /// EndGameImmediately treat null as no running round.
    /// </summary>
    private static GameSessionHandler selfRef;
    public string musicTrack;


    private GameObject winnerTriangle;
    private GameObject winnerTriangleCanvas;

    /// <summary>
    /// Counts simulation time while gameOver is set and is reset to zero whenever it is not.
    /// </summary>
    private Fix timeSinceGameOver;

    /// <summary>
    /// Delay between player spawning and preparing the winner triangle in the spawn routine.
    /// </summary>
    public Fix timeBeforeGO = (Fix)2.5f;
    /// <summary>
    /// Delay from the start of the round before SpawnPlayers runs.
    /// </summary>
    public Fix timeBeforeTwo = Fix.One;
    /// <summary>
    /// The winner screen is queued DelayBeforeNextLevelInput - 2 seconds after a round ends, so the
    /// default of 4 gives 2 seconds.
    /// </summary>
    public Fix DelayBeforeNextLevelInput = 4;
    /// <summary>
    /// Simulation seconds since level load after which UpdateSim switches sudden death on, once per
    /// round.
    /// </summary>
    public Fix TimeBeforeSuddenDeath = 120;
     

    /// <summary>
    /// Set true when the winner screen appears and cleared again in Init for the next round.
    /// </summary>
    public static bool GameIsPaused;

    /// <summary>
    /// Simulation time since level load at which sudden death began, recorded by
    /// ActivateSuddenDeath(true).
    /// </summary>
    public static Fix SuddenDeathTimeStamp;

    private bool gameOver;
    /// <summary>
    /// True only between SpawnPlayers and the moment a win or draw is declared; UpdateSim checks
    /// for round end only while it is set.
    /// </summary>
    private bool gameInProgress;

    /// <summary>
    /// Pending async scene load; Update activates it once the fade is done, and LeaveGame holds it
    /// back.
    /// </summary>
    private AsyncOperation SceneLoad;

    public AlphaFade transitionFade;

    public static void LeaveGame(bool abandonLobbyEntirely, bool sendOthersBackToAbilitySelect = false)
    {
        // The replay is saved before any disconnect so it is written while the network client
        // still exists.
        SteamManager.instance?.networkClient?.SaveReplay();
        
        //Close lobby if still open
        if (!abandonLobbyEntirely && SteamManager.LocalPlayerIsLobbyOwner)
        {
            SteamManager.instance.currentLobby.SetData("LFM", "0");
        }

        //If host left, disconnect everyone, otherwise disconnect self.
        if (abandonLobbyEntirely)
        {
            SteamManager.instance.BroadcastCloseCurrentGame();
        }
        else if(sendOthersBackToAbilitySelect)
        {
            SteamManager.instance.BroadcastBacktoAbilityCommand_instant();
        }

        if (GameLobby.isOnlineGame && SteamManager.LocalPlayerIsLobbyOwner)
        {
            SteamManager.instance.currentLobby.SetJoinable(true);
        }

        // Lobby exit and client teardown come after the broadcasts above, so the messages go out
        // before this peer leaves.
        SteamManager.instance.LeaveLobby();
        SteamManager.networkClientHandle?.ClearClients();
        SteamManager.networkClientHandle?.DeInit();

        AudioManager.Get().Play("return");

        // Scenes below build index 6 are menus, the tutorial aside. Only level scenes, loaded at
        // 6 + level, and the tutorial need the teardown below.
        if (SceneManager.GetActiveScene().buildIndex < Constants.FirstLevelSceneIndex && !TutorialGameHandler.isInTutorial)
        {
            return;
        }

        // selfRef is null when no round handler has run Init, and the per-round cleanup is
        // skipped.
        if (selfRef != null)
        {
            selfRef.gameOver = false;
            selfRef.transitionFade.gameObject.SetActive(true);
            CircleBG.TimeSpentInMenus = 0;
            selfRef.winnerTriangle?.SetActive(false);
            selfRef.winnerTriangleCanvas?.SetActive(false);
            for (int i = 0; i < PlayerHandler.Get().PlayerList().Count; i++)
            {
                PlayerHandler.Get().PlayerList()[i].Position = Vec2.zero;
                PlayerHandler.Get().PlayerList()[i].Scale = Fix.One;
            } 
            // Holding back a pending async load keeps it from activating over the main menu loaded
            // below.
            if (selfRef.SceneLoad != null)
            {
                selfRef.SceneLoad.allowSceneActivation = false;
            }
        }
        
        InputUpdater.PauseAllRumble();

        // Online sessions rebuild the player list from the lobby, so the local one is dropped;
        // offline players are kept.
        if (GameLobby.isOnlineGame)
        {
            PlayerHandler.Get().PlayerList().Clear();
        }
        // The synchronous scene load is wrapped in PreLevelLoad and PostLevelLoad, the same
        // pattern used by every scene change in this class.
        Updater.PreLevelLoad();
        SceneManager.LoadScene("MainMenu");
        Updater.PostLevelLoad();
    }
    /// <summary>
    /// Caches every ground block and moves it to its offscreen start pose before the first frame,
    /// so the level is not seen in place before animating in.
    /// </summary>
    void Awake()
    {
        Shader.SetGlobalFloat("_Timestop01", 1);
        Constants.leveltype = levelType;
        Updater.RegisterUpdatable(this);
        SuddenDeathInProgress = false;

        // Searches from the root of Level's hierarchy; with Unity's default, inactive grounds are
        // not included.
        grounds = Level.transform.root.GetComponentsInChildren<StickyRoundedRectangle>();
        startPositions = new Vec2[grounds.Length];
        targetPositions = new Vec2[grounds.Length];
        startRotations = new Fix[grounds.Length];
        randomDelay = new Fix[grounds.Length];

        playerSpawns_readonly = teamSpawns;

        for (int i = 0; i < grounds.Length; i++)
        {
            if (grounds[i] == null || grounds[i].IsDestroyed)
            {
                continue;
            }
            FixTransform fixTransform = grounds[i].GetComponent<FixTransform>();

            targetPositions[i] = fixTransform.serializedPosition;
            startRotations[i] = fixTransform.serializedRotation;
            // The start point is the target moved by levelAnimationRadius along the direction of
            // targetPositions[i] + Vec2.up * 20; for a ground at (0,0) that direction is just
            // Vec2.up, so it starts straight along up at the full radius.
            startPositions[i] = targetPositions[i] + Vec2.NormalizedSafe(targetPositions[i] + Vec2.up * 20) * levelAnimationRadius;
            fixTransform.position = startPositions[i];
            fixTransform.rotation = startRotations[i];
        }


    }


    /// <summary>
    /// Resets state for a new round and queues its two routines; it also sets selfRef, which every
    /// static method here depends on.
    /// </summary>
    public override void Init()
    {
        selfRef = this;
        for (int i = 0; i < grounds.Length; i++)
        {
            if (grounds[i] == null || grounds[i].IsDestroyed)
            {
                continue;
            }
            // Ground collisions stay off until the in-animation finishes and the routine in
            // StartAnimateInLevelRoutine turns them back on.
            grounds[i].GetComponent<BoplBody>().GetComponent<DPhysicsRoundedRect>().enabled = false;
            FixTransform fixTransform = grounds[i].GetComponent<FixTransform>();

            AnimateVelocity animatePosition = grounds[i].ThisGameObject().GetComponent<AnimateVelocity>();
            // AnimateVelocity is seeded with the offscreen pose and kept disabled so it does not
            // pull the ground home while the scripted animation moves it.
            animatePosition.Initialize(startPositions[i], startRotations[i]);
            animatePosition.enabled = false;

            fixTransform.rotation = startRotations[i];
            fixTransform.position = startPositions[i];

            // Each ground gets its own delay in the range 0 to MaxRandomDelay, which staggers the
            // blocks in both the in and out animations.
            randomDelay[i] = Updater.RandomFix(0, 1) * MaxRandomDelay;
        }

        PlayerHandler.Get().ResetForNextStage();
        gameInProgress = false;

        for (int i = 0; i < PlayerHandler.Get().PlayerList().Count; i++)
        {
            PlayerHandler.Get().PlayerList()[i].isProtectedFromTimeStop = false;
        }
        GameTime.PlayerTimeScale = Fix.One;
        GameIsPaused = false;

        AchievementHandler.OnStartedAGame();

        // Both routines are queued here but only advance as UpdateSim steps their queues.
        StartSpawnPlayersRoutine();
        StartAnimateInLevelRoutine();
    }

    /// <summary>
    /// Also returns true after Init but before the delayed SpawnPlayers step, since gameInProgress
    /// is still false then.
    /// </summary>
    public static bool HasGameEnded()
    {
        if (selfRef == null)
        {
            return false;
        }
        return !selfRef.gameInProgress;
    }

    /// <summary>
    /// Ends a running round as a draw through the normal draw logic; does nothing if no handler
    /// exists or no round is in progress.
    /// </summary>
    public static void EndGameImmediately()
    {
        if (selfRef != null && selfRef.gameInProgress)
        {
            selfRef?.DeclareGameUndecided(PlayerHandler.Get().PlayerList());
        }
    }

    /// <summary>
    /// Returns an array of NumberOfTeams slots holding each distinct team number found in the
    /// player list, sorted ascending, so a team's index in it is its spawn slot. Players on teams
    /// 2, 0, 2 give [2, 0], sorted to [0, 2], so team 2 spawns at teamSpawns[1].
    /// </summary>
    private int[] DifferentTeams()
    {
        int teamCount = PlayerHandler.Get().NumberOfTeams(); 
        var playerList = PlayerHandler.Get().PlayerList();
        int[] teams = new int[teamCount];
        for (int i = 0; i < teams.Length; i++)
        {
            teams[i] = -1; //set all to -1
        }
        int differentTeamsStored = 0;
        //find different teams can be stored
        for (int current = 0; current < playerList.Count; current++)
        {
            bool found = false;
            for (int i = 0; i < teams.Length; i++)
            {
                // A player is new only if its team matches no slot stored so far; unused slots
                // still hold -1.
                found |= playerList[current].Team == teams[i];
            }

            if (found == false)
            {
                teams[differentTeamsStored] = playerList[current].Team;
                differentTeamsStored++;
            }
        }
        System.Array.Sort(teams);
        return teams;
    }

    /// <summary>
    /// Runs from the spawn routine after timeBeforeTwo; it marks the round as in progress and
    /// creates each player's slime, ability instances, ready indicators and, for local players, an
    /// input handler.
    /// </summary>
    private void SpawnPlayers()
    {
        gameInProgress = true;
        var playerList = PlayerHandler.Get().PlayerList();
        slimeControllers = new SlimeController[playerList.Count];


        // Counts players already placed per spawn slot, so teammates get different offsets.
        int[] playersTeams = new int[4];
        int[] diffTeams = DifferentTeams();


        List<InputUpdater> AllInputs = new List<InputUpdater>();



        for (int i = 0; i < playerList.Count; i++)
        {
            // Index of this player's team in the sorted distinct list, used both as spawn slot and
            // counter index.
            int teamid = System.Array.IndexOf(diffTeams, playerList[i].Team);
            playerList[i].playersAndClonesStillAlive = 1;
            Vec2 spawn;
            // First teammate uses the slot itself; with spacing 1 and slot (0,0), the second goes
            // to (-1,-0.5) and the third and any later one to (1,-0.5).
            if (playersTeams[teamid] == 0)
            {
                spawn = teamSpawns[teamid];
            }
            else if (playersTeams[teamid] == 1)
            {
                spawn = teamSpawns[teamid] - new Vec2(teammateSpawnSpacing, teammateSpawnSpacing * 0.5);
            }
            else
            {
                spawn = teamSpawns[teamid] + new Vec2(teammateSpawnSpacing, -teammateSpawnSpacing * 0.5);
            }

            playersTeams[teamid] += 1;
            slimeControllers[i] = FixTransform.InstantiateFixed(PlayerPrefab, spawn);
            slimeControllers[i].playerNumber = playerList[i].Id;
            slimeControllers[i].transform.SetParent(playerSpawnsRoot.transform);
            slimeControllers[i].GetPlayerSprite().sprite = null;
            slimeControllers[i].GetPlayerSprite().material = playerList[i].Color;

            List<AbilityMonoBehaviour> abilities = new List<AbilityMonoBehaviour>();
            playerList[i].CurrentAbilities = new List<GameObject>();

            bool offensiveInList = false;
            bool isListAllRandom = true;

            // First pass only decides whether every ability slot is a RandomAbility, which the
            // reroll check below needs.
            for (int a = 0; a < playerList[i].Abilities.Count; a++)
            {
                if (playerList[i].Abilities[a].GetComponent<RandomAbility>() == null)
                {
                    isListAllRandom = false;
                }
            }

            for (int a = 0; a < playerList[i].Abilities.Count; a++)
            {
                RandomAbility randomAbl = playerList[i].Abilities[a].GetComponent<RandomAbility>();
                if (randomAbl != null)
                {
                    NamedSprite abilityToEquip = RandomAbility.GetRandomAbilityPrefab(randomAbl.abilityIcons, randomAbl.abilityIcons_demo);

                    // Tracks whether any random pick so far this player was offensive.
                    offensiveInList |= abilityToEquip.isOffensiveAbility;

                    // The extra roll applies only on the last slot of an all-random list when no
                    // earlier pick was offensive; its result replaces the first pick for that
                    // slot.
                    if (isListAllRandom && (offensiveInList == false && a == playerList[i].Abilities.Count - 1))
                    {
                        //if the entire list is made up of random and no offensive ability was added and we're in the final index, add one.
                        abilityToEquip = RandomAbility.GetRandomAbilityPrefab(randomAbl.abilityIcons, randomAbl.abilityIcons_demo);
                    }

                    // The chosen icon replaces the random placeholder icon at the same slot, so
                    // indicators and UI show the rolled ability.
                    playerList[i].AbilityIcons[a] = abilityToEquip.sprite;
                    // Ability objects are created inactive at the origin; the slime controller
                    // receives their AbilityMonoBehaviour components in slot order.
                    GameObject spawnedAbilityGO = FixTransform.InstantiateFixed(abilityToEquip.associatedGameObject, Vec2.zero);
                    spawnedAbilityGO.SetActive(false);
                    playerList[i].CurrentAbilities.Add(spawnedAbilityGO);
                    abilities.Add(spawnedAbilityGO.GetComponent<AbilityMonoBehaviour>());
                }
                else
                {
                    GameObject spawnedAbilityGO = FixTransform.InstantiateFixed(playerList[i].Abilities[a], Vec2.zero);
                    spawnedAbilityGO.SetActive(false);
                    playerList[i].CurrentAbilities.Add(spawnedAbilityGO);
                    abilities.Add(spawnedAbilityGO.GetComponent<AbilityMonoBehaviour>());
                }
            }
            slimeControllers[i].abilities = abilities;

            AbilityReadyIndicator[] rangeIndicator = new AbilityReadyIndicator[3];

            // Always builds three indicators, so AbilityReadyIndicators must hold at least three
            // prefabs; a slot gets a sprite only if the player has an icon for it.
            for (int a = 0; a < 3; a++)
            {
                rangeIndicator[a] = Instantiate(AbilityReadyIndicators[a], playerSpawnsRoot.transform).GetComponent<AbilityReadyIndicator>();
                rangeIndicator[a].Init();
                // Indicator colour comes from the player's team number, not the sorted spawn slot.
                rangeIndicator[a].SetColor(teamColors.teamColors[(int)playerList[i].Team].fill);
                rangeIndicator[a].GetComponent<FollowTransform>().Leader = slimeControllers[i].transform;
                rangeIndicator[a].gameObject.SetActive(false);

                if (a < playerList[i].AbilityIcons.Count)
                {
                    rangeIndicator[a].SetSprite(playerList[i].AbilityIcons[a], true);
                }
            }
            slimeControllers[i].AbilityReadyIndicators = rangeIndicator;

            gameOver = false;

            // Only players on this machine get an input handler; remote players are driven by
            // other means.
            if (playerList[i].IsLocalPlayer)
            {
                InputUpdater inputHandler = Instantiate(InputUpdaterPrefab);

                var input = inputHandler.GetComponent<UnityEngine.InputSystem.PlayerInput>();
                // The handler is claimed for and initialized with the player's Id before input is
                // activated.
                inputHandler.Claim(playerList[i].Id);
                inputHandler.Init(playerList[i].Id);
                input.neverAutoSwitchControlSchemes = true;
                input.ActivateInput();
                AllInputs.Add(inputHandler);
            }
        }

    }
    /// <summary>
    /// Resets per-round player flags, plays the start sounds, and queues the timed steps: wait
    /// timeBeforeTwo, spawn players, wait timeBeforeGO, then prepare the winner triangle.
    /// </summary>
    private void StartSpawnPlayersRoutine()
    {
        List<Player> playerList = PlayerHandler.Get().PlayerList();

        for (int i = 0; i < playerList.Count; i++)
        {
            playerList[i].WonThisRound = false;
            // Stored so kills made during this round can be told apart from earlier totals.
            playerList[i].KillsAtStartOfRound = playerList[i].Kills;
            playerList[i].CauseOfDeath = CauseOfDeath.NotDeadYet;
        }
        //Round stuff
        AudioManager.Get()?.Play("go");
        AudioManager.Get()?.OnMatchStarted();
        GameSession.inMenus = false;
        playerInitRoutine.Delay(timeBeforeTwo);
        playerInitRoutine.Function(SpawnPlayers);
        playerInitRoutine.Delay(timeBeforeGO);
        playerInitRoutine.Function(prepareWinnerTriangle);
    }
    /// <summary>
    /// Looks up the shared winner canvas once and hides it; the triangle object is the parent of
    /// the canvas's stats list.
    /// </summary>
    private void prepareWinnerTriangle()
    {
        if (!winnerTriangle)
        {
            winnerTriangleCanvas = WinnerTriangleCanvas.instance.gameObject;
            winnerTriangle = WinnerTriangleCanvas.instance.charStatsList.transform.parent.gameObject;
            winnerTriangleCanvas.SetActive(false);
        }
    }

    public static bool SuddenDeathInProgress { get; private set; }

    //Routine functions
    public static void LoadNextLevelScene()
    {
        if (GameLobby.isPlayingAReplay)
        {
            Host.goToNextReplay = true;
            return;
        }
        Updater.PreLevelLoad();
        InputUpdater.PauseAllRumble();
        
        List<Player> playerList = PlayerHandler.Get().PlayerList();

        for (int i = 0; i < playerList.Count; i++)
        {
            playerList[i].Position = Vec2.zero;
            playerList[i].stillAliveThisRound = true;
            //Reset stats
            playerList[i].ignoreAllInputs = false;
            playerList[i].timesHitByBlinkgunThisRound = 0;
            playerList[i].InSparkShot = false;
            playerList[i].isInvisible = false;
            playerList[i].playersEatenCountThisRound = 0;
            playerList[i].RumbleState = Rumble.None;
            playerList[i].timeSpentInvisible = Fix.Zero;
            playerList[i].Scale = Fix.One;
            playerList[i].RespawnPositions.Clear();
        }

        if (GameLobby.isOnlineGame)
        {
            // Online games reseed the simulation random source from the lobby start parameters
            // before the level loads.
            Updater.InitSeed(SteamManager.startParameters.seed);
        }

        BlackHole.OnNewLevel();
        Rope.ropeNumber = 0;
        // Level scenes start at FirstLevelSceneIndex, so the scene index is that offset plus the
        // current level number.
        SceneManager.LoadScene(Constants.FirstLevelSceneIndex + GameSession.CurrentLevel());
        if (GameLobby.isOnlineGame)
        {
            SteamManager.instance?.networkClient.ReInit();
        }
        Updater.PostLevelLoad();
    }

    /// <summary>
    /// Switches to ability select at once, without the fade; it reads selfRef and the current lobby
    /// without null checks, so a handler and lobby must exist.
    /// </summary>
    public static void InstantlyLoadAbilitySelectScene()
    {
        selfRef.gameOver = false;

        AudioManager.Get().Play("return");

        InputUpdater.PauseAllRumble();
        GameSession.inMenus = true;
        CircleBG.TimeSpentInMenus = 0;

        selfRef.SceneLoad = null;

        // The lobby owner reopens the lobby to joins while players are back in selection.
        if (SteamManager.instance.currentLobby.Owner.IsMe)
        {
            SteamManager.instance.currentLobby.SetJoinable(true);
        }

        if (GameLobby.isOnlineGame)
        {
            SceneManager.LoadScene("ChSelect_online");
        }
        else
        {
            SceneManager.LoadScene("CharacterSelect");
        }
    }

    /// <summary>
    /// Starts loading ability select in the background with activation held back; Update activates
    /// it after the transition fade completes.
    /// </summary>
    public static void LoadAbilitySelectScene()
    {
        selfRef.gameOver = false;

        AudioManager.Get().Play("return");
        selfRef.transitionFade.gameObject.SetActive(true);
        if (GameLobby.isOnlineGame)
        {
            selfRef.SceneLoad = SceneManager.LoadSceneAsync("ChSelect_online");
        }
        else
        {
            selfRef.SceneLoad = SceneManager.LoadSceneAsync("CharacterSelect");
        }
        InputUpdater.PauseAllRumble();

        CircleBG.TimeSpentInMenus = 0;
        selfRef.SceneLoad.allowSceneActivation = false;
    }

    /// <summary>
    /// Drives the deferred async scene switch; while a load is pending nothing else in Update runs.
    /// </summary>
    void Update()
    {

        if (SceneLoad != null)
        {
            // allowSceneActivation being false means activation has not been released yet, so this
            // block runs once per load.
            if (transitionFade.IsDone && !SceneLoad.allowSceneActivation)
            {
                winnerTriangle?.SetActive(false);
                winnerTriangleCanvas?.SetActive(false);
                Updater.PreLevelLoad();
                SceneLoad.allowSceneActivation = true;
                Updater.PostLevelLoad();
                
                for (int i = 0; i < PlayerHandler.Get().PlayerList().Count; i++)
                {
                    PlayerHandler.Get().PlayerList()[i].Position = Vec2.zero;
                    PlayerHandler.Get().PlayerList()[i].Scale = Fix.One;
                }
            }
            return;
        }
    }


    /// <summary>
    /// Steps both routine queues by the simulation delta, then starts sudden death when due and
    /// checks whether the round has ended.
    /// </summary>
    public override void UpdateSim(Fix SimDeltaTime)
    {
        levelAnimationRoutine.Update(SimDeltaTime);
        playerInitRoutine.Update(SimDeltaTime);
        
        if (gameOver)
        {
            timeSinceGameOver += SimDeltaTime;
        }
        else
        {
            timeSinceGameOver = Fix.Zero;
        }


     

        List<Player> playerList = PlayerHandler.Get().PlayerList();


        // Sudden death starts once per round, when simulation time since load passes
        // TimeBeforeSuddenDeath, 120 by default.
        if (!SuddenDeathInProgress && gameInProgress && Updater.SimTimeSinceLevelLoaded > TimeBeforeSuddenDeath)
        {
            ActivateSuddenDeath(true);
        }

        int alivePlayers = 0;
        for(int i = 0; i < playerList.Count; i++)
        {
            if(playerList[i].IsAlive)
            {
                alivePlayers++;
            }
        }


        if (gameInProgress)
        {
            // Single-player rounds end when that player is dead and count as a win for that
            // player's team; multiplayer rounds end when one team or no team is left.
            int TeamsAlive = PlayerHandler.Get().TeamsLeft();
            //if there's a single player and nobody is alive anymore, it's a potential solo mode, solo wins.
            if (PlayerHandler.Get().NumberOfPlayers() == 1 && alivePlayers == 0)
            {
                gameInProgress = false;
                WinGame(PlayerHandler.Get().PlayerList()[0].Team);
            }
            //if there's only one team alive and there's more then 1 player, one the team wins.
            else if (PlayerHandler.Get().NumberOfPlayers() > 1 && TeamsAlive == 1)
            {
                gameInProgress = false;
                for (int i = 0; i < playerList.Count; i++)
                {
                    // The first living player found supplies the winning team; the break stops
                    // WinGame from running twice.
                    if (playerList[i].IsAlive)
                    {
                        WinGame(playerList[i].Team);
                        break;
                    }
                }
            }
            //if there are more then one player and there are no teams alive, it's a tie
            else if (PlayerHandler.Get().NumberOfPlayers() > 1 && TeamsAlive == 0)
            {
                gameInProgress = false;
                DeclareGameUndecided(playerList);
            }
        }
    }

    /// <summary>
    /// Settles a round in which no team survived. Players with the latest TimestampWhenKilled, and
    /// everyone on their teams, become the winners; with kill times 100, 250 and 250, the two
    /// players at 250 and their teammates win.
    /// </summary>
    private void DeclareGameUndecided(List<Player> playerList)
    {
        AudioManager.Get()?.OnMatchEnded(true);

        gameInProgress = false;
        AchievementHandler.OnRoundEnded();

        ActivateSuddenDeath(false);

        // Starts at 0, so players whose timestamp is 0 or below can only match if nobody has a
        // later one.
        long timestamp = 0;
        for (int i = 0; i < playerList.Count; i++)
        {
            if (timestamp < playerList[i].TimestampWhenKilled)
            {
                timestamp = playerList[i].TimestampWhenKilled;
            }
        }

        for (int i = 0; i < playerList.Count; i++)
        {
            if (timestamp == playerList[i].TimestampWhenKilled)
            {
                playerList[i].IsMostRecentWinner = true;
            }
            else
            {
                playerList[i].IsMostRecentWinner = false;
            }
        }


        //if a player in a team has the same timestamp, they're probably the same team
        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].IsMostRecentWinner == true)
            {
                for (int j = 0; j < playerList.Count; j++)
                {
                    if (playerList[i].Team == playerList[j].Team)
                    {
                        playerList[j].IsMostRecentWinner = true;
                    }
                }
            }
        }

        //check for tie if not entire player count wins
        bool tie = true;
        for (int i = 0; i < playerList.Count; i++)
        {
            if (!playerList[i].IsMostRecentWinner)
            {
                tie = false;
            }
        }

        //if there is a tie and there are 4 players, award an achievement. 
        if (tie && PlayerHandler.Get().NumberOfPlayers() == 4)
        {
            AchievementHandler.TryAwardAchievement(AchievementHandler.AchievementEnum.HaveAGameEndInA4personDraw);
        }

        for (int i = 0; i < playerList.Count; i++)
        {
            if (playerList[i].IsMostRecentWinner == true)
            {
                playerList[i].WinAGame();
            }
        }

        AchievementHandler.CheckAchievementsOnWinRound();

        // Marks the round over and lets the deciding machine pick the next level before the winner
        // screen is queued.
        prepareNextlevel();
        if (!winnerTriangle)
        {
            winnerTriangleCanvas = WinnerTriangleCanvas.instance.gameObject;
            winnerTriangle = WinnerTriangleCanvas.instance.charStatsList.transform.parent.gameObject;
        }

        // The winner screen waits behind any step still queued in playerInitRoutine.
        playerInitRoutine.Delay(DelayBeforeNextLevelInput - 2);
        playerInitRoutine.Function(ActivateWinnerTriangle);

    }


    /// <summary>
    /// Switching on also records the start time and changes the music; switching off only clears
    /// the flag.
    /// </summary>
    private void ActivateSuddenDeath(bool activate)
    {
        SuddenDeathInProgress = activate;
        if (activate)
        {
            AudioManager.Get()?.suddenDeathMusicShift();
            SuddenDeathTimeStamp = Updater.SimTimeSinceLevelLoaded;
        }
    }

    private void prepareNextlevel()
    {
        gameInProgress = false;
        gameOver = true;
        // Only an offline game or the online lobby owner chooses the next level.
        if (!GameLobby.isOnlineGame || SteamManager.LocalPlayerIsLobbyOwner)
        {
            GameSession.RandomBagLevel();
        }

    }

    /// <summary>
    /// Freezes player time, marks the game paused and queues the grounds to animate out, then shows
    /// the winner screen.
    /// </summary>
    private void ActivateWinnerTriangle()
    {
        for (int i = 0; i < PlayerHandler.Get().PlayerList().Count; i++)
        {
            PlayerHandler.Get().PlayerList()[i].isProtectedFromTimeStop = false;
        }
        GameTime.PlayerTimeScale = Fix.Zero;
        GameIsPaused = true;
        levelAnimationRoutine.Function(AnimateOutLevel);

        // Turning both objects off before on means their enable logic runs again even if they were
        // already active.
        winnerTriangle.SetActive(false);
        winnerTriangleCanvas.SetActive(false);
        winnerTriangle.SetActive(true);
        winnerTriangleCanvas.SetActive(true);
    }

    /// <summary>
    /// Assumes the winner triangle has been looked up already; it is null before
    /// prepareWinnerTriangle or a round end sets it.
    /// </summary>
    public void DisableWinnerTriangleIfActive()
    {
        winnerTriangle.SetActive(false);
        winnerTriangleCanvas.SetActive(false);
    }

    /// <summary>
    /// Awards the round to every player on the given team after clearing all previous winner flags.
    /// </summary>
    private void WinGame(int team)
    {
        AudioManager.Get()?.OnMatchEnded(false);

        ActivateSuddenDeath(false);

        for (int i = 0; i < PlayerHandler.Get().PlayerList().Count; i++)
        {
            PlayerHandler.Get().PlayerList()[i].IsMostRecentWinner = false;
        }

        for (int i = 0; i < PlayerHandler.Get().PlayerList().Count; i++)
        {
            Player playerList = PlayerHandler.Get().PlayerList()[i];
            

            if(playerList.Team == team)
            {
                playerList.WinAGame();
            }
        }

        AchievementHandler.CheckAchievementsOnWinRound();
        AchievementHandler.OnRoundEnded();

        prepareNextlevel();
        
        if (!winnerTriangle)
        {
            winnerTriangleCanvas = WinnerTriangleCanvas.instance.gameObject;
            winnerTriangle = WinnerTriangleCanvas.instance.charStatsList.transform.parent.gameObject;
        }
        playerInitRoutine.Delay(DelayBeforeNextLevelInput - 2);
        playerInitRoutine.Function(ActivateWinnerTriangle);
    }

    /// <summary>
    /// Interpolates both axes with the in curve; see animateIn for how a component is computed.
    /// </summary>
    Vec2 animateVec2(Vec2 start, Vec2 end, Fix value)
    {
        Vec2 newVec = new Vec2();

        newVec.x = animateIn(start.x, end.x, value);
        newVec.y = animateIn(start.y, end.y, value);
        return newVec;
    }


    /// <summary>
    /// Same as animateVec2 but shaped by the out curve.
    /// </summary>
    Vec2 animateVec2_Out(Vec2 start, Vec2 end, Fix value)
    {
        Vec2 newVec = new Vec2();
        newVec.x = animateOut(start.x, end.x, value);
        newVec.y = animateOut(start.y, end.y, value);
        return newVec;
    }

    /// <summary>
    /// In the in-animation, the block's arrival sound plays once _t passes this value plus the
    /// block's random delay.
    /// </summary>
    public Fix blockAnimateInDelay_constantDelayFactor = 0;
    /// <summary>
    /// Same sound threshold for the out-animation, offset by 0.3 by default.
    /// </summary>
    public Fix blockAnimateOutDelay_constantDelayFactor = (Fix)0.3f;

    /// <summary>
    /// Curve-weighted blend of start and end: if the curve gives 0.25 at value, start 0 and end 8
    /// yield 8*0.25 + 0*0.75 = 2.
    /// </summary>
    Fix animateIn(Fix start, Fix end, Fix value)
    {
        Fix val = AnimateInOut.Evaluate(value);
        return end * val + start * (Fix.One - val);
    }
    Fix animateOut(Fix start, Fix end, Fix value)
    {
        Fix val = AnimateOut.Evaluate(value);
        return end * val + start * (Fix.One - val);
    }

    /// <summary>
    /// Shared progress clock for both ground animations, in units of LevelAnimationTime; reset
    /// before each animation starts.
    /// </summary>
    Fix _t;

    /// <summary>
    /// One flag per ground so each block's sound plays only once per animation.
    /// </summary>
    bool[] _playedArrivalSound;

    public AnimationCurveFixed AnimateInOut;
    public AnimationCurveFixed AnimateOut;
    public Fix LevelAnimationTime;
    /// <summary>
    /// _t begins here rather than at 0, so with no delay a block starts halfway along the in curve.
    /// </summary>
    public Fix startProgressOfAnimateInGrounds = (Fix)0.5f;
    /// <summary>
    /// Advances _t and places every ground at its curve point for _t minus its own delay; returns
    /// true while any ground's progress is still below 1. With LevelAnimationTime 2 and steps of
    /// 0.1, _t grows by 0.05 per step, and a ground with delay 0.3 finishes when _t reaches 1.3.
    /// </summary>
    bool AnimateInLoop(Fix dTime)
    {
        bool isEnd = true;
        _t += dTime / LevelAnimationTime;
        for (int i = 0; i < grounds.Length; i++)
        {
            if (grounds[i] == null || grounds[i].IsDestroyed)
            {
                // Missing grounds count as already sounded so they never trigger a sound later.
                _playedArrivalSound[i] = true;
                continue;
            }

            FixTransform fixTransform = grounds[i].GetComponent<FixTransform>();
            if (_t < Fix.One + randomDelay[i])
            {
                isEnd = false;
            }

            if (_t > blockAnimateInDelay_constantDelayFactor + randomDelay[i])
            {
                if (!_playedArrivalSound[i])
                {
                    AudioManager.Get()?.PlayPrefixWithInterrupts("easeInBlock");
                    _playedArrivalSound[i] = true;
                }
            }



            fixTransform.position = animateVec2(startPositions[i], targetPositions[i], _t - randomDelay[i]);
        }

        return !isEnd;
    }
    /// <summary>
    /// Same timing as AnimateInLoop, but moves each ground from its captured position back to its
    /// offscreen start using the out curve.
    /// </summary>
    bool AnimateOutLoop(Fix dTime)
    {
        bool isEnd = true;
        _t += dTime / LevelAnimationTime;
        for (int i = 0; i < grounds.Length; i++)
        {
            if (grounds[i] == null || grounds[i].IsDestroyed)
            {
                continue;
            }

            FixTransform fixTransform = grounds[i].GetComponent<FixTransform>();
            if (_t < Fix.One + randomDelay[i])
            {
                isEnd = false;
            }

            if (_t > blockAnimateOutDelay_constantDelayFactor + randomDelay[i])
            {
                if (!_playedArrivalSound[i])
                {
                    AudioManager.Get()?.PlayPrefixWithInterrupts("easeInBlock");
                    _playedArrivalSound[i] = true;
                }
            }

            fixTransform.position = animateVec2_Out(targetPositions[i], startPositions[i], _t - randomDelay[i]);
        }

        return !isEnd;
    }

    /// <summary>
    /// Queues a short pause, the in-animation loop, and a final step that hands the grounds back to
    /// physics at their resting positions.
    /// </summary>
    private void StartAnimateInLevelRoutine()
    {
        levelAnimationRoutine.Delay(0.1f);
        _playedArrivalSound = new bool[grounds.Length];
        // Progress and sound flags are reset here, when the routine is queued, not when the loop
        // begins running.
        _t = startProgressOfAnimateInGrounds;
        levelAnimationRoutine.WhileLoop(AnimateInLoop);

        levelAnimationRoutine.Function(() =>
        {
            for (int i = 0; i < grounds.Length; i++)
            {
                if (grounds[i] == null || grounds[i].IsDestroyed)
                {
                    continue;
                }
                AnimateVelocity animatePosition = grounds[i].ThisGameObject().GetComponent<AnimateVelocity>();
                bool homeIsMovable = animatePosition.HomeIsMovable;
                // HomeIsMovable is forced true around the HomePosition write and then set back, so
                // the ground's own setting is unchanged afterwards.
                animatePosition.HomeIsMovable = true;
                animatePosition.HomePosition = targetPositions[i];
                animatePosition.HomeIsMovable = homeIsMovable;
                animatePosition.enabled = true;
                grounds[i].GetComponent<DPhysicsRoundedRect>().enabled = true;
                // Bounds are recomputed since the block moved while its collider was disabled.
                grounds[i].UpdateBounds();
            }
        });
    }
    /// <summary>
    /// Stops the camera and the grounds' AnimateVelocity, then records where each ground is now so
    /// the out-animation starts from that spot.
    /// </summary>
    private void AnimateOutLevel()
    {

        FindObjectOfType<PlayerAverageCamera>().enabled = false;

        for (int i = 0; i < grounds.Length; i++)
        {
            if (grounds[i] == null || grounds[i].IsDestroyed)
            {
                continue;
            }
            AnimateVelocity velocityComp = grounds[i].ThisGameObject().GetComponent<AnimateVelocity>();
            if (velocityComp != null)
            {
                velocityComp.enabled = false;
            }
        }

        for (int i = 0; i < startPositions.Length; i++)
        {
            if (grounds[i] == null || grounds[i].IsDestroyed)
            {
                continue;
            }
            // targetPositions is overwritten here, so after this call it holds the last positions
            // rather than the level's original layout.
            targetPositions[i] = grounds[i].GetComponent<FixTransform>().position;
        }

        for (int i = 0; i < _playedArrivalSound.Length; i++)
        {
            _playedArrivalSound[i] = false;
        }
        _t = startProgressOfAnimateInGrounds;
        levelAnimationRoutine.WhileLoop(AnimateOutLoop);


    }

    /// <summary>
    /// Draws each team slot and the two teammate offsets used by SpawnPlayers: slot minus (s, s/2)
    /// for the second player and slot plus (s, -s/2) for the third.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vec2 vectSpawnSpacingForDrawings = new Vec2(teammateSpawnSpacing, teammateSpawnSpacing * 0.5);
        DrawCross(teamSpawns[0] - vectSpawnSpacingForDrawings, Color.blue);
        DrawCross(teamSpawns[1] - vectSpawnSpacingForDrawings, Color.red);
        DrawCross(teamSpawns[2] - vectSpawnSpacingForDrawings, Color.green);
        DrawCross(teamSpawns[3] - vectSpawnSpacingForDrawings, Color.magenta);

        vectSpawnSpacingForDrawings.y = -vectSpawnSpacingForDrawings.y;
        DrawCross(teamSpawns[0] + vectSpawnSpacingForDrawings, Color.blue);
        DrawCross(teamSpawns[1] + vectSpawnSpacingForDrawings, Color.red);
        DrawCross(teamSpawns[2] + vectSpawnSpacingForDrawings, Color.green);
        DrawCross(teamSpawns[3] + vectSpawnSpacingForDrawings, Color.magenta);


        DrawCross(teamSpawns[0], Color.blue);
        DrawCross(teamSpawns[1], Color.red);
        DrawCross(teamSpawns[2], Color.green);
        DrawCross(teamSpawns[3], Color.magenta);

    }
    /// <summary>
    /// Draws a two-unit plus sign centred on the position; the Vec2 is converted to a Unity Vector2
    /// for drawing.
    /// </summary>
    void DrawCross(Vec2 fpos, Color col)
    {
        float size = 1;

        Vector2 pos = fpos;
        Vector2 spawnLeft = new Vector2(pos.x - size, pos.y);
        Vector2 spawnRight = new Vector2(pos.x + size, pos.y);
        Debug.DrawLine(spawnLeft, spawnRight, col);

        Vector2 spawnUp = new Vector2(pos.x, pos.y - size);
        Vector2 spawnDown = new Vector2(pos.x, pos.y + size);
        Debug.DrawLine(spawnUp, spawnDown, col);
    }
}
