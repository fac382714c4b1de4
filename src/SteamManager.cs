/*
 * Runs the game's Steam side: it starts the Steam client, keeps the local player in a Steam lobby,
 * holds one relay connection to each other lobby member, and encodes and sends the lobby and
 * game-start packets. Awake signs in to Steam, hooks the matchmaking callbacks and either creates
 * a friends-only lobby or records a +connect_lobby id for Start to join. Each frame, Update pumps
 * the listen socket and Steam callbacks, drops dead connections and drives matchmaking from the
 * lobby's "LFM" data. A single static instance, the static startParameters and networkClientHandle
 * tie the instance methods to the static Force… methods, which take the running game back to
 * ability select or on to the next level.
 */
using System.Threading.Tasks;
using UnityEngine;

using Steamworks;
using Steamworks.Data;
using System.Collections.Generic;


/// <summary>
/// The object survives scene loads, and the static instance points at the first copy. Later copies
/// destroy themselves in Awake.
/// </summary>
public class SteamManager : MonoBehaviour
{
    /// <summary>
    /// HasDLC chooses which ability icon list abilityIcons returns. In HostGame it also sets bit 0
    /// of the demo mask.
    /// </summary>
    public DLC dlc = new DLC();
    /// <summary>
    /// The relay listen socket on virtual port 0. It is only created when Steam initialised in
    /// Awake, so it stays null after a failed sign-in, and Update checks for that before calling
    /// Receive.
    /// </summary>
    private SteamSocket socket; 
    /// <summary>
    /// Set only on a duplicate copy. OnDisable then returns early, so the destroyed duplicate
    /// neither leaves the lobby nor shuts Steam down for the surviving instance.
    /// </summary>
    private bool earlyDestroy = false;
    private uint appId = 0u; // replace with the Steam app id
    /// <summary>
    /// Holds one relay connection per other lobby member; the local player is never added. In
    /// HostGame, list order decides slots: entry 0 becomes player 2, entry 1 player 3 and entry 2
    /// player 4.
    /// </summary>
    public List<SteamConnection> connectedPlayers = new();
    [HideInInspector]
    public Lobby currentLobby;
    /// <summary>
    /// Looked up again after every scene load in OnLevelWasLoaded. It receives the slot list in
    /// InitNetworkClient, and both start-parameter encoders write its EncodedStartRequest.
    /// </summary>
    public Host networkClient;
    /// <summary>
    /// Assigned only in InitNetworkClient. The static Force… methods call DeInit on it, so a game
    /// must have started through StartHostedGame before they run.
    /// </summary>
    public static Host networkClientHandle;
    private ulong lobbyToJoinOnStartup = 0;
    /// <summary>
    /// Awake sets this with lobbyToJoinOnStartup from the command line; Start performs the join
    /// once and clears the flag.
    /// </summary>
    private bool joinLobbyOnStartup = false;
    /// <summary>
    /// Static guard that is true while an awaited Lobby.Join is in flight. Chat-driven joins and
    /// FindAndJoinLobby check it so two joins do not race to replace currentLobby.
    /// </summary>
    private static bool isJoiningAlobbyAtm = false;


    public bool checkForDesyncs = false;
    public static StartRequestPacket startParameters;
    /// <summary>
    /// Frame buffer size passed to the network client's Init, together with checkForDesyncs.
    /// </summary>
    public int startFrameBuffer = 8;
    public static SteamManager instance;
    /// <summary>
    /// Seconds of continuous matchmaking after which the lobby owner repeats the search with
    /// widenSearch true. pauseMatchmaking moves the timer to 30 − 8 = 22, so the next widened
    /// search comes 8 seconds later.
    /// </summary>
    private const float timeBeforeReAutoReJoin = 30f;
    private float timeSinceLastStartRequest = 100000f;

    public static bool LocalPlayerIsLobbyOwner
    {
        get
        {
           // IsValid is tested first, so the && short-circuit never asks the lobby about ownership
           // while Steam is not signed in. Update uses this to gate the host-only duties.
           return SteamClient.IsValid && instance.currentLobby.IsOwnedBy(SteamClient.SteamId);
        }
    }
    /// <summary>
    /// The order matters: the duplicate check comes before Steam init, callbacks are hooked only
    /// once init has succeeded, and the listen socket is opened last.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(this);
        if (instance != null)
        {
            // Marks the duplicate so its OnDisable skips leaving the lobby and shutting Steam
            // down.
            earlyDestroy = true;
            Destroy(this.gameObject);
            return;
        }
        instance = this;


        // If init throws, the method returns here. No callbacks are hooked, no lobby is made and
        // the socket stays null, but the error text still reaches the main menu.
        try
        {
            SteamClient.Init(appId, false);
            AchievementHandler.InitializeAchievements();
        }
        catch (System.Exception e)
        {
            Debug.LogError("could not log onto steam, either it is not started, it's servers are down, we can't find steam_api dlls or we don't have permission to open appid");
            Debug.LogError(e);
            ErrorHandlingTextDisconnect.SetMainMenuLogMessage("ERROR: could not connect to Steam");
            return;
        }

        // When set and no +connect_lobby id was parsed, it marks joinedLobbyOnStartup so no lobby
        // is created at start.
        bool forceLocalJoin = false;//set to true when testing two games on a singler computer

        // Hooked once for the process lifetime. Each handler except
        // OnGameLobbyJoinRequestedCallback filters by currentLobby.Id before acting.
        SteamMatchmaking.OnLobbyGameCreated += OnLobbyGameCreatedCallback;
        SteamMatchmaking.OnLobbyCreated += OnLobbyCreatedCallback;
        SteamMatchmaking.OnLobbyEntered += OnLobbyEnteredCallback;
        SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoinedCallback;
        SteamMatchmaking.OnChatMessage += OnChatMessageCallback;
        SteamMatchmaking.OnLobbyMemberDisconnected += OnLobbyMemberDisconnectedCallback;
        SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberLeaveCallback;
        SteamMatchmaking.OnLobbyDataChanged += OnLobbyDataChangedCallback;
        SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequestedCallback;
        print(SteamClient.Name);


        bool joinedLobbyOnStartup = false;
        // Finds the first "+connect_lobby" followed by another argument. For example, "game.exe
        // +connect_lobby 12345" yields id "12345". A trailing "+connect_lobby" with nothing after
        // it is ignored.
        string[] args = System.Environment.GetCommandLineArgs();
        string id = null;
        for(int i = 0; i< args.Length; i++)
        {
            if (args[i].Equals("+connect_lobby")&& (i + 1) < args.Length) {
                id = args[i + 1];
                break;
            }
        }
        Debug.Log(".net Commandline arguments: " + (args == null ? null : string.Join(" ", args)));
        ulong lobbyId = 0;
        // An empty or non-numeric id fails here, so the game falls through to creating its own
        // lobby just as if no argument had been given.
        if (id != null && id != ""&& ulong.TryParse(id, out lobbyId)){

            lobbyToJoinOnStartup = lobbyId;
            joinedLobbyOnStartup = true;
            joinLobbyOnStartup = true;
        }
        if(forceLocalJoin && !joinedLobbyOnStartup)
        {
            joinedLobbyOnStartup = true;
        }
        if (!joinedLobbyOnStartup)
        {
            // createLobby is async void and is not awaited. currentLobby stays at its default
            // until the lobby creation completes in a later frame.
            createLobby();
        }



