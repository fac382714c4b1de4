/*
 * Runs a lockstep online match. Each frame it reads peers' packets into per-client queues and
 * merges them with the local player's own sent inputs into per-tick four-player input quads. It
 * then advances the fixed-step simulation by one quad per tick. A delay buffer gives remote inputs
 * time to arrive: once every peer completes the sync handshake it is filled with empty quads, and
 * when it runs dry the simulation halts, the last packet is resent, and a silent peer is
 * eventually dropped. Init must run before Update does any work, and ReadPacket feeds the queues
 * that ProcessNetworkPackets drains; the same tick path records replays, and separate paths save
 * them to numbered files or play them back.
 */
using BoplFixedMath;
using Steamworks;
using Steamworks.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

/// <summary>
/// Keeps static replay numbering and disconnect details that outlive any single match; only the
/// first instance loaded is marked DontDestroyOnLoad.
/// </summary>
public class Host : MonoBehaviour
{
    [HideInInspector]
    public uint inputPacketsSent = 0;

    /// <summary>
    /// Ticks between sampling a local input and simulating it; static so CurrentDelayBufferSize can
    /// report it, and moved one step at a time toward targetDelayBufferSize when
    /// AdaptiveInputDelayBuffer is on.
    /// </summary>
    static int delayBufferSize = 8;
    public bool AdaptiveInputDelayBuffer = true;
    /// <summary>
    /// Set from Init's checkForDesyncs; when true, each simulated tick's checksum is routed to
    /// player 1 for comparison.
    /// </summary>
    bool broadcastChecksums = false;

    public const int MaxInputDelayBufferSize = 32;
    public const int MinInputDelayBufferSize = 1;

    private static Host host;
    public const int maxReplays = 1000;

    public static bool recordReplay = true;
    [HideInInspector]
    public byte[] EncodedStartRequest;
    /// <summary>
    /// Local inputs with the newest at index 0; each send shifts every entry one slot, the array is
    /// handed to the encoder for every outgoing packet, and CurrentInputAsPacket replays its
    /// joystick bytes to predict the cursor.
    /// </summary>
    TimedInputPacket[] inputHistory = new TimedInputPacket[MaxInputDelayBufferSize];

    /// <summary>
    /// Remote peers; the local player's input comes from sentPacketHistory instead of this list.
    /// </summary>
    List<Client> clients;

    public const int listenPort = 11000;

    /// <summary>
    /// Highest replay number on disk after PrepareReplaySaving; SaveReplay increments it before
    /// naming the next file.
    /// </summary>
    public static int replaysSaved = 0;
    /// <summary>
    /// Counts levels other than build indices 0 and 1 loaded during editor replay playback;
    /// OnLevelWasLoaded quits on the second one.
    /// </summary>
    public static int replayLevelsLoaded = 0;
    public static string replayPath = null;

    /// <summary>
    /// Filled with a peer's name and player id when it leaves the connected list or is dropped for
    /// silence, just before the game is left.
    /// </summary>
    public static string disconnectedPlayerName = null;
    public static int disconnectedPlayerId = -1;

    /// <summary>
    /// Static so only the first Host ever loaded marks itself and the debug text as
    /// DontDestroyOnLoad.
    /// </summary>
    static bool isLoaded = false;
    public int ExtraInputDelayVariation = 0;

    private int localPlayerId = 1;
    /// <summary>
    /// Quads decoded from a replay file, consumed one per tick by PlayReplayUpdate.
    /// </summary>
    System.Collections.Generic.Queue<InputPacketQuad> replay;

    public bool PlayReplayInEditor = false;
    public uint replayToPlay = 0;

    [HideInInspector]
    public bool hasBeenInitialized = false;

    [SerializeField]
    PlayerColors playerColors;

    [Range(0, 1f)]
    public float packetLoss = 0;

    byte[] dataBufferWASD = null;
    byte[] dataBufferNoWASD = null;
    byte[] dataBufferAck = null;
    public static int PingMeasurmentsRate = 4;
    byte[] lastSentPacketData = null;

    public TextMeshPro DebugTextRenderer;

    /// <summary>
    /// Scratch arrays passed by ref to the NetworkTools readers and encoders so byte conversions
    /// reuse the same buffers for every packet.
    /// </summary>
    byte[] uintConversionArray = new byte[4];

    byte[] ulongConversionArray = new byte[8];

    byte[] uintConversionHelperArray = new byte[4];

    /// <summary>
    /// Local inputs in send order, waiting to be paired with the matching remote inputs;
    /// ProcessNetworkPackets dequeues one for each quad it builds.
    /// </summary>
    Queue<InputPacket> sentPacketHistory = new Queue<InputPacket>(64);

    /// <summary>
    /// Quads ready to simulate, one per tick; its length is how far input sampling runs ahead of
    /// the simulation.
    /// </summary>
    Queue<InputPacketQuad> InputBuffer = new Queue<InputPacketQuad>();
    bool allClientsSynced = false;
    /// <summary>
    /// Quads built since Init, so ProcessNetworkPackets only builds the ones newly made complete.
    /// </summary>
    int UpdatesPlacedInDelayBuffer = 0;
    /// <summary>
    /// Seconds of simulation time owed since sync; a tick runs whenever it exceeds SimulationTicks
    /// times the fixed step by at least one step.
    /// </summary>
    float timePassed = 0;

    const int maxUpdatesPerFrame = 4;

    const float minimumBroadcastTimeBetweenPackets = 1f / 60f;
    /// <summary>
    /// Halt handling: resend every 1/62 s normally, every 1/4 s once the laggiest peer has been
    /// silent for over 0.53333 s, and disconnect after 10 s of silence.
    /// </summary>
    const float minimumRebroadcastTime = 1f / 62f;
    float timeSpentHalted = 0f;
    float lastRebroadcastTime = 0;
    const float congestionModeTimeStep = 1f / 4f;
    const float timeHaltedBeforeCongestionMode = 0.53333f;
    const float timeHaltedBeforeDisconnect = 10f;

    /// <summary>
    /// Starts large so the first handshake broadcast is not delayed.
    /// </summary>
    float timeSinceLastBroadcast = 10000f;

    /// <summary>
    /// Level number stamped into outgoing packets; input packets carrying a different level are
    /// discarded on arrival.
    /// </summary>
    public static byte level = 0;

    /// <summary>
    /// Quads applied this match, in tick order; SaveReplay writes them out and clears the list.
    /// </summary>
    List<InputPacketQuad> inputRecording = new List<InputPacketQuad>(10 * 60 * 30);
    bool TEMP_PAUSEMUSIC = true;

