/*
 * Tracks in-game events and grants Steam achievements on the local machine. InitializeAchievements
 * loads each achievement handle and its unlocked state from SteamUserStats into arrays indexed by
 * AchievementEnum, and TryAwardAchievement triggers one and marks it so later calls do nothing.
 * Gameplay code reports events through the static Register methods and the round and game hooks,
 * which forward to the scene instance set in Awake. Update polls per-frame conditions such as idle
 * input, clone count, smoke explosion streaks, multi-kills and kills after a time stop. OnWinRound
 * and onStartedAGame check loadout and outcome conditions once per event.
 */
using Steamworks.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;
using BoplFixedMath;

public class AchievementHandler : MonoBehaviour
{
    /// <summary>
    /// Static, so the Steam lookup in InitializeAchievements runs once for the life of the process
    /// rather than once per scene.
    /// </summary>
    static bool isInitialized = false;
    public bool isTestStage = false;
    private Player.InputProfile[] inputProfiles;
    private bool[] playerIsAfk;
    public NamedSpriteList abilityIcons;
    /// <summary>
    /// Target of every static forwarder below; Awake overwrites it, so the most recently awakened
    /// handler receives the calls, and a forwarder called before any Awake throws a
    /// NullReferenceException.
    /// </summary>
    static AchievementHandler instance;

    /// <summary>
    /// Only the caster of the most recent explosion is checked in Update; the streak counter itself
    /// counts explosions from every caster together.
    /// </summary>
    public int lastSmokeExplosionCasterPlayerId;
    private int smokeExplosions = 0;
    private float timeSinceLastSmokeExplosion = 0;
    /// <summary>
    /// In seconds, compared with accumulated Time.deltaTime; a gap longer than this resets the
    /// streak.
    /// </summary>
    const float maxTimeInBetweenExplosions = 0.4f;
    /// <summary>
    /// Player id passed to RegisterTimeStopEnded, and that player's Kills at that moment, used
    /// together as the baseline for the two-kill check.
    /// </summary>
    private int timeStopperId;
    private int killsWhenTimeStopEnded;


    /// <summary>
    /// Each value is cast to int to index achievementNames, achievements and isAchieved, so these
    /// must keep the same order.
    /// </summary>
    public enum AchievementEnum
    {
        WinAGameWith3Dashes,
        WinAGameAgainstAPlayerWith3Dashes,
        WinAGameWithoutDoingAnything,
        PlayAGameWhereEveryoneOnlyPickedBlinkGuns,
        PlayAGameWhereEveryPlayerSelectedOnlyRANDOM,
        CloneYourself16Times,
        GrowthRayYourself,
        GetAKillWithTheEngineAbility,
        LandALongRangeArrow,
        BuildATowerOfMachoSlime,
        WinAGameWithNoOffensiveAbilities,
        StayInDrillFormFor10Seconds,
        MoonwalkLikeABoss,
        CreateAVeryBigBlackHole,
        CreateAWhiteHole,
        create10consecutiveSmokeExplosions,
        ClearTheTutorialInLessThan9Seconds,
        HoldAGrenadeUntilItExplodes,
        KillTwoPlayersAtOnce,
        KillThreePlayersAtTheSameTime,
        HaveAGameEndInA4personDraw,
        Get2KillsRightAfterATimeStopHasEnded,
        Get2KillsWith1UseOfRock,
        WinA1v3,
        Reach100Wins,
        GustAGrenadeIntoAPlayer,
        EatAPlayer,
        Eat3Players,
    }

    /// <summary>
    /// Matched by exact string against each Steam achievement Identifier in InitializeAchievements;
    /// an entry with no match keeps a default handle and stays unachieved.
    /// </summary>
    static string[] achievementNames = new string[]
    {
        "WinAGameWith3Dashes",
        "WinAGameAgainstAPlayerWith3Dashes",
        "WinAGameWithoutDoingAnything",
        "PlayAGameWhereEveryoneOnlyPickedBlinkGuns",
        "PlayAGameWhereEveryPlayerSelectedOnlyRANDOM",
        "CloneYourself16Times",
        "GrowthRayYourself",
        "GetAKillWithTheEngineAbility",
        "LandALongRangeArrow",
        "BuildATowerOfMachoSlime",
        "WinAGameWithNoOffensiveAbilities",
        "StayInDrillFormFor10Seconds",
        "MoonwalkLikeABoss",
        "CreateAVeryBigBlackHole",
        "CreateAWhiteHole",
        "create10consecutiveSmokeExplosions",
        "ClearTheTutorialInLessThan9Seconds",
        "HoldAGrenadeUntilItExplodes",
        "KillTwoPlayersAtOnce",
        "KillThreePlayersAtTheSameTime",
        "HaveAGameEndInA4personDraw",
        "Get2KillsRightAfterATimeStopHasEnded",
        "Get2KillsWith1UseOfRock",
        "WinA1v3",
        "Reach100Wins",
        "GustAGrenadeIntoAPlayer",
        "EatAPlayer",
        "Eat3Players"
    };