        // Opens the relay listen socket for incoming peer connections. Update reads it each frame,
        // and OnDisable closes it.
        socket = SteamNetworkingSockets.CreateRelaySocket<SteamSocket>(0);

    }
    void Start()
    {
        // Joining is deferred from Awake to Start. The flag is cleared so the startup join runs
        // only once.
        if (joinLobbyOnStartup)
        {
            TryJoinLobby(lobbyToJoinOnStartup);
            joinLobbyOnStartup = false;
        }
    }
    void TryJoinLobby(ulong id)
    {
        // Wraps the raw 64-bit id in a Lobby without any check. A bad id only surfaces as a failed
        // RoomEnter result inside JoinLobby.
        Lobby targetLobby = new Lobby((SteamId)id);
        JoinLobby(targetLobby);
    }

    /// <summary>
    /// Fire-and-forget wrapper around CreateFriendLobby. GameLobby.nrOfAbilities is set after the
    /// await whether or not creation succeeded.
    /// </summary>
    async void createLobby()
    {
        await this.CreateFriendLobby();
        GameLobby.nrOfAbilities = Settings.Get().NumberOfAbilities;
    }
    void OnGameLobbyJoinRequestedCallback(Lobby param1, SteamId param2)
    {
        // Ignores an invite to any lobby whose member list already contains the local user. This
        // avoids leaving and re-entering the same lobby.
        foreach (Friend f in param1.Members)
        {
            if (f.Id == SteamClient.SteamId)
            {
                print("attempted to join a lobby you are already in");
                return;
            }
        }

        JoinLobby(param1);
        print("OnGameLobbyJoinRequestedCallback");
    }

    /// <summary>
    /// The guard flag is raised before the awaited Join and lowered on every outcome. On success,
    /// the lobby's "version" data must equal Constants.version. A match swaps currentLobby; a
    /// mismatch leaves the new lobby and shows both versions. Both branches record the members as
    /// recently played, so matchmaking filters those account ids out.
    /// </summary>
    async void JoinLobby(Lobby lobby)
    {
        isJoiningAlobbyAtm = true;
        RoomEnter e = await lobby.Join();

        if (e == RoomEnter.Success)
        {
            
            string version = lobby.GetData("version");
            if (lobby.GetData("version") == Constants.version)
            {
                // The old lobby is left only after the new join succeeded, so a failed join never
                // leaves the player without a lobby.
                currentLobby.Leave();
                currentLobby = lobby;


                RegisterAllInLobbyAsRecentlyPlayed(lobby);//we do this here but I want it on the non-clients too to account for them hopping lobbies without intention.

                isJoiningAlobbyAtm = false;

            }
            else
            {
                isJoiningAlobbyAtm = false;
                RegisterAllInLobbyAsRecentlyPlayed(lobby);
                lobby.Leave();


                string msg = "Could not join Lobby due to version mismatch\nYou are on " + Constants.version + "\nLobby is on " + version;
                Debug.LogError("error joining lobby: " + msg);
                ErrorHandlingTextDisconnect.SetMainMenuLogMessage(msg);
            }

            // Runs after either version branch and picks a team colour index from the member count
            // minus one. For example, a lobby of three members including the local player gives
            // index 2.
            CharacterSelectHandler_online.SetTeamColor(currentLobby.MemberCount - 1);
        }
        else
        {
            print("could not join lobby : " + e.ToString());
            isJoiningAlobbyAtm = false;
        }
    }

    void OnLobbyMemberLeaveCallback(Lobby param1, Friend param2)
    {
        if (currentLobby.Id != param1.Id)
        {
            return;
        }


        print("LobbyMemberLeft : " + param2.Name);
        // Closes and removes only the first connection whose id matches the member who left; the
        // break stops the search there.
        for (int i = 0; i<connectedPlayers.Count; i++)
        {
            if (connectedPlayers[i].id == param2.Id)
            {
                connectedPlayers[i].Close();
                connectedPlayers.RemoveAt(i);
                break;
            }
        }
    }
    void OnLobbyDataChangedCallback(Lobby lobby)
    {
        
        if (currentLobby.Id != lobby.Id)
        {
            return;
        }
        // Every data change in the current lobby re-reads its "LFM" key. This is how matchmaking
        // on or off reaches every member, not just the owner.
        UpdateLobbyPublicFlag(lobby);
    }

    public void OnLobbyMemberDisconnectedCallback(Lobby param1, Friend param2)
    {

        if (currentLobby.Id != param1.Id)
        {
            return;
        }

        // Same removal as the leave handler: the first connection with the member's id is closed
        // and dropped from the list.
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (connectedPlayers[i].id == param2.Id)
            {
                connectedPlayers[i].Close();
                connectedPlayers.RemoveAt(i);
                break;
            }
        }
        print("OnLobbyMemberDisconnectedCallback");
    }
    /// <summary>
    /// Lobby chat carries two commands. A message from the lobby owner that equals the local Steam
    /// name is a kick sent by KickPlayer. A message starting "joinLobby:" is a merge request posted
    /// by FindAndMergeToYourLobby.
    /// </summary>
    void OnChatMessageCallback(Lobby lobby, Friend sender, string msg)
    {

        if (currentLobby.Id != lobby.Id)
        {
            return;
        }

        print("chat message callback: " +msg);
        // The kick is matched on the display name, so any client whose SteamClient.Name equals the
        // text leaves the game.
        if (currentLobby.IsOwnedBy(sender.Id) && SteamClient.Name == msg)
        {
            GameSessionHandler.LeaveGame(false, true);
        }

        
        if (msg.StartsWith("joinLobby:"))
        {//this is only for single lobbies not in a menu or a game
            if (GameSession.inMenus || !GameLobby.isOnlineGame)
            {
                // Takes everything after the prefix; for example, "joinLobby:12345" gives "12345".
                string id = msg.Substring("joinLobby:".Length,msg.Length - "joinLobby:".Length);
                // A parsed id is joined only when no other join is in flight. While a join is in
                // flight, the request is reported as ignored even if the id would not parse.
                if(ulong.TryParse(id, out ulong result) && !isJoiningAlobbyAtm)
                {

                    TryJoinLobby(result);
                }
                else if (isJoiningAlobbyAtm)
                {
                    print("already joining a lobby, ignoring request to join lobby:" + id);
                }
                else
                {
                    print("Could not parse lobbyId:" + id);
                }
            }
        }
    }
    void OnLobbyMemberJoinedCallback(Lobby lobby, Friend friend)
    {
        if (currentLobby.Id != lobby.Id)
        {
            return;
        }

        print("new player joined the lobby");
        // Opens a relay connection to the newcomer. Other clients in the lobby do the same, so
        // each pair of members ends up connected.
        AddMember(lobby, friend);
    }
    void OnLobbyEnteredCallback(Lobby lobby)
    {

        // Entering a lobby rebuilds the connection list from scratch. Every old connection is
        // closed and the list is cleared, then one new connection is made per member other than
        // the local user.
        if (currentLobby.Id != lobby.Id)
        {
            return;
        }
        CharacterSelectHandler_online.StopWaitingForLobbyReadyUpResponse();
        print("entered a lobby");

        for(int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Close();
        }
        connectedPlayers.Clear();
        foreach(Friend user in lobby.Members)
        {
            if (user.Id == SteamClient.SteamId)
            {
                continue;
            }
            AddMember(lobby, user);
        }
    }
    void OnLobbyCreatedCallback(Result param1, Lobby param2)
    {
        print("created a lobby");
    }
    void OnLobbyGameCreatedCallback(Lobby param1, uint param2, ushort param3, SteamId param4)
    {
        print("OnLobbyGameCreatedCallback");
    }
    /// <summary>
    /// The connection is added before it finishes connecting. Update therefore sees it as
    /// Connecting and does not drop it until both Connected and Connecting are false.
    /// </summary>
    void AddMember(Lobby lobby, Friend newPlayer)
    {
        print("creating new connection to " + newPlayer.Name);
        SteamConnection connection = SteamNetworkingSockets.ConnectRelay<SteamConnection>(newPlayer.Id);
        connection.steamName = newPlayer.Name;
        connection.id = newPlayer.Id;
        connectedPlayers.Add(connection);
        LoadAvatar(connection);
    }

    /// <summary>
    /// async void, so the avatar arrives in a later frame. hasAvatar becomes true only when Steam
    /// returned an image; otherwise it stays as it was.
    /// </summary>
    public async void LoadAvatar(SteamConnection connection)
    {
        Steamworks.Data.Image? avatar = await SteamFriends.GetMediumAvatarAsync(connection.id);
        if (avatar.HasValue)
        {
            connection.avatar = SteamFrame.Convert(avatar.Value);
            connection.hasAvatar = true;
        }
    }
    /// <summary>
    /// Creates a lobby of at most four members and tags it with the owner's account id and the game
    /// version. StartMatchmaking filters on both keys, and JoinLobby checks "version". It returns
    /// false on any exception, and currentLobby then keeps its previous value.
    /// </summary>
    public async Task<bool> CreateFriendLobby()
    {
        try
        {
            Lobby? lobby = await SteamMatchmaking.CreateLobbyAsync(4);
            if (!lobby.HasValue)
            {
                Debug.Log("Lobby created but not correctly instantiated");
                throw new System.Exception();
            }
            currentLobby = lobby.Value;
            // Account ids are stored as signed ints. For example, 3000000000 becomes −1294967296.
            // The same cast is used when recording and comparing recent players, so all the accId
            // comparisons agree.
            currentLobby.SetData("accId", ((int)(SteamClient.SteamId.AccountId)).ToString());
            currentLobby.SetData("version", Constants.version);
            currentLobby.SetFriendsOnly();
            currentLobby.SetJoinable(true);

            return true;
        }
        catch (System.Exception e) {
            Debug.Log("Failed to create multiplayer lobby");
            Debug.Log(e.ToString());
            return false;
        }
    }

    /// <summary>
    /// Kicks through lobby chat: the owner sends the player's Steam name, and that client's chat
    /// handler leaves the game. beingKicked stops the message being sent again when Update drops a
    /// connection repeatedly. An out-of-range index throws from the list indexer.
    /// </summary>
    public void KickPlayer(int connectedPlayerIndex)
    {
        SteamConnection connectedPlayer = connectedPlayers[connectedPlayerIndex];
        if (connectedPlayer.beingKicked)
        {
            return;
        }
        currentLobby.SendChatString(connectedPlayer.steamName);
        connectedPlayer.beingKicked = true;
        
            

    }
    public void LeaveLobby()
    {
        // Without a signed-in Steam client there is no lobby to leave, so the method does nothing.
        if (!SteamClient.IsValid)
        {
            return;
        }
        currentLobby.Leave();//I believe this also closes all associated networking sockets
        createLobby();//for now it's better to have the player in the lobby for menus. remove if it causes problem
    }
    /// <summary>
    /// Tears down in dependency order: leave the lobby, close the listen socket, close each peer
    /// connection, and shut Steam down last.
    /// </summary>
    private void OnDisable()
    {
        if (earlyDestroy)
        {
            return;
        }
        if (!SteamClient.IsValid)
        {
            return;
        }



        currentLobby.Leave();
        socket?.Close();
        for(int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Close();
        }

        SteamClient.Shutdown();
    }


    /// <summary>
    /// Finds the local slot by matching the local Steam id against p1–p4, leaving 0 if none match.
    /// Each connection is then placed in the slot whose id it carries, but only if nrOfPlayers
    /// reaches that slot. For example, with nrOfPlayers 2, a connection equal to p3_id is left out.
    /// </summary>
    private void InitNetworkClient()
    {
        int playerId = 0;
        if (startParameters.p1_id == SteamClient.SteamId.Value)
        {
            playerId = 1;
        }
        else if (startParameters.p2_id == SteamClient.SteamId.Value)
        {
            playerId = 2;
        }
        else if (startParameters.p3_id == SteamClient.SteamId.Value)
        {
            playerId = 3;
        }
        else if (startParameters.p4_id == SteamClient.SteamId.Value)
        {
            playerId = 4;
        }
        List<Client> clients = new List<Client>();
        for (int i = 0; i < connectedPlayers.Count; i++)
        {

            if (connectedPlayers[i].id.Value == startParameters.p1_id && startParameters.nrOfPlayers >= 1)
            {
                clients.Add(new Client(1, connectedPlayers[i]));
            }
            else if (connectedPlayers[i].id.Value == startParameters.p2_id && startParameters.nrOfPlayers >= 2)
            {
                clients.Add(new Client(2, connectedPlayers[i]));
            }
            else if (connectedPlayers[i].id.Value == startParameters.p3_id && startParameters.nrOfPlayers >= 3)
            {
                clients.Add(new Client(3, connectedPlayers[i]));
            }
            else if (connectedPlayers[i].id.Value == startParameters.p4_id && startParameters.nrOfPlayers >= 4)
            {
                clients.Add(new Client(4, connectedPlayers[i]));
            }
        }


        // Publishing the static handle after Init lets the static Force… methods tear this client
        // down later.
        networkClient.Init(clients, playerId, startParameters.currentLevel, startFrameBuffer, checkForDesyncs);
        networkClientHandle = networkClient;
    }

    /// <summary>
    /// Does nothing unless Host.recordReplay is set. Otherwise it overwrites the packet's four id
    /// fields with 1 or 0 for keyboard-and-mouse input and then encodes the replay copy. Local
    /// games read input from PlayerHandler by slot. Online games read each connection's lobby flag,
    /// and the local player's own setting is applied last.
    /// </summary>
    public void EncodeCurrentStartParameters_forReplay(ref byte[] result, StartRequestPacket p, bool isLocalGame = false)
    {
        if (!Host.recordReplay)
        {
            return;
        }
        //order of evaluation
        //local player //connected players //unknown/empty slot
        bool p1_keyboard = false;
        bool p2_keyboard = false;
        bool p3_keyboard = false;
        bool p4_keyboard = false;

        bool foundPlayerInput1 = false;
        bool foundPlayerInput2 = false;
        bool foundPlayerInput3 = false;
        bool foundPlayerInput4 = false;
        

        if (isLocalGame)
        {
            var players = PlayerHandler.Get().PlayerList();
            for (int i = 0; i < players.Count; i++)
            {
                if (1 == players[i].Id)
                {
                    p1_keyboard = players[i].UsesKeyboardAndMouse;
                    foundPlayerInput1 = true;
                }
                else if (2 == players[i].Id)
                {
                    p2_keyboard = players[i].UsesKeyboardAndMouse;
                    
                    foundPlayerInput2 = true;
                }
                else if (3 == players[i].Id)
                {
                    p3_keyboard = players[i].UsesKeyboardAndMouse;
                   
                    foundPlayerInput3 = true;
                }
                else if (4 == players[i].Id)
                {
                    p4_keyboard = players[i].UsesKeyboardAndMouse;
                    
                     foundPlayerInput4 = true;
                }
            }
        }
        else//connected players
        {
            for (int i = 0; i < connectedPlayers.Count; i++)
            {
                if (p.p1_id == (ulong)connectedPlayers[i].id)
                {
                    p1_keyboard = connectedPlayers[i].lobby_usesKeyboardAndMouse;
                    foundPlayerInput1 = true;
                }
                else if (p.p2_id == (ulong)connectedPlayers[i].id)
                {
                    p2_keyboard = connectedPlayers[i].lobby_usesKeyboardAndMouse;
                    
                    foundPlayerInput2 = true;
                }
                else if (p.p3_id == (ulong)connectedPlayers[i].id)
                {
                    p3_keyboard = connectedPlayers[i].lobby_usesKeyboardAndMouse;
                    foundPlayerInput3 = true;
                }
                else if (p.p4_id == (ulong)connectedPlayers[i].id)
                {
                    p4_keyboard = connectedPlayers[i].lobby_usesKeyboardAndMouse;
                    foundPlayerInput4 = true;
                }
               
            }
            // The local player is never in connectedPlayers, so its slot is filled here from the
            // character-select init data.
            if (p.p1_id == (ulong)SteamClient.SteamId)
            {
                p1_keyboard = CharacterSelectHandler_online.localPlayerInit.usesKeyboardMouse;
                foundPlayerInput1 = true;
            }
            else if (p.p2_id == (ulong)SteamClient.SteamId)
            {
                p2_keyboard = CharacterSelectHandler_online.localPlayerInit.usesKeyboardMouse;
                foundPlayerInput2 = true;
            }
            else if (p.p3_id == (ulong)SteamClient.SteamId)
            {
                p3_keyboard = CharacterSelectHandler_online.localPlayerInit.usesKeyboardMouse;
                foundPlayerInput3 = true;
            }
            else if (p.p4_id == (ulong)SteamClient.SteamId)
            {
                p4_keyboard = CharacterSelectHandler_online.localPlayerInit.usesKeyboardMouse;
                foundPlayerInput4 = true;
            }
        }

        //encode prefix into replay data
        p.p1_id = (ulong)(p1_keyboard ? 1 : 0);
        p.p2_id = (ulong)(p2_keyboard ? 1 : 0);
        p.p3_id = (ulong)(p3_keyboard ? 1 : 0);
        p.p4_id = (ulong)(p4_keyboard ? 1 : 0);

        //some group ability choice deterministics for ghosts

        if (!foundPlayerInput1)
        {
            p.p1_ability1 = 0;
        }
        if (!foundPlayerInput2)
        {
            p.p2_ability2 = 0;
        }
        if (!foundPlayerInput3)
        {
            p.p3_ability2 = 0;
        }
        if (!foundPlayerInput4)
        {
            p.p4_ability2 = 0;
        }


        // Both callers pass ref instance.networkClient.EncodedStartRequest as result. The array
        // allocated on the next line is therefore the one CopyTo fills, sized to the replay
        // buffer.
        NetworkTools.EncodeStartRequest(ref this.replay_startRequestBuffer, p);
        this.networkClient.EncodedStartRequest = new byte[this.replay_startRequestBuffer.Length];
        this.replay_startRequestBuffer.CopyTo(result, 0);

    }
    /// <summary>
    /// Assumes startParameters already holds this game's slots and level, since InitNetworkClient
    /// reads them as they are.
    /// </summary>
    public void StartHostedGame()
    {
        print("starting game!");
        InitNetworkClient();
    }
    /// <summary>
    /// Refreshes the existing startParameters for the next level with a new seed, the player count,
    /// the current level and every player's abilities. It then encodes the packet, makes the replay
    /// copy and sends the packet reliably to every connection.
    /// </summary>
    public void HostNextLevel(Player hostPlayer, NamedSpriteList abilityIcons)
    {
        //this fills an existing startparameters with info
        GameSession.CurrentLevel();
        startParameters.frameBufferSize = (byte)Host.CurrentDelayBufferSize;

        // Environment.TickCount is an int of milliseconds; the uint cast keeps its bits, so a
        // negative count becomes a large seed.
        startParameters.seed = (uint)System.Environment.TickCount;
        // The + 1 counts the host, who is not in connectedPlayers.
        startParameters.nrOfPlayers = (byte)(connectedPlayers.Count + 1);
        startParameters.currentLevel = GameSession.CurrentLevel();

        var playerArray = PlayerHandler.Get().PlayerList();
        for (int i = 0; i < playerArray.Count; i++)
        {
            if (hostPlayer.Id == playerArray[i].Id)
            {
                switch (playerArray[i].Id)
                {//host
                    case 1:
                        // The host's abilities are turned into positions in abilityIcons by name.
                        // The second and third are written only when the configured ability count
                        // allows, otherwise the slot keeps its earlier values.
                        startParameters.p1_ability1 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[0].name);
                        if (Settings.Get().NumberOfAbilities > 1)
                        {
                            startParameters.p1_ability2 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[1].name);
                        }
                        if (Settings.Get().NumberOfAbilities > 2)
                        {
                            startParameters.p1_ability3 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[2].name);
                        }
                        break;
                    case 2:
                        startParameters.p2_ability1 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[0].name);
                        if (Settings.Get().NumberOfAbilities > 1)
                        {
                            startParameters.p2_ability2 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[1].name);
                        }
                        if (Settings.Get().NumberOfAbilities > 2)
                        {
                            startParameters.p2_ability3 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[2].name);
                        }
                        break;
                    case 3:
                        startParameters.p3_ability1 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[0].name);
                        if (Settings.Get().NumberOfAbilities > 1)
                        {
                            startParameters.p3_ability2 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[1].name);
                        }
                        if (Settings.Get().NumberOfAbilities > 2)
                        {
                            startParameters.p3_ability3 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[2].name);
                        }
                        break;
                    case 4:
                        startParameters.p4_ability1 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[0].name);
                        if (Settings.Get().NumberOfAbilities > 1)
                        {
                            startParameters.p4_ability2 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[1].name);
                        }
                        if (Settings.Get().NumberOfAbilities > 2)
                        {
                            startParameters.p4_ability3 = (byte)abilityIcons.IndexOf(hostPlayer.Abilities[2].name);
                        }
                        break;
                }
                // The host has been handled, so the connection lookup below is skipped for it.
                continue;
            }
            for (int j = 0; j < connectedPlayers.Count; j++)
            {//just loading their ability choices from the lobby
                // A remote player is matched to its connection by Steam id, and its abilities come
                // from the values it reported in the lobby. The break ends the search at the first
                // match.
                if (playerArray[i].steamId == connectedPlayers[j].id)
                {
                    switch (playerArray[i].Id)
                    {
                        case 1:
                            startParameters.p1_ability1 = connectedPlayers[j].lobby_ability1;
                            startParameters.p1_ability2 = connectedPlayers[j].lobby_ability2;
                            startParameters.p1_ability3 = connectedPlayers[j].lobby_ability3;
                            break;
                        case 2:
                            startParameters.p2_ability1 = connectedPlayers[j].lobby_ability1;
                            startParameters.p2_ability2 = connectedPlayers[j].lobby_ability2;
                            startParameters.p2_ability3 = connectedPlayers[j].lobby_ability3;
                            break;
                        case 3:
                            startParameters.p3_ability1 = connectedPlayers[j].lobby_ability1;
                            startParameters.p3_ability2 = connectedPlayers[j].lobby_ability2;
                            startParameters.p3_ability3 = connectedPlayers[j].lobby_ability3;
                            break;
                        case 4:
                            startParameters.p4_ability1 = connectedPlayers[j].lobby_ability1;
                            startParameters.p4_ability2 = connectedPlayers[j].lobby_ability2;
                            startParameters.p4_ability3 = connectedPlayers[j].lobby_ability3;
                            break;
                    }
                    break;
                }
            }
        }
        // The network packet is encoded from startParameters before the replay copy is made, and
        // the same buffer is then sent to each connection.
        NetworkTools.EncodeStartRequest(ref this.startRequestBuffer, startParameters);
        instance.EncodeCurrentStartParameters_forReplay(ref instance.networkClient.EncodedStartRequest, startParameters);

        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Connection.SendMessage(startRequestBuffer, SendType.Reliable);
        }
    }
    byte[] replay_startRequestBuffer = new byte[105];
    byte[] startRequestBuffer = new byte[105];
    /// <summary>
    /// Closes the lobby to newcomers (LFM "0", friends-only, not joinable) and builds a fresh
    /// startParameters. The host always takes slot 1, and the first three connections fill slots
    /// 2–4 in list order. The encoded packet then goes to every connection.
    /// </summary>
    public void HostGame(PlayerInit hostPlayer)
    {
        currentLobby.SetData("LFM","0");
        currentLobby.SetFriendsOnly();
        currentLobby.SetJoinable(false);
        startParameters = new StartRequestPacket();
        // Post-increment, so the first hosted game gets sequence 1 and the next 2. The ushort
        // wraps to 0 after 65535.
        startParameters.seqNum = nextStartGameSeq++;
        startParameters.nrOfPlayers = (byte)(connectedPlayers.Count + 1);
        startParameters.nrOfAbilites = (byte)Settings.Get().NumberOfAbilities;
        // A new game starts on the first level (ForceStartGame loads Level1), whatever level the last session ended on.
        startParameters.currentLevel = 0;

        startParameters.seed = (uint)System.Environment.TickCount;

        startParameters.p1_id = SteamClient.SteamId;
        startParameters.p1_team = (byte)hostPlayer.team;
        startParameters.p1_color = (byte)hostPlayer.color;
        startParameters.p1_ability1 = (byte)hostPlayer.ability0;
        startParameters.p1_ability2 = (byte)hostPlayer.ability1;
        startParameters.p1_ability3 = (byte)hostPlayer.ability2;
        if(connectedPlayers.Count > 0)
        {
            startParameters.p2_id = connectedPlayers[0].id;
            startParameters.p2_team = connectedPlayers[0].lobby_team;
            startParameters.p2_color = (byte)connectedPlayers[0].lobby_color;
            startParameters.p2_ability1 = connectedPlayers[0].lobby_ability1;
            startParameters.p2_ability2 = connectedPlayers[0].lobby_ability2;
            startParameters.p2_ability3 = connectedPlayers[0].lobby_ability3;
        }
        if (connectedPlayers.Count > 1)
        {
            startParameters.p3_id = connectedPlayers[1].id;
            startParameters.p3_team = connectedPlayers[1].lobby_team;
            startParameters.p3_color = (byte)connectedPlayers[1].lobby_color;
            startParameters.p3_ability1 = connectedPlayers[1].lobby_ability1;
            startParameters.p3_ability2 = connectedPlayers[1].lobby_ability2;
            startParameters.p3_ability3 = connectedPlayers[1].lobby_ability3;
        }
        if (connectedPlayers.Count > 2)
        {
            startParameters.p4_id = connectedPlayers[2].id;
            startParameters.p4_team = connectedPlayers[2].lobby_team;
            startParameters.p4_color = (byte)connectedPlayers[2].lobby_color;
            startParameters.p4_ability1 = connectedPlayers[2].lobby_ability1;
            startParameters.p4_ability2 = connectedPlayers[2].lobby_ability2;
            startParameters.p4_ability3 = connectedPlayers[2].lobby_ability3;
        }

        // Bit 0 is the host's DLC state, and bit i+1 is set when connection i owns the full game.
        // For example, a host with DLC, connection 0 owning and connection 1 not, gives 1 | 2 = 3.
        byte demoMask = (byte) (instance.dlc.HasDLC() ? 1 : 0);
        for(int i = 0; i < connectedPlayers.Count; i++)
        {
            if (connectedPlayers[i].ownsFullGame)
            {
                demoMask |= (byte)(1<<(i + 1));
            }
        }
        startParameters.isDemoMask = demoMask;


        NetworkTools.EncodeStartRequest(ref this.startRequestBuffer, startParameters);
        instance.EncodeCurrentStartParameters_forReplay(ref instance.networkClient.EncodedStartRequest, startParameters);


        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Connection.SendMessage(startRequestBuffer, SendType.Reliable);
        }


    }
    byte[] lobbyStateUpdateBuffer = new byte[3];
    /// <summary>
    /// Sent only to connections already Connected. A peer that is still connecting misses this
    /// update.
    /// </summary>
    public void BroadcastLobbyStateUpdate(LobbyStateUpdate update)
    {
        NetworkTools.EncodeLobbyStateUpdate(ref lobbyStateUpdateBuffer, update.color, update.team, update.isReady);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {//arguably this is a bit overkill
            if (connectedPlayers[i].Connected)
            {
                connectedPlayers[i].Connection.SendMessage(lobbyStateUpdateBuffer, SendType.Reliable);

            }
        }
    }
    byte[] simpleLobbyStateUpdateBuffer = new byte[4];
    /// <summary>
    /// Like the state update, this goes reliably only to connections that are already Connected.
    /// </summary>
    public void BroadcastAbilityChoiceUpdate(int ability1, int ability2, int ability3)
    {
        NetworkTools.EncodeSimpleLobbyReady(ref simpleLobbyStateUpdateBuffer, ability1, ability2, ability3);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (connectedPlayers[i].Connected)
            {
                connectedPlayers[i].Connection.SendMessage(simpleLobbyStateUpdateBuffer, SendType.Reliable);
            }
        }
    }

    /// <summary>
    /// Uses the last player flagged as local and turns up to three of its abilities into positions
    /// in the current icon list. Missing abilities are sent as 0. Without a local player, nothing
    /// is sent.
    /// </summary>
    public void BroadcastLocalPlayerIsLobbyReady()
    {
        var players = PlayerHandler.Get().PlayerList();
        Player localPlayer = null;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].IsLocalPlayer)
            {
                localPlayer = players[i];
            }
        }
        if (localPlayer == null)
        {
            return;
        }
        int ability1 = 0;
        int ability2 = 0;
        int ability3 = 0;
        if (localPlayer.Abilities.Count > 0)
        {
            ability1 = instance.abilityIcons.IndexOf(localPlayer.Abilities[0].name);
        }
        if (localPlayer.Abilities.Count > 1)
        {
            ability2 = instance.abilityIcons.IndexOf(localPlayer.Abilities[1].name);
        }
        if (localPlayer.Abilities.Count > 2)
        {
            ability3 = instance.abilityIcons.IndexOf(localPlayer.Abilities[2].name);
        }
        BroadcastAbilityChoiceUpdate(ability1, ability2, ability3);
    }

    /// <summary>
    /// Unlike the lobby state broadcasts, this goes to every connection with no Connected check.
    /// </summary>
    public void BroadcastNoLongerReady()
    {
        UIPacketType type = UIPacketType.noLongerReady;
        NetworkTools.EncodeUICom(ref uiCommunicationBuffer, type);


        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Connection.SendMessage(uiCommunicationBuffer, SendType.Reliable);
        }
    }
    /// <summary>
    /// A one-byte buffer shared by every UI command sender. Each one re-encodes its own command
    /// just before sending.
    /// </summary>
    byte[] uiCommunicationBuffer = new byte[1];
    ushort nextStartGameSeq = 1;
    /// <summary>
    /// Sent only to the connection that owns the lobby. When the local player is the owner, no
    /// connection matches and nothing is sent.
    /// </summary>
    public void SendStartSuggest()
    {
        NetworkTools.EncodeUICom(ref uiCommunicationBuffer, UIPacketType.suggestStartGame);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (currentLobby.IsOwnedBy(connectedPlayers[i].id))
            {
                connectedPlayers[i].Connection.SendMessage(uiCommunicationBuffer);
                break;
            }
        }
    }
    /// <summary>
    /// Same owner-only routing as SendStartSuggest, so it does nothing on the owner's own client.
    /// </summary>
    public void SendReturnToAbilitySelectSuggest()
    {
        NetworkTools.EncodeUICom(ref uiCommunicationBuffer, UIPacketType.suggestBackToAbility);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if (currentLobby.IsOwnedBy(connectedPlayers[i].id))
            {
                connectedPlayers[i].Connection.SendMessage(uiCommunicationBuffer);
                break;
            }
        }
    }
    /// <summary>
    /// Broadcast to every connection, whether connected yet or not.
    /// </summary>
    public void BroadcastBacktoAbilityCommand()
    {
        NetworkTools.EncodeUICom(ref uiCommunicationBuffer, UIPacketType.backToAbilitySelect);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Connection.SendMessage(uiCommunicationBuffer);
        }
    }
    public void BroadcastBacktoAbilityCommand_instant()
    {   
        NetworkTools.EncodeUICom(ref uiCommunicationBuffer, UIPacketType.InstantBackToAbilitySelect);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Connection.SendMessage(uiCommunicationBuffer);
        }
    }
    public void BroadcastCloseCurrentGame()
    {
        NetworkTools.EncodeUICom(ref uiCommunicationBuffer, UIPacketType.ForceCloseCurrentGame);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Connection.SendMessage(uiCommunicationBuffer);
        }
    }
    /// <summary>
    /// Replies only to the connection whose Steam id matches the identity that sent the request.
    /// </summary>
    public void SendLobbyReadyReject(NetIdentity identity)
    {
        NetworkTools.EncodeUICom(ref uiCommunicationBuffer, UIPacketType.reject_readyUp);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            if(connectedPlayers[i].id == identity.SteamId)
            {
                connectedPlayers[i].Connection.SendMessage(uiCommunicationBuffer);
                break;
            }
        }
    }
    
    
    /// <summary>
    /// Shared by BroadcastLobbyReadyPacket and SendLobbyReadyRequest; each call re-encodes the
    /// buffer before using it.
    /// </summary>
    byte[] lobbyReadyBuffer = new byte[15];
    public void BroadcastLobbyReadyPacket(LobbyReadyPacket packet)
    {
        
        // The byte ownsFullGame becomes a bool here: any non-zero value counts as owning.
        NetworkTools.EncodeLobbyReadyPacket(ref lobbyReadyBuffer, packet.color, packet.team, packet.ability1, packet.ability2, packet.ability3, packet.usesKeyboardAndMouse, packet.ownsFullGame != 0, packet.steamId);
        for(int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Connection.SendMessage(lobbyReadyBuffer, SendType.Reliable);
        }

    }
    
    byte[] lobbyInitBuffer = new byte[2];
    /// <summary>
    /// Returns early when there are no connections. Each connection it sends to is marked, so
    /// Update's host-only init loop will not send it a second time.
    /// </summary>
    public void BroadcastLobbyInitPacket()
    {
        if (connectedPlayers == null || connectedPlayers.Count == 0)
        {
            return;
        }
        LobbyInit init = new LobbyInit();
        init.nrOfAbilites = (byte)Settings.Get().NumberOfAbilities;
        init.extraByte = 0;
        NetworkTools.EncodeLobbyInit(ref lobbyInitBuffer, init);
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            connectedPlayers[i].Connection.SendMessage(lobbyInitBuffer, SendType.Reliable);
            connectedPlayers[i].haveSentInit_hostonly = true;
        }
    }
    /// <summary>
    /// Sends the ready request only to the lobby owner's connection. It returns false when no
    /// connection belongs to the owner, including when the local player owns the lobby.
    /// </summary>
    public bool SendLobbyReadyRequest(LobbyReadyPacket packet)
    {

        NetworkTools.EncodeLobbyReadyPacket(ref lobbyReadyBuffer, packet.color, packet.team, packet.ability1, packet.ability2, packet.ability3, packet.usesKeyboardAndMouse, packet.ownsFullGame != 0, packet.steamId);
        SteamConnection hostConnection = null;
        for(int i = 0; i < connectedPlayers.Count; i++)
        {
            if (currentLobby.IsOwnedBy(connectedPlayers[i].id))
            {
                hostConnection = connectedPlayers[i];
                break;
            }
        }
        if (hostConnection != null)
        {
            hostConnection.Connection.SendMessage(lobbyReadyBuffer, SendType.Reliable);
            return true;
        }
        return false;
    }
    void OnLevelWasLoaded(int level)
    {
        // May be null in a scene that has no Host. Callers that use networkClient assume a game
        // scene is loaded.
        networkClient = FindObjectOfType<Host>();
    }

    
    /// <summary>
    /// The per-frame order is: receive peer messages, dispatch Steam callbacks, reset the ability
    /// count when alone, send pending lobby inits as host, drop one dead connection, update
    /// recent-player timestamps, and step matchmaking.
    /// </summary>
    private void Update()
    {
        if (socket != null)
        {
            socket.Receive(2048);
        }
        // SteamClient.Init was called with async callbacks off, so lobby and friend callbacks only
        // fire from this call, on the main thread, during Update.
        SteamClient.RunCallbacks();

        

        // Alone in an online lobby, the ability count returns to the settings' true value.
        if(connectedPlayers.Count == 0 && GameLobby.isOnlineGame && GameLobby.nrOfAbilities != Settings.Get().TrueNumberOfAbilities)
        {
            GameLobby.nrOfAbilities = Settings.Get().TrueNumberOfAbilities;
        }
        if (LocalPlayerIsLobbyOwner)
        {
            for(int i = 0; i < connectedPlayers.Count; i++)
            {
                // The break limits the host to one lobby init per frame; any other pending
                // connections are served on later frames.
                if(connectedPlayers[i].Connected && !connectedPlayers[i].haveSentInit_hostonly)
                {
                    LobbyInit init = new LobbyInit();
                    init.nrOfAbilites = (byte)Settings.Get().NumberOfAbilities;
                    init.extraByte = 0;
                    NetworkTools.EncodeLobbyInit(ref lobbyInitBuffer, init);
                    connectedPlayers[i].Connection.SendMessage(lobbyInitBuffer, SendType.Reliable);
                    connectedPlayers[i].haveSentInit_hostonly = true;
                    break;
                }
            }
        }
        for (int i = 0; i < connectedPlayers.Count; i++)
        {
            // A connection that is neither connected nor connecting is dropped. The owner also
            // sends the kick chat, then it is closed and removed. The break handles one per frame,
            // which keeps the removal index valid.
            if (!connectedPlayers[i].Connected && !connectedPlayers[i].Connecting)
            {
                

                
                Debug.Log("dropping player details: " + (connectedPlayers[i].Connection.DetailedStatus()));

                if (LocalPlayerIsLobbyOwner)
                {
                    KickPlayer(i);
                }
                
                connectedPlayers[i].Close();
                
                connectedPlayers.RemoveAt(i);
                break;
            }
        }

        for (int i = 0; i < recentlyJoinedLobbies.Count; i++)
        {
            // −1 marks an account still sharing a lobby. Once that account is missing from
            // currentLobby, the record gets the current real time, which starts its 59-second
            // expiry in UpdateRecentLobbiesList.
            if (recentlyJoinedLobbies[i].timeStamp < 0)
            {
                bool playerInLobby = false;
                foreach (var player in currentLobby.Members)
                {
                    SteamId steamId = player.Id;
                    if ((int)steamId.AccountId == recentlyJoinedLobbies[i].accId)
                    {
                        playerInLobby = true;
                        break;
                    }
                }
                if (!playerInLobby)
                {
                    LobbyOwnerRecord sat = recentlyJoinedLobbies[i];
                    sat.timeStamp = Time.realtimeSinceStartup;
                    recentlyJoinedLobbies[i] = sat;
                }
            }
        }

        // Turning LFM on resets the timer and, for an owner without mods, starts a narrow search.
        // Turning it off makes the owner restore the join settings. While matchmaking, the timer
        // re-triggers a widened search every 30 seconds, and it resets only when that search is
        // launched.
        if (currentlyLookingForPlayers && !currentlyInMatchmaking)
        {
            currentlyInMatchmaking = true;
            timeSinceMatchmakingStarted = 0;
            if (currentLobby.Owner.IsMe)
            {
                if (!CharacterSelectHandler_online.hasMods) {
                    StartMatchmaking(false);
                    Debug.Log("doing a narrow search..");
                }
            }
        }
        else if (!currentlyLookingForPlayers && currentlyInMatchmaking)
        {
            if (currentLobby.Owner.IsMe)
            {
                StopMatchmaking();
            }

            currentlyInMatchmaking = false;
        }
        if (currentlyInMatchmaking)
        {
            timeSinceMatchmakingStarted += Time.deltaTime;
            if (timeSinceMatchmakingStarted > timeBeforeReAutoReJoin)
            {
                if (currentLobby.Owner.IsMe)
                {
                    if (!CharacterSelectHandler_online.hasMods) {
                        StartMatchmaking(true);
                        Debug.Log("doing an expanded search..");
                        timeSinceMatchmakingStarted = 0;
                    }
                }
            }

        }

    }

    /// <summary>
    /// Keeps the lobby friends-only. It stays joinable except during an online game outside the
    /// menus.
    /// </summary>
    private void StopMatchmaking()
    {
        print("Stopped Matchmaking..");
        currentLobby.SetFriendsOnly();
        if (GameLobby.isOnlineGame && !GameSession.inMenus)
        {
            currentLobby.SetJoinable(false);
        }else{
            currentLobby.SetJoinable(true);
        }
            
    }

    /// <summary>
    /// Walks backwards so RemoveAt does not skip entries. Records still at −1 are kept. For
    /// example, a stamp of 100 is removed at time 160 (difference 60 &gt; 59) but kept at 159.
    /// </summary>
    public void UpdateRecentLobbiesList()
    {
        float maxTimeDif= 59;
        for(int i = recentlyJoinedLobbies.Count - 1;i >=0; i--)
        {
            if (recentlyJoinedLobbies[i].timeStamp > 0 && Time.realtimeSinceStartup - recentlyJoinedLobbies[i].timeStamp > maxTimeDif)
            {
                recentlyJoinedLobbies.RemoveAt(i);
            }
        }
    }
    public void RegisterAllInLobbyAsRecentlyPlayed(Lobby lobby)
    {
        foreach(var player in lobby.Members)
        {
            // The local user is excluded, so only other members' account ids are recorded.
            if (!player.IsMe)
            {
                SteamId steamId = player.Id;
                RegisterAsRecentlyPlayedWith(steamId.AccountId);
            }
            
        }

    }
    /// <summary>
    /// An existing record is reset to −1 instead of being added again, so each account id appears
    /// at most once in the list.
    /// </summary>
    public void RegisterAsRecentlyPlayedWith(uint u_accId)
    {
        int accId = (int)u_accId;
        for (int i = 0; i < recentlyJoinedLobbies.Count; i++)
        {
            if(recentlyJoinedLobbies[i].accId == accId)
            {
                LobbyOwnerRecord sat = recentlyJoinedLobbies[i];
                sat.timeStamp = -1;
                recentlyJoinedLobbies[i] = sat;
                return;
            }
        }
        recentlyJoinedLobbies.Add(new LobbyOwnerRecord { accId = accId, timeStamp = -1 });
    }


    /// <summary>
    /// Any record counts, whether the account is still present (−1) or waiting to expire.
    /// </summary>
    public bool JoinedThisLobbyRecently(int accId)
    {
        for(int i = 0; i< recentlyJoinedLobbies.Count; i++)
        {
            if(recentlyJoinedLobbies[i].accId == accId)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Because this is a struct, entries in the list are copied, changed and written back by index.
    /// </summary>
    public struct LobbyOwnerRecord
    {
        public int accId;
        public float timeStamp;

        public LobbyOwnerRecord(int accId, float timeStamp)
        {
            this.accId = accId;
            this.timeStamp = timeStamp;
        }
    }
    List<LobbyOwnerRecord> recentlyJoinedLobbies = new();

    [SerializeField]
    private NamedSpriteList abilityIconsFull;
    [SerializeField]
    private NamedSpriteList abilityIconsDemo;
    /// <summary>
    /// Ability indexes encoded and decoded in this class are positions in whichever of the two
    /// lists this returns.
    /// </summary>
    public NamedSpriteList abilityIcons
    {
        get
        {
            if (!dlc.HasDLC())
            {
                return abilityIconsDemo;
            }
            return abilityIconsFull;
        }
    }
    /// <summary>
    /// A narrow search adds Steam's close-distance filter. If another join started while the query
    /// was awaited, it gives up. Otherwise it tries the results in order, skipping the current
    /// lobby. The first success leaves the old lobby, adopts the new one and sets the team colour.
    /// An empty result returns false without a log line.
    /// </summary>
    async Task<bool> FindAndJoinLobby(LobbyQuery query, bool widenSearch)
    {
        if(widenSearch == false)
        {
            query= query.FilterDistanceClose();
        }
        Lobby[] lobbies = await query.RequestAsync();
        if (isJoiningAlobbyAtm)
        {
            return false;
        }
        if (lobbies != null)
        {
            for(int i = 0; i < lobbies.Length; i++)
            {
                if (currentLobby.Id != lobbies[i].Id)
                {
                    isJoiningAlobbyAtm = true;

                    RoomEnter e = await lobbies[i].Join();

                    if (e == RoomEnter.Success)
                    {
                        currentLobby.Leave();
                        currentLobby = lobbies[i];

                        CharacterSelectHandler_online.SetTeamColor(currentLobby.MemberCount - 1);
                        isJoiningAlobbyAtm = false;
                        return true;
                    }
                    else
                    {
                        print("could not join lobby : " + e.ToString());
                        print("trying the next one..");
                        isJoiningAlobbyAtm = false;
                    }
                }
            }
        }
        else
        {
            if (!widenSearch)
            {
                print("no close lobbies available");
            }
            else
            {
                print("no far lobbies available");
            }
        }
        return false;
    }

    /// <summary>
    /// Used when the own lobby already has other members. It joins a target lobby only long enough
    /// to post "joinLobby:&lt;own lobby id&gt;", then leaves. Members of the target act on that
    /// chat in OnChatMessageCallback and come over. It does not set isJoiningAlobbyAtm.
    /// </summary>
    async Task<bool> FindAndMergeToYourLobby(LobbyQuery query, bool widenSearch)
    {
        if (widenSearch == false)
        {
            query = query.FilterDistanceClose();
        }
        Lobby[] lobbies = await query.RequestAsync();
        if (lobbies != null)
        {
            for (int i = 0; i < lobbies.Length; i++)
            {
                if (currentLobby.Id != lobbies[i].Id)
                {
                   
                    RoomEnter e = await lobbies[i].Join();

                    if (e == RoomEnter.Success)
                    {
                        lobbies[i].SendChatString("joinLobby:" + currentLobby.Id.ToString());
                        lobbies[i].Leave();
                        //this is for a different lobby, the event with chat string is automatically higher priority and will be called first
                        return true;
                    }
                    else
                    {
                        print("could not join lobby : " + e.ToString());
                        print("trying the next one..");
                    }
                }
            }
        }
        else
        {
            if (!widenSearch)
            {
                print("no close lobbies available");
            }
            else
            {
                print("no far lobbies available");
            }
        }
        return false;
        
    }
    double timeSinceMatchmakingStarted = 0d;
    /// <summary>
    /// Static, like currentlyLookingForPlayers, which UpdateLobbyPublicFlag sets from the lobby's
    /// "LFM" data; Update compares the two each frame.
    /// </summary>
    static bool currentlyInMatchmaking = false;
    public static bool currentlyLookingForPlayers = false;

    private void pauseMatchmaking()
    {//This is on the assumption that if you just joined a lobby you're unlikely to have it changed by someone joining soon after, this also helps with races.
        // With the 30-second threshold, this sets the timer to 22.
        timeSinceMatchmakingStarted = (timeBeforeReAutoReJoin - 8);
    }
    /// <summary>
    /// Runs a close search first, then a far search when widening. Queries return up to 30 lobbies
    /// with the same version and enough free slots for every current member. They exclude up to 30
    /// recently played account ids. If nothing is found, the own lobby goes public and is tagged
    /// with "oldLobby" so others can find it.
    /// </summary>
    async void StartMatchmaking(bool widenSearch)
    {
        print("Started Matchmaking..");
        currentLobby.SetFriendsOnly();
        currentLobby.SetData("accId", ((int)(SteamClient.SteamId.AccountId)).ToString());
        UpdateRecentLobbiesList();
        // More than one member means merging others into this lobby instead of moving the local
        // player alone.
        bool multiLobby = (currentLobby.MemberCount > 1);
        try
        {
            var farQuery = SteamMatchmaking.LobbyList
                .WithMaxResults(30)
                .WithKeyValue("version", Constants.version)
                .WithSlotsAvailable(currentLobby.MemberCount);
            for (int i = 0; i < recentlyJoinedLobbies.Count && i < 30; i++)
            {
                farQuery = farQuery.WithNotEqual("accId", recentlyJoinedLobbies[i].accId);
            }
            var closeQuery = farQuery.WithNotEqual("oldLobby", 1);//if someone tells us that they are joining our matchmaking lobby, target lobby needs more members


            bool success;
            if (multiLobby)
            {
                success = await FindAndMergeToYourLobby(closeQuery, false);
            }
            else
            {
                success = await FindAndJoinLobby(closeQuery, false);
            }
            // A merge pauses matchmaking so the incoming members can arrive; a plain join simply
            // ends this search.
            if (success && multiLobby)
            {
                pauseMatchmaking();
                return;
            }
            if (success)
            {
                return;
            }
            if (widenSearch)
            {

                if (multiLobby)
                {
                    success = await FindAndMergeToYourLobby(farQuery, true);
                }
                else
                {
                    success = await FindAndJoinLobby(farQuery, true);
                }
                if (success && multiLobby)
                {
                    pauseMatchmaking();
                    return;
                }
                if (success)
                {

                    return;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(e.ToString());
            Debug.Log("Error fetching multiplayer lobbies");
            currentLobby.SetData("LFM", "0");
            currentlyInMatchmaking = false;
            currentlyLookingForPlayers = false;
            timeSinceMatchmakingStarted = 0;
            return;
        }
        //we only get here if no lobbies are found
        Debug.Log("setting own lobby public");
        // Reached only when every search came up empty. "oldLobby" is "1" after a widened search,
        // and close queries skip such lobbies.
        currentLobby.SetPublic();
        if (widenSearch)
        {
            currentLobby.SetData("oldLobby", "1");
        }
        else
        {
            currentLobby.SetData("oldLobby", "0");
        }
    }

    
    /// <summary>
    /// Rebuilds both lists in step. A slot beyond nrOfAbilities or with an out-of-range index is
    /// skipped, so later abilities shift down. For example, with 3 abilities and an invalid
    /// ability2, the lists hold ability1 then ability3.
    /// </summary>
    static void ChangePlayerAbilites(Player player, byte ability1, byte ability2, byte ability3, int nrOfAbilities, NamedSpriteList abilityIcons)
    {
        player.Abilities.Clear();
        player.AbilityIcons.Clear();
        if (nrOfAbilities > 0 && IsValidAbilityIndex(abilityIcons, ability1))
        {
            player.Abilities.Add(abilityIcons.sprites[ability1].associatedGameObject);
            player.AbilityIcons.Add(abilityIcons.sprites[ability1].sprite);
        }
        if (nrOfAbilities > 1 && IsValidAbilityIndex(abilityIcons, ability2))
        {
            player.Abilities.Add(abilityIcons.sprites[ability2].associatedGameObject);
            player.AbilityIcons.Add(abilityIcons.sprites[ability2].sprite);
        }
        if (nrOfAbilities > 2 && IsValidAbilityIndex(abilityIcons, ability3))
        {
            player.Abilities.Add(abilityIcons.sprites[ability3].associatedGameObject);
            player.AbilityIcons.Add(abilityIcons.sprites[ability3].sprite);
        }
    }
    private static bool IsValidAbilityIndex(NamedSpriteList abilityIcons, byte index)
    {
        // A byte cannot be negative, so only the upper bound against the sprite count is checked.
        return abilityIcons != null && abilityIcons.sprites != null && index < System.Linq.Enumerable.Count(abilityIcons.sprites);
    }
    /// <summary>
    /// CheckForMods runs first so hasMods is current. LFM "1" switches matchmaking on, and a modded
    /// client leaves the lobby with a message. Any other value, including a missing key, switches
    /// it off.
    /// </summary>
    public static void UpdateLobbyPublicFlag(Lobby lobby)
    {
        CharacterSelectHandler_online.CheckForMods();
        if (lobby.GetData("LFM") == "1")
        {
            if (CharacterSelectHandler_online.hasMods)
            {
                instance.LeaveLobby();
                ErrorHandlingTextDisconnect.SetMainMenuLogMessage("That wasn't a bug. Please disable your mods before using matchmaking");
            }
            currentlyLookingForPlayers = true;
        }
        else
        {
            currentlyLookingForPlayers = false;
        }
    }


    /// <summary>
    /// Does nothing in menus. Otherwise it clears the clients and de-initialises the static handle,
    /// saves a replay if the game had not ended, runs the pre-load step and switches to ability
    /// select at once.
    /// </summary>
    public static void ForceBacktoAbilitySelect_instant()
    {
        if (GameSession.inMenus)//return to ability select
        {
            return;
        }

        networkClientHandle.ClearClients();
        networkClientHandle.DeInit();

        if (!GameSessionHandler.HasGameEnded())
        {
            
            instance?.networkClient?.SaveReplay();
        }

        Updater.PreLevelLoad();

        CharacterStatsList.ForceBackToAbilitySelectImmediately();
    }
    /// <summary>
    /// Unlike the instant variant, this keeps the client list. When the game is running it goes
    /// back through a fade transition.
    /// </summary>
    public static void ForceBacktoAbilitySelect()
    {
        if (GameSession.inMenus)//return to ability select
        {
            return;
        }

        networkClientHandle.DeInit();

        if (!GameSessionHandler.HasGameEnded())
        {
            
            instance?.networkClient?.SaveReplay();
        }
        Updater.PreLevelLoad();


        if (!GameSessionHandler.GameIsPaused)
        {
            CharacterStatsList.ForceBackToAbilitySelectTransitionFade();
        }
        else
        {
            
            //its easier to time by using the main thread if the game is already frozen
            CharacterStatsList.ForceBackToAbilitySelect();
        }
        return;
    }
    /// <summary>
    /// Uses the static startParameters as last filled. It de-initialises the client, ends the game
    /// when at most one player is listed, and drops non-local players without a connection. It then
    /// reapplies every slot's abilities and loads the stored level, immediately when unpaused or
    /// through ForceNextLevelLoad when paused.
    /// </summary>
    public static void ForceLoadNextLevel()
    {
       
        networkClientHandle.DeInit();

        StartRequestPacket parameters = startParameters;
        var players = PlayerHandler.Get().PlayerList();
        if (parameters.nrOfPlayers <= 1)//this isn't used right now i think, we won't let you host a game alone, only with bots
        {
            GameSessionHandler.LeaveGame(true, false);
            return;
        }



        // Walks backwards because players are removed by index during the loop.
        for (int i = players.Count - 1; i >= 0; i--)
        {
            if (!players[i].IsLocalPlayer)
            {
                bool playerFound = false;
                for(int j = 0; j < instance.connectedPlayers.Count; j++)
                {
                    if (instance.connectedPlayers[j].id == players[i].steamId)
                    {
                        playerFound = true;
                    }
                }
                if(!playerFound)
                {
                    players.RemoveAt(i);
                    Debug.Log("dropping player because they were disconnected");
                }
            }
        }

        for (int i = 0; i < players.Count; i++)
        {
            // A player's slot number picks which set of three ability fields it receives from the
            // packet.
            switch (players[i].Id)
            {
                case 1:
                    ChangePlayerAbilites(players[i], parameters.p1_ability1, parameters.p1_ability2, parameters.p1_ability3, parameters.nrOfAbilites, instance.abilityIcons);
                    break;
                case 2:
                    ChangePlayerAbilites(players[i], parameters.p2_ability1, parameters.p2_ability2, parameters.p2_ability3, parameters.nrOfAbilites, instance.abilityIcons);
                    break;
                case 3:
                    ChangePlayerAbilites(players[i], parameters.p3_ability1, parameters.p3_ability2, parameters.p3_ability3, parameters.nrOfAbilites, instance.abilityIcons);
                    break;
                case 4:
                    ChangePlayerAbilites(players[i], parameters.p4_ability1, parameters.p4_ability2, parameters.p4_ability3, parameters.nrOfAbilites, instance.abilityIcons);
                    break;
            }
        }
        
        GameSession.SetCurrentLevel(parameters.currentLevel);
        if (!GameSessionHandler.GameIsPaused)
        {
            CharacterStatsList.ForceNextLevelImmediately();

        }
        else
        {
            CharacterStatsList.ForceNextLevelLoad();
        }
        return;
    }
}