    /// <summary>
    /// The quad simulated on the previous tick; its players' targetDelayBufferSize values drive the
    /// adaptive buffer.
    /// </summary>
    InputPacketQuad previousInputQuad = new InputPacketQuad();
    /// <summary>
    /// how many steps we are away from smoothly catching up
    /// </summary>
    public float catchupWindow = 1 / 120f;
    /// <summary>
    /// Recent differences between player one's reported time and local timePassed, averaged so a
    /// single noisy report does not trigger a correction.
    /// </summary>
    RingBufferSimple<float> timePassedDeltas = new RingBufferSimple<float>(100);

    int targetDelayBufferSize;

    /// <summary>
    /// Ticks since Init, used as the sequence number of checksum packets.
    /// </summary>
    uint simulationTicksPassed = 0;

    /// <summary>
    /// Offline games report zero, which turns off cursor prediction in CurrentInputAsPacket.
    /// </summary>
    public static int CurrentDelayBufferSize
    {
        get
        {
            if (!GameLobby.isOnlineGame)
                return 0;
            return delayBufferSize;
        }
    }

    private void OnApplicationQuit()
    {

    }

    /// <summary>
    /// Pairs a replay file with the number parsed from its name, for sorting.
    /// </summary>
    struct ReplayFile
    {
        public int number;
        public FileInfo info;
    }

    /// <summary>
    /// Parses each file name up to its last dot as an integer and sorts ascending by that number,
    /// so the last element has the highest number. A non-numeric name throws, and a name with no
    /// dot makes Substring throw; PrepareReplaySaving catches both and turns recording off.
    /// </summary>
    static ReplayFile[] FindReplayFiles(FileInfo[] files)
    {
        ReplayFile[] asNumbers = new ReplayFile[files.Length];
        for (int i = 0; i < asNumbers.Length; i++)
        {
            int ignoreRepIndex = files[i].Name.LastIndexOf('.');
            string nameWithoutRep = files[i].Name.Substring(0, ignoreRepIndex);
            int number = 0;
            if (int.TryParse(nameWithoutRep, out number))
            {
                asNumbers[i].info = files[i];
                asNumbers[i].number = number;
            }
            else
                throw new Exception("replay of strange name in replays folder \"" + files[i].Name + "\" all replays need to be named a NUMBER.rep. ");

        }
        // Returns -1, 0 or 1 as an ascending comparison: 3 against 7 gives -1, so 3 sorts first.
        System.Array.Sort(asNumbers, (x, y) => x.number >= y.number ? (x.number <= y.number ? 0 : 1) : -1);
        return asNumbers;
    }