    /// <summary>
    /// Both arrays are sized from achievementNames, so adding an achievement means extending the
    /// enum and the name list together.
    /// </summary>
    static Steamworks.Data.Achievement[] achievements = new Steamworks.Data.Achievement[achievementNames.Length];
    static bool[] isAchieved = new bool[achievementNames.Length];
    /// <summary>
    /// Fixed-point value 10, the threshold the StayInDrillFormFor10Seconds name refers to.
    /// </summary>
    public static Fix timeInDrillBeforeAcheivementIsAwarded = (Fix)10L;
    /// <summary>
    /// Kills per player id 1 to 4, stored at id minus 1, filled by RegisterKill and cleared in
    /// Update, so only kills reported between two Update calls count as simultaneous.
    /// </summary>
    static int[] killsThisFrame = new int[4];
    public static void InitializeAchievements()
    {
        if (isInitialized) return;
        isInitialized = true;
        // For each Steam achievement every name is compared, so an achievement is linked to the
        // slot whose name equals its Identifier.
        foreach (var steamAchievement in SteamUserStats.Achievements)
        {
            for (int i = 0; i < achievementNames.Length; i++)
            {
                if (achievementNames[i].Equals(steamAchievement.Identifier))
                {
                    isAchieved[i] = steamAchievement.State;
                    achievements[i] = steamAchievement;
                }
            }
        }
    }
    /// <summary>
    /// All three conditions must hold: not already marked, the DLC check passes, and no replay is
    /// playing. Marking isAchieved right after Trigger turns repeated calls from per-frame checks
    /// into no-ops.
    /// </summary>
    public static void TryAwardAchievement(AchievementEnum achievement)
    {
        if (!isAchieved[(int)achievement] && SteamManager.instance.dlc.HasDLC() && !GameLobby.isPlayingAReplay)
        {
            achievements[(int)achievement].Trigger();
            isAchieved[(int)achievement] = true;
        }
    }
    public static bool IsAchieved(AchievementEnum achievement)
    {
        return isAchieved[(int)achievement];
    }
    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Outside a test stage Start does not load Steam data, so InitializeAchievements must
        // already have run or the arrays keep their defaults.
        if (isTestStage)
        {
            InitializeAchievements();
        }
        // Far above the one-second window checked in Update, so the time-stop achievement cannot
        // fire before RegisterTimeStopEnded resets it to 0.
        timeSinceTimeStopEnded = 10000000f;
        // The idle-tracking arrays exist only while this achievement is open; Update and
        // OnWinRound touch them only under the same check.
        if (!IsAchieved(AchievementEnum.WinAGameWithoutDoingAnything))
        {
            inputProfiles = new Player.InputProfile[PlayerHandler.Get().PlayerList().Count];
            playerIsAfk = new bool[inputProfiles.Length];
            for (int i = 0; i < PlayerHandler.Get().PlayerList().Count; i++)
            {
                inputProfiles[i] = new Player.InputProfile();
                // The snapshot starts with the player's mouse setting, and every player starts
                // marked idle until Update sees their input change.
                inputProfiles[i].UsesMouse = PlayerHandler.Get().PlayerList()[i].GetRawInputProfile().UsesMouse;
                playerIsAfk[i] = true;
            }
        }
    }
    void onStartedAGame()
    {
        PlayerHandler playerHandler = PlayerHandler.Get();
        List<Player> players = playerHandler.PlayerList();
        // Loadout achievements need at least two teams, so a session with one team or none is
        // skipped.
        if (playerHandler.NumberOfTeams() <= 1) return;
        if (!IsAchieved(AchievementEnum.PlayAGameWhereEveryoneOnlyPickedBlinkGuns))
        {
            bool acheivedDakka = true;
            // Every player must have exactly three icons, each resolving through abilityIcons to a
            // sprite named "Blink gun"; a null icon or other name clears the flag, and the break
            // only ends that player's scan. Example: two players with three Blink guns each award
            // it, while a player with two Blink guns fails the count test.
            for (int i = 0; i < players.Count; i++)
            {
                List<Sprite> icons = players[i].AbilityIcons;
                if (icons.Count != 3)
                {
                    acheivedDakka = false;
                }
                for (int j = 0; j < icons.Count; j++)
                {
                    if (icons[j] == null || abilityIcons.sprites[abilityIcons.IndexOf(icons[j])].name != "Blink gun")
                    {
                        acheivedDakka = false;
                        break;
                    }
                }
            }
            if (acheivedDakka)
            {
                TryAwardAchievement(AchievementEnum.PlayAGameWhereEveryoneOnlyPickedBlinkGuns);
            }
        }
        if (!IsAchieved(AchievementEnum.PlayAGameWhereEveryPlayerSelectedOnlyRANDOM))
        {
            bool achievedRandomAbilities = true;
            // Same test as the block above, with the sprite name "Random" instead.
            for (int i = 0; i < players.Count; i++)
            {
                List<Sprite> icons = players[i].AbilityIcons;
                List<GameObject> abilities = players[i].Abilities;
                if (icons.Count != 3)
                {
                    achievedRandomAbilities = false;
                }
                for (int j = 0; j < icons.Count; j++)
                {
                    if (icons[j] == null || abilityIcons.sprites[abilityIcons.IndexOf(icons[j])].name != "Random")
                    {
                        achievedRandomAbilities = false;
                        break;
                    }
                }
            }
            if (achievedRandomAbilities)
            {
                TryAwardAchievement(AchievementEnum.PlayAGameWhereEveryPlayerSelectedOnlyRANDOM);
            }
        }
    }

    /// <summary>
    /// Counts players whose Team equals team; with teams 1, 2, 2, 2 it returns 1 for team 1 and 3
    /// for team 2.
    /// </summary>
    int numberOfPlayersInTeam(int team)
    {
        List<Player> players = PlayerHandler.Get().PlayerList();
        int numberOfPlayersInTeam = 0;
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].Team == team)
            {
                numberOfPlayersInTeam++;
            }
        }
        return numberOfPlayersInTeam;
    }

    void OnWinRound()
    {
        PlayerHandler playerHandler = PlayerHandler.Get();
        List<Player> players = playerHandler.PlayerList();
        int teamCount = playerHandler.NumberOfTeams();
        Player winner = null;
        // With one team there are no opponents, so no round achievement is checked.
        if (teamCount == 1) return;

        //Check if you won
        bool youWon = false;
        // winner ends as the last local player flagged WonThisRound; when there is none the method
        // returns at the youWon test below.
        for (int i = 0; i < players.Count; i++)
        {
            Player player = players[i];
            if (player.WonThisRound && player.IsLocalPlayer)
            {
                youWon = true;
                winner = player;
            }
        }

        //Check if a team won
        bool aTeamWon = false;
        int previousTeam = -1;
        // aTeamWon becomes true when a winning player's team differs from the previous winning
        // player's team, so it marks winners spread over more than one team.
        for (int i = 0; i < players.Count; i++)
        {
            Player player = players[i];
            if (player.WonThisRound)
            {
                if (previousTeam != player.Team && previousTeam != -1) aTeamWon = true;
                previousTeam = player.Team;
            }
        }
        if (!youWon)
            return;

        // Checked before the team test, so a local winner with 100 or more GamesWon earns it even
        // when winners span several teams.
        if (!IsAchieved(AchievementEnum.Reach100Wins))
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i].WonThisRound && players[i].IsLocalPlayer && players[i].GamesWon >= 100)
                {
                    TryAwardAchievement(AchievementEnum.Reach100Wins);
                }
            }

        }

        // The remaining checks run only when all winners share one team.
        if (aTeamWon) return;


        // Two teams, four players and a winner with no teammate form a one-versus-three; example:
        // teams 1, 2, 2, 2 with the team 1 player winning.
        if (!IsAchieved(AchievementEnum.WinA1v3) && teamCount == 2 && playerHandler.NumberOfPlayers() == 4 && numberOfPlayersInTeam(winner.Team) == 1)
        {
            TryAwardAchievement(AchievementEnum.WinA1v3);
        }
        if (!IsAchieved(AchievementEnum.WinAGameWithoutDoingAnything))
        {
            // Update marks every non-local player as not idle, so only a local player whose input
            // never changed, who won and who had no teammate qualifies.
            for (int i = 0; i < playerIsAfk.Length; i++)
            {
                Player player = players[i];
                if (playerIsAfk[i] && player.WonThisRound && numberOfPlayersInTeam(player.Team) == 1)
                {
                    TryAwardAchievement(AchievementEnum.WinAGameWithoutDoingAnything);
                    break;
                }
            }
        }
        if (!IsAchieved(AchievementEnum.WinAGameWith3Dashes))
        {
            List<Player> playerList = playerHandler.PlayerList();
            bool activateAchievement = true;
            // A winner qualifies with exactly three icons all named "Dash"; the first qualifying
            // winner triggers it and ends the scan.
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].WonThisRound)
                {
                    List<Sprite> icons = playerList[i].AbilityIcons;
                    if (icons.Count != 3)
                    {
                        activateAchievement = false;
                    }
                    for (int j = 0; j < icons.Count; j++)
                    {
                        if (icons[j] == null || abilityIcons.sprites[abilityIcons.IndexOf(icons[j])].name != "Dash")
                        {
                            activateAchievement = false;
                            break;
                        }
                    }
                    if (activateAchievement)
                    {
                        TryAwardAchievement(AchievementEnum.WinAGameWith3Dashes);
                        break;
                    }
                }
            }
        }
        if (!IsAchieved(AchievementEnum.WinAGameAgainstAPlayerWith3Dashes))
        {
            List<Player> playerList = playerHandler.PlayerList();
            // Any player who is not alive and has exactly three "Dash" icons qualifies; the flag
            // is recomputed for each such player.
            for (int i = 0; i < playerList.Count; i++)
            {
                if (!playerList[i].IsAlive)
                {
                    List<Sprite> icons = playerList[i].AbilityIcons;
                    bool activateAchievement = icons.Count == 3;
                    for (int j = 0; j < icons.Count; j++)
                    {
                        if (icons[j] == null || abilityIcons.sprites[abilityIcons.IndexOf(icons[j])].name != "Dash")
                        {
                            activateAchievement = false;
                        }
                    }
                    if (activateAchievement)
                    {
                        TryAwardAchievement(AchievementEnum.WinAGameAgainstAPlayerWith3Dashes);
                    }
                }
            }
        }
        if (!IsAchieved(AchievementEnum.WinAGameWithNoOffensiveAbilities))
        {
            List<Player> playerList = playerHandler.PlayerList();
            bool achievementCondition = true;
            int aliveCount = 0;
            // Requires exactly one survivor; the winner's icons must then all be non-null with
            // isOffensiveAbility false.
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].IsAlive)
                    aliveCount++;
            }
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].WonThisRound && aliveCount == 1)
                {
                    List<Sprite> icons = playerList[i].AbilityIcons;
                    for (int j = 0; j < icons.Count; j++)
                    {
                        if (icons[j] == null || abilityIcons.sprites[abilityIcons.IndexOf(icons[j])].isOffensiveAbility)
                        {
                            achievementCondition = false;
                            break;
                        }
                    }
                    if (achievementCondition)
                    {
                        TryAwardAchievement(AchievementEnum.WinAGameWithNoOffensiveAbilities);
                        // Returning ends OnWinRound, as this is its last check.
                        return;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Static entry points like this one forward to instance so callers need no reference to the
    /// component.
    /// </summary>
    public static void CheckAchievementsOnWinRound()
    {
        instance.OnWinRound();
    }
    public static void OnRoundEnded()
    {
        // The null-conditional calls skip saving when SteamManager.instance or its networkClient
        // is null.
        SteamManager.instance?.networkClient?.SaveReplay();
    }
    public static void OnStartedAGame()
    {
        instance.onStartedAGame();
    }
    /// <summary>
    /// Each report lengthens the streak and restarts its gap timer; Update awards at 10 explosions
    /// when the last caster is local.
    /// </summary>
    public static void RegisterSmokeExplosion(int playerId)
    {
        instance.smokeExplosions++;
        instance.timeSinceLastSmokeExplosion = 0;
        instance.lastSmokeExplosionCasterPlayerId = playerId;
    }
    void Update()
    {
        // Once the game has ended no per-frame achievement is tracked, including the idle
        // comparison.
        if (GameSessionHandler.HasGameEnded())
            return;
        List<Player> players = PlayerHandler.Get().PlayerList();
        if (!IsAchieved(AchievementEnum.WinAGameWithoutDoingAnything))
        {
            for (int i = 0; i < players.Count; i++)
            {
                Player player = players[i];
                if (player.IsLocalPlayer)
                {
                    // Mouse position is ignored, so only other input changes clear the idle flag;
                    // the comparison runs before the Clone call that uses the same snapshot.
                    if (!player.GetRawInputProfile().Equals_ignoringMousePos(inputProfiles[i]))
                    {
                        playerIsAfk[i] = false;
                    }
                    player.GetRawInputProfile().Clone(inputProfiles[i]);
                }
                else
                    playerIsAfk[i] = false;
            }
        }
        if (!IsAchieved(AchievementEnum.CloneYourself16Times))
        {
            for (int i = 0; i < players.Count; i++)
            {
                if (players[i].IsLocalPlayer && players[i].playersAndClonesStillAlive >= 16)
                {
                    // Counts the local player's body plus clones still alive, so 16 or more at
                    // once in any frame is enough.
                    TryAwardAchievement(AchievementEnum.CloneYourself16Times);
                }
            }
        }
        if (!IsAchieved(AchievementEnum.create10consecutiveSmokeExplosions))
        {
            // Example: explosions 0.3 s apart keep the count growing, but a 0.5 s gap drops it to
            // 0 and the streak restarts; the timer advances only while this achievement is open.
            timeSinceLastSmokeExplosion += UnityEngine.Time.deltaTime;
            if (timeSinceLastSmokeExplosion > maxTimeInBetweenExplosions)
            {
                smokeExplosions = 0;
            }
            Player caster = PlayerHandler.Get().GetPlayer(lastSmokeExplosionCasterPlayerId);
            if (smokeExplosions >= 10 && caster != null && caster.IsLocalPlayer)
            {
                TryAwardAchievement(AchievementEnum.create10consecutiveSmokeExplosions);
            }
        }


        if (!IsAchieved(AchievementEnum.KillThreePlayersAtTheSameTime) || !IsAchieved(AchievementEnum.KillTwoPlayersAtOnce))
        {
            // Slot i holds kills for player id i + 1; two kills in one frame award
            // KillTwoPlayersAtOnce, and three award both.
            for (int i = 0; i < killsThisFrame.Length; i++)
            {
                Player player = PlayerHandler.Get().GetPlayer(i + 1);
                if (killsThisFrame[i] >= 2 && player != null && player.IsLocalPlayer)
                {
                    TryAwardAchievement(AchievementEnum.KillTwoPlayersAtOnce);
                }
                if (killsThisFrame[i] >= 3 && player != null && player.IsLocalPlayer)
                {
                    TryAwardAchievement(AchievementEnum.KillThreePlayersAtTheSameTime);
                }
            }
            // Clearing here makes the counts per frame; this runs only while at least one of the
            // two multi-kill achievements is open.
            for (int i = 0; i < killsThisFrame.Length; i++)
                killsThisFrame[i] = 0;
        }
        if (!IsAchieved(AchievementEnum.Get2KillsRightAfterATimeStopHasEnded))
        {
            // The window clock is frozen while time is stopped and runs only afterwards.
            if (!GameTime.IsTimeStopped())
            {
                timeSinceTimeStopEnded += Time.deltaTime;
            }
            // Within one second, the stopping player must be local, alive and have at least two
            // kills more than at the end of the stop; Kills of 3 then needs 5.
            if (timeSinceTimeStopEnded < 1.0f)
            {
                Player player = PlayerHandler.Get().GetPlayer(timeStopperId);
                if (player != null && player.IsLocalPlayer && player.IsAlive && player.Kills >= killsWhenTimeStopEnded + 2)
                {
                    TryAwardAchievement(AchievementEnum.Get2KillsRightAfterATimeStopHasEnded);
                }
            }
        }
    }
    /// <summary>
    /// Restarts the one-second window and records the caster and its current Kills as the baseline.
    /// </summary>
    public static void RegisterTimeStopEnded(int casterId)
    {
        instance.timeSinceTimeStopEnded = 0;
        instance.timeStopperId = casterId;
        instance.killsWhenTimeStopEnded = PlayerHandler.Get().GetPlayer(casterId).Kills;
    }
    public static void RegisterKill(int playerId)
    {
        // Ids outside 1 to 4 have no slot in killsThisFrame and are ignored.
        if (playerId < 1 || playerId > 4)
            return;
        killsThisFrame[playerId - 1]++;
    }

    /// <summary>
    /// Initial value, replaced in Start by another value also far above the one-second window.
    /// </summary>
    float timeSinceTimeStopEnded = 1e8f;
}