    /// <summary>
    /// Creates the replays folder if needed, resumes numbering from the highest existing number,
    /// and trims the folder to maxReplays by deleting the lowest-numbered files. Any failure
    /// disables recording rather than propagating.
    /// </summary>
    public static void PrepareReplaySaving()
    {
        try
        {
            replaysSaved = 0;

            FileInfo[] replayFiles = Directory.CreateDirectory(Application.persistentDataPath + "/replays").GetFiles();
            var replays = FindReplayFiles(replayFiles);
            if (replays.Length != 0)
                replaysSaved = replays[replays.Length - 1].number;
            else
                replaysSaved = 0;

            //delete old replays
            if (replayFiles.Length > maxReplays)
            {
                // With 1003 files the three lowest-numbered replays are deleted, since replays is
                // sorted ascending and its front holds the lowest numbers.
                int deleteCount = replayFiles.Length - maxReplays;
                for (int i = 0; i < deleteCount; i++)
                {
                    replays[i].info?.Delete();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to initialize replays. turning off replay function " + e.Message);
            recordReplay = false;
        }

    }

    public void RecordReplayFrame(InputPacketQuad quadToSave)
    {
        inputRecording.Add(quadToSave);
    }

    /// <summary>
    /// Marks the game stopped, then writes the recording as the next numbered file, e.g. 42.rep
    /// after 41. Nothing is written without a Steam manager or recorded quads, but the recording is
    /// cleared either way.
    /// </summary>
    public void SaveReplay()
    {
        Updater.gameHasStopped = true;
        if (recordReplay && inputRecording.Count > 0 && SteamManager.instance != null)
        {
            string savedReplaysPath = Application.persistentDataPath + "/replays/";
            replaysSaved++;
            var serializedReplay = NetworkTools.SerializeReplay_compressed(inputRecording, EncodedStartRequest);
            string savedFile = savedReplaysPath + replaysSaved.ToString() + ".rep";
            File.WriteAllBytes(savedReplaysPath + replaysSaved.ToString() + ".rep", serializedReplay);
            Debug.Log("saved replay " + savedFile);
        }
        inputRecording.Clear();
    }

    private void Start()
    {
        // Playback uses the ability count stored in the replay's start parameters so the
        // simulation matches the recording.
        if (PlayReplayInEditor)
            Settings.Get().NumberOfAbilities = SteamManager.startParameters.nrOfAbilites;
    }

    /// <summary>
    /// In editor replay mode only one gameplay level plays: build indices 0 and 1 are ignored, the
    /// first other level is counted, and the next one quits the application.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        if (PlayReplayInEditor)
        {
            if (level != 0 && level != 1)
            {
                if (replayLevelsLoaded > 0)
                {
                    Application.Quit();
                    return;
                }
                print("loaded level " + level.ToString());
                replayLevelsLoaded++;
            }
        }
    }

    private void Awake()
    {
        // A command-line argument ending in .rep that names an existing file switches to the
        // Replay scene; missing files are logged and skipped. Awake returns after the first
        // existing one, before DontDestroyOnLoad runs.
        if (!PlayReplayInEditor)
        {
            var commands = System.Environment.GetCommandLineArgs();
            bool foundReplayArg = false;
            for (int i = 0; i < commands.Length; i++)
            {
                if (commands[i].EndsWith(".rep"))
                {
                    if (File.Exists(commands[i]))
                    {
                        foundReplayArg = true;
                        replayPath = commands[i];
                        UnityEngine.Debug.Log("found a valid .rep argument: " + commands[i]);
                    }
                    else
                    {
                        UnityEngine.Debug.Log("found .rep argument, but can't find the file: " + commands[i]);
                        continue;
                    }
                    if (foundReplayArg)
                    {
                        SceneManager.LoadScene("Replay");
                    }
                    return;
                }
            }
        }
        // Editor replay: decode the file into quads and start parameters, disable recording, and
        // create nrOfPlayers - 1 client objects so the remote count matches, e.g. two for a
        // three-player replay.
        if (PlayReplayInEditor)
        {
            recordReplay = false;
            if (replayPath != null)
            {
                StartRequestPacket request;
                replay = NetworkTools.ReadCompressedReplay(File.ReadAllBytes(replayPath), out request);

                SteamManager.startParameters = request;
                GameLobby.isPlayingAReplay = true;

                clients = new List<Client>();
                for (int i = 0; i < request.nrOfPlayers - 1; i++)
                {
                    clients.Add(new Client(1, new SteamConnection()));
                }
            }
        }

        if (!isLoaded)
        {
            DontDestroyOnLoad(this);
            DontDestroyOnLoad(DebugTextRenderer);
            isLoaded = true;
        }
    }

    /// <summary>
    /// Samples the host player's raw buttons and stick into a packet stamped with the given
    /// sequence number. Online with a delay, a keyboard-and-mouse player on a platform transform
    /// gets the stick replaced by an aim direction, because the cursor will have moved by the time
    /// the delayed input is simulated.
    /// </summary>
    public static InputPacket CurrentInputAsPacket(int hostPlayerId, uint inputPacketsSent, TimedInputPacket[] inputHistory)
    {
        Player hostPlayer = PlayerHandler.Get().GetPlayer(hostPlayerId);
        Player.InputProfile rawInput = hostPlayer.GetRawInputProfile();

        InputPacket packet = new InputPacket
        {
            seqNumber = inputPacketsSent,
            joystickAngle = rawInput.joystickAngleByte,
            jump = rawInput.jumpButton_IS_DOWN,
            ab1 = rawInput.firstAbilityButton_IS_DOWN,
            ab2 = rawInput.secondAbilityButton_IS_DOWN,
            ab3 = rawInput.thirdAbilityButton_IS_DOWN,
            select = rawInput.selectButton_IS_DOWN,
            start = rawInput.startButton_IS_DOWN,
            w = rawInput.w_IS_DOWN,
            a = rawInput.a_IS_DOWN,
            s = rawInput.s_IS_DOWN,
            d = rawInput.d_IS_DOWN,
        };

        int currentDelay = CurrentDelayBufferSize;
        if (hostPlayer.InPlatformTransform && hostPlayer.UsesKeyboardAndMouse && currentDelay != 0)
        {
            //predict where the cursor ends up once the buffered inputs have been applied
            Vec2 estimatedCursor = hostPlayer.CustomAimAbilityPosition;
            // Replay the buffered joystick directions, from index currentDelay (at most the
            // history's last entry) down to 0, to estimate where the cursor will be when this input
            // is applied. The aim is then taken from that estimated position.
            for (int i = Math.Min(currentDelay, inputHistory.Length - 1); i >= 0; i--)
            {
                Vec2 bufferedDirection = Player.InputProfile.inputVectorFromByte(inputHistory[i].input.joystickAngle);
                estimatedCursor = PlatformTransform.EstimateCursorPosition(estimatedCursor, bufferedDirection);
            }
            Vector2 cursorPosition = (Vector2)estimatedCursor;
            Vector2 aimDirection = hostPlayer.mouseWorldPos - cursorPosition;
            // Aim closer than sqrt(0.2), about 0.45 units, to the predicted cursor becomes a zero
            // direction rather than a normalized one.
            if (aimDirection.SqrMagnitude() < 0.2f)
                aimDirection = Vector2.zero;
            else
                aimDirection = aimDirection.normalized;
            packet.joystickAngle = Player.InputProfile.JoyStickAngleByteFromVector((Vec2)aimDirection);
        }
        return packet;
    }

    /// <summary>
    /// Picks the delay buffer size in ticks that covers the worst peer. Each peer's playout delay
    /// is its lag estimate plus StandardDeviationMultiple standard deviations; the maximum is
    /// converted at 16.667 ms per tick, extraDelayBuffer is added, and the result is clamped to
    /// 1..32 and truncated by the byte cast. Returns 0 while any peer has no ping yet.
    /// </summary>
    private byte TargetPlayoutDelay(uint seqNum)
    {
        double highestPlayoutDelay = -1;
        for (int i = 0; i < clients.Count; i++)
        {
            if (clients[i].ping < 0)
                return 0;
            double playoutDelay = clients[i].lagEstimateMillis + clients[i].lagstandardDeviation * StandardDeviationMultiple;
            if (playoutDelay > highestPlayoutDelay)
                highestPlayoutDelay = playoutDelay;
        }

        //one frame is 16.667 milliseconds
        byte target = (byte)Math.Min(Math.Max(MinInputDelayBufferSize, extraDelayBuffer + highestPlayoutDelay / 16.667), MaxInputDelayBufferSize);
        // Shrinking needs the delay to fall a further delayBufferDecreaseResistence of a tick. A
        // worst playout of 80 ms gives 2 + 4.8 = 6.8, so 6, but with the buffer at 7 the resisted
        // value 7.05 keeps the target at 7.
        if ((byte)delayBufferSize > target)
            target = (byte)Math.Min(Math.Max(MinInputDelayBufferSize, delayBufferDecreaseResistence + extraDelayBuffer + highestPlayoutDelay / 16.667), MaxInputDelayBufferSize);
        return target;
    }

    private void Update()
    {
        // Drops clients missing from Steam's connected list, iterating backwards so RemoveAt skips
        // nothing. Before the game scene an online disconnect abandons the whole lobby; in game
        // only that client goes, and losing the last one leaves the game.
        if (!PlayReplayInEditor && clients != null && clients.Count > 0)
        {
            for (int i = clients.Count - 1; i >= 0; i--)
            {
                bool stillConnected = false;
                for (int j = 0; j < SteamManager.instance.connectedPlayers.Count; j++)
                {
                    if (SteamManager.instance.connectedPlayers[j].id == clients[i].Id)
                    {
                        stillConnected = true;
                        break;
                    }
                }
                if (!stillConnected)
                {
                    disconnectedPlayerName = clients[i].steamConnection.steamName;
                    disconnectedPlayerId = clients[i].PlayerId;
                    if (SceneManager.GetActiveScene().buildIndex < (int)SceneIndex.Game && GameLobby.isOnlineGame)
                    {
                        clients.Clear();
                        Debug.Log("A client was disconnected, abandoning lobby");
                        GameSessionHandler.LeaveGame(true);
                        return;
                    }
                    else
                    {
                        clients.RemoveAt(i);
                    }
                }
            }
            if (clients.Count == 0)
            {
                GameSessionHandler.LeaveGame(false);
                return;
            }
        }
        if (PlayReplayInEditor)
        {
            // Once the Replay scene is active, starts the match from the replay's start parameters
            // and marks players whose stored id is nonzero as keyboard-and-mouse users.
            if (SceneManager.GetActiveScene().name == "Replay")
            {
                Init(clients: clients, localPlayerId: 1, currentLevel: SteamManager.startParameters.currentLevel, sizeOfDelayBuffer: 4, checkForDesyncs: false);
                CharacterSelectHandler_online.ForceStartGame(playerColors);

                List<Player> players = PlayerHandler.Get().PlayerList();
                for (int i = 0; i < players.Count; i++)
                {
                    if (players[i].Id == 1)
                        players[i].UsesKeyboardAndMouse = SteamManager.startParameters.p1_id != 0;
                    else if (players[i].Id == 2)
                        players[i].UsesKeyboardAndMouse = SteamManager.startParameters.p2_id != 0;
                    else if (players[i].Id == 3)
                        players[i].UsesKeyboardAndMouse = SteamManager.startParameters.p3_id != 0;
                    else if (players[i].Id == 4)
                        players[i].UsesKeyboardAndMouse = SteamManager.startParameters.p4_id != 0;
                }
                return;
            }
        }
        //test to rapidly go through all replays:
        if (GameLobby.isPlayingAReplay)
        {
            if (Keyboard.current != null && Keyboard.current.f10Key.wasPressedThisFrame || goToNextReplay)
            {
                goToNextReplay = false;
                GoToNextReplay();
                return; // new Init is run, dont run old packets, buggs
            }
        }

        if (!hasBeenInitialized)
            return;

        // Playback skips the network entirely and drives ticks from the decoded replay queue.
        if (replay != null && GameLobby.isPlayingAReplay)
        {
            PlayReplayUpdate();
            return;
        }

        ProcessNetworkPackets();

        //broadcast initializing ackpackets while we are waiting for clients acks
        if (!allClientsSynced)
        {
            // Before sync no input is consumed; the handshake packet is resent at most every 1/60
            // s until every client reports both sync acks.
            if (timeSinceLastBroadcast > minimumBroadcastTimeBetweenPackets)
            {
                BroadcastInputPacket();
                timeSinceLastBroadcast = 0f;
            }
            timeSinceLastBroadcast += Time.deltaTime;
            return;
        }

        // At most eight fixed steps are added per frame, so a long hitch cannot queue an unbounded
        // burst of ticks.
        float maxTimeStep = 8 * (float)GameTime.FixedTimeStep;
        timePassed += Mathf.Min(Time.deltaTime, maxTimeStep);

        bool usedForCatchupThisFrame = false;

        // If the local player and every client share one team, the game is sent back to ability
        // select; this check runs every synced frame.
        bool multipleTeamsDetected = false;
        int testTeam = PlayerHandler.Get().GetPlayer(localPlayerId).Team;

        //this opens a bug where if you play alone, you cant start matches after finishing one
        for (int i = 0; i < clients.Count; i++)
        {
            if (PlayerHandler.Get().GetPlayer(clients[i].PlayerId).Team != testTeam)
                multipleTeamsDetected = true;
        }
        if (!multipleTeamsDetected)
            SteamManager.ForceBacktoAbilitySelect();

        // Hosts other than player 1 align their clock to player one's: the target is player one's
        // reported timePassed plus the one-way lag estimate in seconds. If no client has PlayerId
        // 1, clients[0] is used.
        if (localPlayerId != 1 && clients.Count != 0)
        {
            Client playerOne = clients[0];
            for (int i = 0; i < clients.Count; i++)
            {
                if (clients[i].PlayerId == 1)
                {
                    playerOne = clients[i];
                    break;
                }
            }
            if (playerOne.newTimePassed)
            {
                float timePassedToCatchUp = playerOne.latestTimePassedReceived + (float)playerOne.lagEstimateMillis * 0.001f;

                playerOne.newTimePassed = false;
                // Example: a report of 10.00 s with 50 ms lag gives 10.05, and a local 10.02 adds
                // 0.03 to the ring. Only when the ring's average leaves ±catchupWindow (1/120 s)
                // is timePassed shifted, forward to run extra ticks or back to pause.
                float timedifFoundFirst = timePassedToCatchUp - timePassed;
                timePassedDeltas.Add(timedifFoundFirst);
                float timedif = EstimateTimePassedDelta();

                if (timedif > catchupWindow)
                {
                    UpdateTimePassed(timedif);
                    usedForCatchupThisFrame = true;

                    print("catching up on frame:" + Updater.SimulationTicks.ToString() + ", timeDiff: " + timedif.ToString());
                }
                else if (timedif < -catchupWindow)
                {
                    UpdateTimePassed(timedif);
                    usedForCatchupThisFrame = true;

                    print("slowing down on frame:" + Updater.SimulationTicks.ToString() + ", timeDiff: " + timedif.ToString());
                }
            }
        }

        // Runs one tick per whole step of owed time: with SimulationTicks n and timePassed at n +
        // 2.5 steps, two ticks run unless the buffer empties or a level loads.
        while ((timePassed - Updater.SimulationTicks * (double)GameTime.FixedTimeStep) >= (double)GameTime.FixedTimeStep)
        {
            // An empty buffer means some peer's input for the next tick has not arrived, so the
            // simulation halts for this frame.
            if (InputBuffer.Count == 0)
            {
                //we got unlucky and stalled one of the clients.
                if (allClientsSynced && clients.Count > 0)
                {
                    timeSpentHalted += Time.deltaTime;
                    float timeSinceLastRebroadcast = Time.unscaledTime - lastRebroadcastTime;

                    // The laggiest client is the one whose last input arrived earliest; its
                    // silence decides between fast resending, slow congestion-mode resending and
                    // disconnecting.
                    int laggiestPlayer = 0;
                    for (int i = 0; i < clients.Count; i++)
                    {
                        if (clients[i].inputReceivedTimeStamp < clients[laggiestPlayer].inputReceivedTimeStamp)
                            laggiestPlayer = i;
                    }

                    float timeSinceLatestPacketReceived = Time.unscaledTime - clients[laggiestPlayer].inputReceivedTimeStamp;
                    float timeToDisconnect = timeHaltedBeforeDisconnect;
                    if (timeSinceLatestPacketReceived > timeToDisconnect)
                    {
                        print("Disconnecting player " + clients[laggiestPlayer].PlayerId.ToString());
                        Debug.LogError("Disconnecting player " + clients[laggiestPlayer].PlayerId.ToString());
                        disconnectedPlayerName = clients[laggiestPlayer].steamConnection.steamName;
                        disconnectedPlayerId = clients[laggiestPlayer].PlayerId;
                        GameSessionHandler.LeaveGame(true);
                        return;
                    }

                    if (timeSinceLatestPacketReceived > timeHaltedBeforeCongestionMode)
                    {
                        if (timeSinceLastRebroadcast >= congestionModeTimeStep)
                        {
                            RebroadcastLastInputPacket();
                            lastRebroadcastTime = Time.unscaledTime;
                        }
                    }
                    else
                    {
                        if (timeSinceLastRebroadcast >= minimumRebroadcastTime)
                        {
                            RebroadcastLastInputPacket();
                            lastRebroadcastTime = Time.unscaledTime;
                        }
                    }
                }
                if (clients.Count > 0)
                    renderDebugText(usedForCatchupThisFrame);
                // Removes this frame's delta so the halt does not bank time to be caught up later;
                // the delta is uncapped, so after a frame longer than eight steps more is removed
                // than was added.
                timePassed -= Time.deltaTime;
                return;
            }
            timeSpentHalted = 0;
            // Each simulated tick consumes exactly one quad.
            InputPacketQuad newInput = InputBuffer.Dequeue();

            if (recordReplay)
                inputRecording.Add(newInput);

            // Each consumed quad is normally matched by one new local input sent, which keeps the
            // buffer length steady; the adaptive branch varies that count to resize the buffer.
            if (!AdaptiveInputDelayBuffer)
            {
                BroadcastInputPacket();
            }
            else
            {
                // The highest sequence number among the four slots decides when a new target is
                // adopted: every 32 packets.
                uint mostRecentPacket = newInput.p1.seqNumber > newInput.p2.seqNumber ? newInput.p1.seqNumber : newInput.p2.seqNumber;
                mostRecentPacket = mostRecentPacket > newInput.p3.seqNumber ? mostRecentPacket : newInput.p3.seqNumber;
                mostRecentPacket = mostRecentPacket > newInput.p4.seqNumber ? mostRecentPacket : newInput.p4.seqNumber;
                if (mostRecentPacket % 32 == 0)
                {
                    // The target becomes the largest value any player advertised in the previous
                    // quad; zero means nothing was advertised (a peer without a ping yet, or a
                    // default quad), and the old target is kept.
                    int temporaryTargetDelayBufferSize = Mathf.Max(Mathf.Max(Mathf.Max(
                        previousInputQuad.p1.targetDelayBufferSize,
                        previousInputQuad.p2.targetDelayBufferSize),
                        previousInputQuad.p3.targetDelayBufferSize),
                        previousInputQuad.p4.targetDelayBufferSize);

                    if (temporaryTargetDelayBufferSize > 0)
                        targetDelayBufferSize = temporaryTargetDelayBufferSize;
                }

                // Growing sends two local inputs while consuming one quad, so the buffer gains a
                // slot; shrinking sends none, so it loses one. Example: target 6 with buffer 5
                // gives buffer 6 and two packets this tick.
                if (targetDelayBufferSize > delayBufferSize)
                {
                    delayBufferSize++;
                    BroadcastInputPacket();//do lookahead early, adding two packets instead of only using one
                    BroadcastInputPacket();
                }
                else if (targetDelayBufferSize < delayBufferSize)
                {
                    delayBufferSize--;
                    //dont send a packet, we just need to empty the buffer a bit
                }
                else
                    BroadcastInputPacket();
            }

            // Consuming input restarts the rebroadcast timer, so a later halt waits a full
            // interval before resending.
            lastRebroadcastTime = Time.unscaledTime;

            // Each existing player's input for this tick is overwritten by its slot in the quad,
            // so every peer simulates the same inputs.
            Player p1 = PlayerHandler.Get().GetPlayer(1);
            Player p2 = PlayerHandler.Get().GetPlayer(2);
            Player p3 = PlayerHandler.Get().GetPlayer(3);
            Player p4 = PlayerHandler.Get().GetPlayer(4);

            if (p1 != null)
                p1.OverrideInputWithNetworkInput(newInput.p1);
            if (p2 != null)
                p2.OverrideInputWithNetworkInput(newInput.p2);
            if (p3 != null)
                p3.OverrideInputWithNetworkInput(newInput.p3);
            if (p4 != null)
                p4.OverrideInputWithNetworkInput(newInput.p4);
            previousInputQuad = newInput;
            // A simulation exception ends the game immediately instead of continuing the tick
            // loop.
            try
            {
                Updater.TickSimulation(GameTime.FixedTimeStep);
            }
            catch (Exception e)
            {
                Debug.LogError("Exception caught in simulation. loading next level as recovery: e = " + e);
                simulationTicksPassed++; // to ensure broadcasting happens if desync detection is on.
                GameSessionHandler.EndGameImmediately();
                return;
            }

            //checksum data corresponds directly to results from simulation ticks
            simulationTicksPassed++;
            // No checksums are sent while the game is paused.
            if (broadcastChecksums)
            {
                if (!GameSessionHandler.GameIsPaused)
                    SendChecksumToPlayer1(simulationTicksPassed);
            }

            // A level load during the tick ends this frame's loop, so the remaining owed steps do
            // not run against the new level in the same frame.
            if (Updater.LoadedALevelThisUpdate)
            {
                Updater.LoadedALevelThisUpdate = false;
                break;
            }
            continue;

        }
        if (clients.Count > 0)
            renderDebugText(usedForCatchupThisFrame);
    }

    /// <summary>
    /// Shows diagnostics for the first client only, plus every client's last reported timePassed.
    /// Loss assumes one ack per PingMeasurmentsRate packets sent: 95 acks at rate 4 after 400
    /// packets gives 1 - 380/400 = 0.05.
    /// </summary>
    private void renderDebugText(bool isCatchingUp)
    {
        double clientPlayout = clients[0].lagEstimateMillis + clients[0].lagstandardDeviation * StandardDeviationMultiple;
        float lossPercentage = Mathf.Clamp01(1 - clients[0].AckPacketsReceived * PingMeasurmentsRate / (float)inputPacketsSent);
        string text = "\n" +
        "CurrentFrame = " + Updater.SimulationTicks.ToString() + "\n" +
        "TimePassed= " + timePassed.ToString() + "\n" +
        "Ping = " + clients[0].ping.ToString() + "ms\n" +
        "DelayBufferSize= " + delayBufferSize.ToString() + "\n" +
        "TargetDelayBuffer= " + targetDelayBufferSize.ToString() + "\n" +
        "LagEstimate= " + clients[0].lagEstimateMillis.ToString() + "\n" +
        "Std = " + clients[0].lagstandardDeviation.ToString() + "\n" +
        "PlayoutDelay = " + clientPlayout.ToString() + "\n" +
        "PacketLoss= " + lossPercentage.ToString();

        for (int i = 0; i < clients.Count; i++)
        {
            text += "\n" +
        "TimePassed" + clients[i].PlayerId.ToString() + "= " + clients[i].latestTimePassedReceived.ToString();
        }

        if (isCatchingUp)
            text += "\nCatching up!";

        DebugTextRenderer.SetText(text);
    }

    /// <summary>
    /// Tuning for TargetPlayoutDelay: the lag standard deviations to cover, the ticks added on top,
    /// and the extra fraction of a tick the delay must drop before the buffer shrinks.
    /// </summary>
    public double StandardDeviationMultiple = 2f;
    public double extraDelayBuffer = 2f;
    public double delayBufferDecreaseResistence = 0.25;

    /// <summary>
    /// Artificial delay in milliseconds, passed with ExtraInputDelayVariation to every SendPacket
    /// call.
    /// </summary>
    public int ExtraInputDelayMillis = 30;

    /// <summary>
    /// Averages the ring of time differences by summing every slot of its backing array and
    /// dividing by its Length.
    /// </summary>
    public float EstimateTimePassedDelta()
    {
        float timepassedSum = 0;
        for (int i = 0; i < timePassedDeltas.array.Length; i++)
        {
            timepassedSum += timePassedDeltas.array[i];
        }
        return timepassedSum / timePassedDeltas.Length;
    }

    /// <summary>
    /// Applies a correction and subtracts it from every stored difference, so past measurements
    /// reflect the shifted clock and the same gap is not corrected twice.
    /// </summary>
    private void UpdateTimePassed(float delta)
    {
        timePassed += delta;
        for (int i = 0; i < timePassedDeltas.array.Length; i++)
        {
            timePassedDeltas.array[i] -= delta;
        }
    }

    /// <summary>
    /// Sorts the replays folder by creation time, finds the current replayPath and moves to the
    /// next file, wrapping to the first after the last; with three files, the third leads back to
    /// the first. An empty folder or an unreadable file quits the application. The chosen replay
    /// then starts like the editor replay path, with the level-load hooks around Init.
    /// </summary>
    private void GoToNextReplay()
    {
        replayLevelsLoaded = 0;
        FileInfo[] replayFiles = Directory.CreateDirectory(Application.persistentDataPath + "/replays").GetFiles();
        Array.Sort(replayFiles, (System.Comparison<FileInfo>)((FileInfo x, FileInfo y) =>
        {
            return x.CreationTime.CompareTo(y.CreationTime);
        }));

        int currentIndex = -1;
        // FileInfo.FullName is a full path in the platform's form, so the path is converted before
        // comparing.
        var replayPathWindows = Path.GetFullPath(replayPath);
        for (int i = 0; i < replayFiles.Length; i++)
        {
            if (replayFiles[i].FullName == replayPathWindows)
                currentIndex = i;
        }
        int nextIndex = (currentIndex + 1) % (Mathf.Max(replayFiles.Length, 1));
        if (nextIndex >= replayFiles.Length)
        {
            Application.Quit();
            return;
        }

        replayPath = replayFiles[nextIndex].FullName;
        recordReplay = false;

        if (replayPath != null)
        {
            StartRequestPacket request;
            try
            {
                replay = NetworkTools.ReadCompressedReplay(File.ReadAllBytes(replayPath), out request);

                print("Loaded replay: " + replayFiles[nextIndex].Name);
            }
            catch (Exception e)
            {
                Debug.LogError("could not load next replay: " + replayFiles[nextIndex].Name + "file possibly corrupted " + e.Message);
                Application.Quit();
                return;
            }

            SteamManager.startParameters = request;
            GameLobby.isPlayingAReplay = true;
            clients = new List<Client>();
            for (int i = 0; i < request.nrOfPlayers - 1; i++)
            {
                clients.Add(new Client(1, new SteamConnection()));
            }
        }

        Updater.PreLevelLoad();
        Init(clients, 1, SteamManager.startParameters.currentLevel);
        CharacterSelectHandler_online.ForceStartGame(playerColors);
        Updater.PostLevelLoad();
        List<Player> players = PlayerHandler.Get().PlayerList();
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].Id == 1)
                players[i].UsesKeyboardAndMouse = SteamManager.startParameters.p1_id != 0;
            else if (players[i].Id == 2)
                players[i].UsesKeyboardAndMouse = SteamManager.startParameters.p2_id != 0;
            else if (players[i].Id == 3)
                players[i].UsesKeyboardAndMouse = SteamManager.startParameters.p3_id != 0;
            else if (players[i].Id == 4)
                players[i].UsesKeyboardAndMouse = SteamManager.startParameters.p4_id != 0;
        }
    }

    /// <summary>
    /// Dispatches an incoming packet by size: 6 bytes is an ack, 83 or 67 an input update (83
    /// carries keyboard-and-mouse input), and 14 a checksum. The first byte is the sender's player
    /// id, and packets from ids not among the clients are dropped.
    /// </summary>
    public void ReadPacket(byte[] bytes, int size)
    {
        int clientSendingId = -1;

        if (bytes != null && size >= 1)
        {
            byte sentPlayerId = bytes[0];
            for (int i = 0; i < clients.Count; i++)
            {
                if (clients[i].PlayerId == sentPlayerId)
                {
                    clientSendingId = i;
                    break;
                }
            }
            if (clientSendingId < 0 || clientSendingId >= clients.Count)
            {
                return;//random packages sometimes arrive from unknown sources
            }
        }


        if (size == 6)
        {
            var isAck = NetworkTools.ReadAck(bytes, ref uintConversionArray);

            // The arrival time in UTC ticks is queued with the ack's sequence number and level for
            // the client to process.
            long arrivalTime = DateTime.UtcNow.Ticks;
            clients[clientSendingId].receivedAckQueue.Enqueue(new TimedAck
            {
                seqNumber = isAck.seqNumber,
                TimeOfArrivalTicks = arrivalTime,
                level = isAck.level,
            });
        }
        else if (size == 83 || size == 67)
        {
            var inputLevel = NetworkTools.ReadInputPacketUpdateLevel(bytes);
            if (inputLevel != level) // we have just got this packet as a delayed packet from a previous level, discard.
                return;
            uint sequenceNumber = NetworkTools.ReadInputPacketUpdateSeqNum(bytes, ref uintConversionArray);
            // Only sequence numbers with seq % PingMeasurmentsRate == 1 are acked, e.g. 1, 5 and 9
            // at rate 4, and only when newer than what this client has already received, so
            // duplicate or stale packets get no ack.
            if ((sequenceNumber % (uint)PingMeasurmentsRate == 1) && sequenceNumber > clients[clientSendingId].InputPacketsReceived)
            {
                NetworkTools.EncodeAckForNetwork(ref dataBufferAck, new Ack { seqNumber = sequenceNumber, playerId = (byte)localPlayerId, level = level });
                clients[clientSendingId].SendPacket(dataBufferAck, ExtraInputDelayMillis, ExtraInputDelayVariation, SendType.NoNagle);
            }

            bool usesWASD = size == 83;

            var packetUpdate = NetworkTools.ReadInputPacketUpdate(bytes, size, ref uintConversionArray);

            // The packet size also tells whether that peer plays with keyboard and mouse.
            if (PlayerHandler.Get() != null)
                PlayerHandler.Get().GetPlayer(clients[clientSendingId].PlayerId).UsesKeyboardAndMouse = usesWASD;

            // Queued for the client's own ProcessNetworkPackets, which Host.ProcessNetworkPackets
            // calls each frame.
            clients[clientSendingId].receivedPackets.Enqueue(packetUpdate);
        }
        else if (size == 14)
        {
            var sendersChecksumPacket = NetworkTools.ReadChecksum(ref bytes, ref ulongConversionArray, ref uintConversionArray);
            clients[clientSendingId].checksumPacketQueue.Enqueue(sendersChecksumPacket);
        }
    }

    /// <summary>
    /// Makes Update return before any network or simulation work until Init runs again.
    /// </summary>
    public void DeInit()
    {
        hasBeenInitialized = false;
    }

    public void ClearClients()
    {
        clients.Clear();
    }

    /// <summary>
    /// Restarts networking for the current level with fresh Client objects copied from the old
    /// ones, keeping the local id, the start parameters' frame buffer size and the desync setting.
    /// </summary>
    public void ReInit()
    {
        List<Client> clientsNew = new List<Client>();
        for (int i = 0; i < clients.Count; i++)
        {
            clientsNew.Add(new Client(clients[i]));
        }
        Init(clientsNew, localPlayerId: localPlayerId, currentLevel: GameSession.CurrentLevel(), sizeOfDelayBuffer: SteamManager.startParameters.frameBufferSize, checkForDesyncs: SteamManager.instance.checkForDesyncs);
    }

    /// <summary>
    /// Resets all per-match networking state. Afterwards the host sends handshake packets until
    /// every client is synced, then primes the buffer with sizeOfDelayBuffer empty quads. Frame
    /// rate is pinned at 60 with vsync off.
    /// </summary>
    public void Init(List<Client> clients, int localPlayerId, byte currentLevel, int sizeOfDelayBuffer = 4, bool checkForDesyncs = false)
    {
        level = currentLevel;
        hasBeenInitialized = true;
        Application.targetFrameRate = 60;
        QualitySettings.vSyncCount = 0;
        InputBuffer.Clear();

        inputHistory = new TimedInputPacket[MaxInputDelayBufferSize];

        sentPacketHistory.Clear();
        lastRebroadcastTime = Time.unscaledTime;
        previousInputQuad = new InputPacketQuad();

        simulationTicksPassed = 0;
        timePassed = 0;
        timeSpentHalted = 0;
        UpdatesPlacedInDelayBuffer = 0;
        allClientsSynced = false;
        inputPacketsSent = 0;

        Updater.ReInit();

        this.clients = clients;
        this.localPlayerId = localPlayerId;
        Host.delayBufferSize = sizeOfDelayBuffer;
        broadcastChecksums = checkForDesyncs;

        if (recordReplay)
            inputRecording.Clear();

        // Editor replay playback stops here, before the per-client timers and send buffers are set
        // up.
        if (PlayReplayInEditor)
            return;

        for (int i = 0; i < clients.Count; i++)
        {
            // Restarts each client's silence timer so the 10 s disconnect counts from Init, not
            // from the previous match.
            clients[i].inputReceivedTimeStamp = Time.unscaledTime;
        }

        targetDelayBufferSize = delayBufferSize;

        // Sizes match the lengths ReadPacket recognises: 83 with keyboard-and-mouse input, 67
        // without, and 6 for acks.
        dataBufferWASD = new byte[83];
        dataBufferNoWASD = new byte[67];
        dataBufferAck = new byte[6];
    }


    void UpdateLocalInputHistory()
    {
        // Samples the next local input, then shifts inputHistory so index 0 is free and the oldest
        // of the 32 entries falls off. The shift copies all 31 slots on every call, whatever the
        // current buffer size. The input is stamped with the advertised target delay and queued
        // for pairing into quads.
        var currentInputPacket = CurrentInputAsPacket(localPlayerId, inputPacketsSent, inputHistory);
        //extremely simple shift register approach. Quite bad with higher delaybuffers <-, 
        for (int i = Host.MaxInputDelayBufferSize - 1; i > 0; i--)
        {
            inputHistory[i] = inputHistory[i - 1];
        }

        if (AdaptiveInputDelayBuffer)
        {
            // A fresh target is computed on every 32nd sequence number and copied from the
            // previous packet otherwise, so all packets in a block of 32 advertise the same value.
            if (inputPacketsSent % 32 == 0)
            {
                //everyone needs to have all player heuristic data: 
                currentInputPacket.targetDelayBufferSize = TargetPlayoutDelay(inputPacketsSent);
            }
            else
            {
                currentInputPacket.targetDelayBufferSize = inputHistory[0].input.targetDelayBufferSize;
            }
        }

        inputHistory[0] =
            new TimedInputPacket
            {
                input = currentInputPacket,
                TimeSentTicks = DateTime.UtcNow.Ticks,
            };

        sentPacketHistory.Enqueue(currentInputPacket);
    }

    /// <summary>
    /// Before sync this resends the current history without creating input; after sync each call
    /// creates exactly one new local input, which the tick loop relies on to control the buffer
    /// size. packetLoss drops sends at random to simulate loss, and lastSentPacketData keeps the
    /// buffer for rebroadcasts.
    /// </summary>
    void BroadcastInputPacket()
    {
        bool usesAwsd = PlayerHandler.Get().GetPlayer(localPlayerId).UsesKeyboardAndMouse;
        if (allClientsSynced)
        {
            inputPacketsSent++;
            UpdateLocalInputHistory();
        }

        byte[] data = usesAwsd ? dataBufferWASD : dataBufferNoWASD;
        NetworkTools.EncodeInputForNetwork(ref data, level, inputHistory, usesAwsd, (byte)localPlayerId, timePassed);
        for (int i = 0; i < clients.Count; i++)
        {
            if (packetLoss == 0 || UnityEngine.Random.value > packetLoss)
                clients[i].SendPacket(data, ExtraInputDelayMillis, ExtraInputDelayVariation, SendType.NoNagle);
        }
        lastSentPacketData = data;
    }

    void SendChecksumToPlayer1(uint seqNum)
    {
        // Player 1 stores its own checksum and serialized state under this tick's number in every
        // client, for CheckForDesyncs to compare; other players send only the checksum, to the
        // client whose PlayerId is 1.
        if (localPlayerId == 1)
        {
            //this is a lot of wasted cpu cycles. simple approach, support only 2 PLAYERS, pre-egde.
            string serializedState = Updater.SerializeState();

            ulong checkSum = Updater.ComputeChecksum();
            for (int i = 0; i < clients.Count; i++)
            {
                clients[i].serializedStates.Add(seqNum, serializedState);
                clients[i].localChecksums.Add(
                new ChecksumPacket
                {
                    seqNumber = seqNum,
                    checkSum = checkSum,
                    level = level
                });
            }
        }
        else
        {
            ulong checkSum = Updater.ComputeChecksum();
            for (int i = 0; i < clients.Count; i++)
            {
                if (clients[i].PlayerId == 1)
                {
                    clients[i].SendChecksum(seqNum, level, checkSum, (byte)localPlayerId);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Resends the last encoded input packet to every client, subject to simulated packetLoss; used
    /// while the simulation is halted waiting for input.
    /// </summary>
    void RebroadcastLastInputPacket()
    {
        for (int i = 0; i < clients.Count; i++)
        {
            if (UnityEngine.Random.value > packetLoss)
                clients[i].SendPacket(lastSentPacketData, ExtraInputDelayMillis, ExtraInputDelayVariation, SendType.NoNagle);
        }
    }

    /// <summary>
    /// Lets each client process its queued packets and completes the sync handshake. It then builds
    /// one quad for every tick whose input is available from all clients and locally.
    /// </summary>
    void ProcessNetworkPackets()
    {
        if (clients.Count == 0)
            print("There are no clients");
        for (int i = 0; i < clients.Count; i++)
        {
            if (!clients[i].steamConnection.Connected && !clients[i].steamConnection.Connecting)
                print(" a client is not connected nor connecting");
        }



        // Every client must have both sent and received the sync ack; with no clients this stays
        // true.
        bool allSynced = true;
        for (int i = 0; i < clients.Count; i++)
        {
            clients[i].ProcessNetworkPackets(Time.unscaledTime, inputHistory, AdaptiveInputDelayBuffer, (byte)localPlayerId);
            allSynced &= clients[i].HasReceivedSyncAck;
            allSynced &= clients[i].HasSentSyncAck;
        }

        //startup
        if (allSynced && !allClientsSynced)
        {
            // On first sync the buffer is primed with delayBufferSize default quads, so the first
            // ticks run on empty input while real inputs travel; this priming creates the input
            // delay.
            allClientsSynced = true;
            for (int i = 0; i < delayBufferSize; i++)
            {
                InputBuffer.Enqueue(default);
            }
        }

        if (allClientsSynced)
        {
            // Buildable ticks are limited by the client with the fewest packets and by local
            // sends. Received counts of 12 and 10, 11 sent and 8 already built give 2 new quads.
            uint lowestReceivedPacketCount = UInt32.MaxValue;
            for (int i = 0; i < clients.Count; i++)
            {
                if (clients[i].InputPacketsReceived < lowestReceivedPacketCount)
                    lowestReceivedPacketCount = clients[i].InputPacketsReceived;
            }
            if (inputPacketsSent < lowestReceivedPacketCount)
                lowestReceivedPacketCount = inputPacketsSent;

            int nUpdates = (int)lowestReceivedPacketCount - UpdatesPlacedInDelayBuffer;
            for (int i = 0; i < nUpdates; i++)
            {
                InputPacketQuad quad = new InputPacketQuad();

                for (int p = 0; p < clients.Count; p++)
                {
                    // Each client contributes its next input in order, placed in the slot for its
                    // player id.
                    InputPacket packet = clients[p].inputHistory.Dequeue();
                    switch (clients[p].PlayerId)
                    {
                        case 1: quad.p1 = packet; break;
                        case 2: quad.p2 = packet; break;
                        case 3: quad.p3 = packet; break;
                        case 4: quad.p4 = packet; break;
                    }
                }

                // The local slot takes the oldest sent input, matching the order in which inputs
                // were broadcast.
                var sentInput = sentPacketHistory.Dequeue();
                switch (localPlayerId)
                {
                    case 1: quad.p1 = sentInput; break;
                    case 2: quad.p2 = sentInput; break;
                    case 3: quad.p3 = sentInput; break;
                    case 4: quad.p4 = sentInput; break;
                }

                InputBuffer.Enqueue(quad);
                UpdatesPlacedInDelayBuffer++;
            }
            try
            {
                // Only player 1 holds both sides of the checksums, so only player 1 checks for
                // desyncs.
                if (localPlayerId == 1)
                {
                    for (int i = 0; i < clients.Count; i++)
                    {
                        clients[i].CheckForDesyncs();
                    }
                }
            }
            catch (Exception e)
            {
                string desyncString = "Desync occured, ending game " + e;
                Debug.LogError(desyncString);
                //leave the current level immediately, ending the current game attempt.
                GameSessionHandler.EndGameImmediately();
            }
        }
    }

    public static bool goToNextReplay = false;
    /// <summary>
    /// Advances playback by the owed whole steps, at most four per frame. Holding F9 runs eight and
    /// sets timePassed to match, so no backlog builds. An empty replay queue feeds default input.
    /// </summary>
    void PlayReplayUpdate()
    {
        timePassed += Time.deltaTime;

        float timePassedDelta = (float)GameTime.FixedTimeStep;

        int numSteps = (int)Mathf.Max(((float)timePassed - Updater.SimulationTicks * timePassedDelta) / timePassedDelta, 0);
        numSteps = numSteps > maxUpdatesPerFrame ? maxUpdatesPerFrame : numSteps;
        if (Keyboard.current.f9Key.IsActuated())
        {
            numSteps = 2 * maxUpdatesPerFrame;
            timePassed = (float)(Updater.SimulationTicks * timePassedDelta + timePassedDelta * numSteps);
        }
        for (int i = 0; i < numSteps; i++)
        {
            InputPacketQuad quad;

            if (replay.Count > 0)
                quad = replay.Dequeue();
            else
                quad = new InputPacketQuad();

            Player p1 = PlayerHandler.Get().GetPlayer(1);
            Player p2 = PlayerHandler.Get().GetPlayer(2);
            Player p3 = PlayerHandler.Get().GetPlayer(3);
            Player p4 = PlayerHandler.Get().GetPlayer(4);

            // While time is stopped, only players protected from the time stop receive this tick's
            // recorded input.
            bool timeIsStopped = GameTime.IsTimeStopped();

            if (timeIsStopped)
            {
                if (p1 != null && p1.isProtectedFromTimeStop)
                    p1.OverrideInputWithNetworkInput(quad.p1);
                if (p2 != null && p2.isProtectedFromTimeStop)
                    p2.OverrideInputWithNetworkInput(quad.p2);
                if (p3 != null && p3.isProtectedFromTimeStop)
                    p3.OverrideInputWithNetworkInput(quad.p3);
                if (p4 != null && p4.isProtectedFromTimeStop)
                    p4.OverrideInputWithNetworkInput(quad.p4);

            }
            else
            {
                if (p1 != null)
                    p1.OverrideInputWithNetworkInput(quad.p1);
                if (p2 != null)
                    p2.OverrideInputWithNetworkInput(quad.p2);
                if (p3 != null)
                    p3.OverrideInputWithNetworkInput(quad.p3);
                if (p4 != null)
                    p4.OverrideInputWithNetworkInput(quad.p4);
            }

            Updater.TickSimulation(GameTime.FixedTimeStep);

            if (Updater.LoadedALevelThisUpdate)
            {
                Updater.LoadedALevelThisUpdate = false;
                break;
            }
        }
        if (clients.Count > 0)
            renderDebugText(false);
    }
}
