/*
 * Sets up a match from the launch arguments and runs its round loop. Awake builds the shared
 * player list and gives each player a colour. Init fills every player with three random-ability
 * slots and calls startGame, which resets per-round stats and calls Spawnplayers. Spawnplayers
 * pairs team-sorted players with tagged spawn points and gives each new slime its ability objects
 * and three ready indicators. UpdateSim then waits until at most one player is alive, lets
 * delayBeforeLevelSwap pass and loads the next scene, advancing the static levelToLoad.
 */
using BoplFixedMath;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using static UnityEngine.EventSystems.EventTrigger;
using Unity.VisualScripting;

public partial class POCHandler : MonoUpdatable
{
    /// <summary>
    /// Static, so it keeps its value across scene loads; UpdateSim loads build index levelToLoad +
    /// 1, so the value 1 loads scene 2.
    /// </summary>
    public static int levelToLoad = 1;
    int localPlayerId;
    private SlimeController[] playerObjects;
    public List<GameObject> AbilityReadyIndicators;
    public GameObject playerPrefab;
    public NamedSpriteList AbilityIcons;
    public GameObject Level;
    public GameObject abilityRootObject;
    public GameObject RandomAbilityPrefab;
    /// <summary>
    /// Indexed by position in the player list in Awake, so every player needs an entry; the array
    /// holds four.
    /// </summary>
    public Material[] colors = new Material[4];
    
    /// <summary>
    /// Seconds of sim time, counted in timeSinceAllDead, that must pass once at most one player is
    /// alive before the next scene loads.
    /// </summary>
    Fix delayBeforeLevelSwap = 3;
    Fix timeSinceAllDead = Fix.Zero;

    bool gameHasStarted;

    private void Awake()
    {
        Updater.RegisterUpdatable(this);
        Shader.SetGlobalFloat("_Timestop01", 1f);
        string[] args = Environment.GetCommandLineArgs();
        localPlayerId = 1;
        // Counts the IPn= arguments, one player each; zero falls back to a four-player local default
        // with player 1.
        int playerCount = 0;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("IP1="))
            {
                playerCount++;
            }
            else if (args[i].StartsWith("IP2="))
            {
                playerCount++;
            }
            else if (args[i].StartsWith("IP3="))
            {
                playerCount++;
            }
            else if (args[i].StartsWith("IP4="))
            {
                playerCount++;
            }
            else if (args[i].StartsWith("PLAYERID="))
            {
                // Takes everything after the prefix as the id; int.Parse throws on a non-numeric
                // value. A PLAYERID is overridden when no IPn= arguments were given, since the
                // fallback below resets it to 1.
                localPlayerId = int.Parse(args[i].Substring("PLAYERID=".Length));
            }
        }
        if (playerCount == 0)
        {
            playerCount = 4;
            localPlayerId = 1;
        }

        List<Player> playerList = PlayerHandler.Get().PlayerList();
        // Adds only the players missing from the existing list, with ids counting from one: an
        // empty list and playerCount 2 give ids 1 and 2, while a list already holding two players
        // gets nothing new.
        for (int i = playerList.Count; i < playerCount; i++)
        {
            // Only this machine's player (PLAYERID=) is local, on keyboard and mouse.
            Player player = new Player(i + 1, i);
            player.IsLocalPlayer = player.Id == localPlayerId;
            player.UsesKeyboardAndMouse = player.IsLocalPlayer;
            playerList.Add(player);
        }
        for (int i = 0; i < playerList.Count; i++)
        {
            playerList[i].Color = colors[i];
            playerList[i].playersAndClonesStillAlive = 1;
        }
        PlayerHandler.Get().SetPlayerList(playerList);
    }

    public override void Init()
    {
        // Each player gets three copies of the random-ability prefab; Spawnplayers replaces each
        // one with a randomly drawn ability when it finds the RandomAbility component.
        int amountOfAbilities = 3;
        IList<Player> playerList = PlayerHandler.Get().PlayerList();
        for (int i = 0; i < playerList.Count; i++)
        {
            playerList[i].Abilities.Clear();
            for (int j = 0; j < amountOfAbilities; j++)
            {
                playerList[i].Abilities.Add(RandomAbilityPrefab);
            }
        }

        startGame();
    }
    public override void UpdateSim(Fix SimDeltaTime)
    {
        if (gameHasStarted)
        {
            var playerList = PlayerHandler.Get().PlayerList();
            int playersStillAlive = 0;
            for (int i = 0; i < playerList.Count; i++)
            {
                if (playerList[i].IsAlive)
                {
                    playersStillAlive++;
                }
            }

            // Zero or one survivor ends the round; the timer grows only while this holds and is
            // compared strictly, so the swap happens on the first step past the delay.
            if (playersStillAlive <= 1)
            {
                timeSinceAllDead += SimDeltaTime;

                if (timeSinceAllDead > delayBeforeLevelSwap)
                {
                    Updater.PreLevelLoad();
                    SceneManager.LoadScene(levelToLoad + 1, LoadSceneMode.Single);
                    Updater.PostLevelLoad();
                    // Build index 0 is never loaded here. With five scenes in the build the count
                    // is 4: levelToLoad 1 loads scene 2 and becomes 2, and levelToLoad 3 loads
                    // scene 4 and wraps to 0, so the next swap loads scene 1.
                    var levelSCount = SceneManager.sceneCountInBuildSettings - 1;
                    levelToLoad = (levelToLoad + 1) % levelSCount;
                }
                
            }
        }
    }

    void startGame()
    {
        IList<Player> playerList = PlayerHandler.Get().PlayerList();
        for (int i = 0; i < playerList.Count; i++)
        {
            playerList[i].WonThisRound = false;
            playerList[i].KillsAtStartOfRound = playerList[i].Kills;
            playerList[i].CauseOfDeath = CauseOfDeath.NotDeadYet;
        }

        // This handler's own object is the spawn root: spawn points are searched under it, and
        // slimes and indicators are parented to it.
        Spawnplayers(gameObject, playerPrefab, abilityRootObject, AbilityReadyIndicators);
        gameHasStarted = true;
    }

    public static List<FixTransform> FindPlayerSpawns(GameObject playerSpawnRoot)
    {
        List<FixTransform> spawns = new List<FixTransform>();
        // Includes the root itself and, with no includeInactive argument, only active objects; the
        // returned order decides which spawn point each sorted player gets.
        FixTransform[] componentsInChildren = playerSpawnRoot.GetComponentsInChildren<FixTransform>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            if (componentsInChildren[i].CompareTag("PlayerSpawn"))
            {
                spawns.Add(componentsInChildren[i]);
            }
        }
        return spawns;
    }

    public static List<SlimeController> Spawnplayers(GameObject playerSpawnsRoot, GameObject playerPrefab, GameObject abilityRootObject, List<GameObject> AbilityReadyIndicators)
    {
        List<FixTransform> spawns = FindPlayerSpawns(playerSpawnsRoot);
        List<Player> sortedPlayers = new List<Player>();

        for (int i = 0; i < PlayerHandler.Get().PlayerList().Count; i++)
        {
            sortedPlayers.Add(PlayerHandler.Get().PlayerList()[i]);
        }
        sortedPlayers.Sort(new TeamSorter());

        List<SlimeController> spawnedSlimes = new List<SlimeController>();
        // Pairs the j-th sorted player with the j-th spawn point and stops at the shorter list, so
        // players beyond the number of spawn points get no slime.
        for (int j = 0; j < sortedPlayers.Count && j < spawns.Count; j++)
        {
            GameObject slimeObject = FixTransform.InstantiateFixed(playerPrefab, spawns[j].position);
            slimeObject.transform.parent = playerSpawnsRoot.transform;
            sortedPlayers[j].SpawnPosition = spawns[j].position;
            SlimeController slimeController = slimeObject.GetComponent<SlimeController>();
            int id = sortedPlayers[j].Id;
            slimeController.playerNumber = id;

            slimeController.GetPlayerSprite().material = sortedPlayers[j].Color;

            List<AbilityMonoBehaviour> abilityMonoBehaviours = new List<AbilityMonoBehaviour>(3);
            var abilityReadyIndicators = new AbilityReadyIndicator[3];

            List<AbilityMonoBehaviour> abilitiesOfCurrentPlayer = new List<AbilityMonoBehaviour>();
            // Padded with three nulls so icons can be written by ability index below; slots for
            // abilities that are not random stay null.
            sortedPlayers[j].AbilityIcons = new List<Sprite>(3);
            for (int i = 0; i < 3; i++)
            {
                sortedPlayers[j].AbilityIcons.Add(null);
            }

            sortedPlayers[j].CurrentAbilities = new List<GameObject>();
            for (int k = 0; k < sortedPlayers[j].Abilities.Count; k++)
            {
                // A RandomAbility entry is a placeholder: a concrete ability is drawn, its sprite
                // becomes the icon and its associated object is instantiated inactive. In this
                // branch k must be below three, the number of icon slots.
                var randomAbility = sortedPlayers[j].Abilities[k].GetComponent<RandomAbility>();
                if (randomAbility != null)
                {
                    var rndAbility = RandomAbility.GetRandomAbilityPrefab(randomAbility.abilityIcons, randomAbility.abilityIcons_demo);
                    sortedPlayers[j].AbilityIcons[k] = rndAbility.sprite;
                    GameObject prefab = FixTransform.InstantiateFixed(rndAbility.associatedGameObject, Vec2.zero);
                    prefab.transform.parent = abilityRootObject.transform;
                    prefab.SetActive(value: false);
                    sortedPlayers[j].CurrentAbilities.Add(prefab);
                    abilitiesOfCurrentPlayer.Add(prefab.GetComponent<AbilityMonoBehaviour>());
                }
                else
                {
                    GameObject prefab = FixTransform.InstantiateFixed(sortedPlayers[j].Abilities[k], Vec2.zero);
                    prefab.transform.parent = abilityRootObject.transform;
                    prefab.SetActive(value: false);
                    abilityMonoBehaviours.Add(prefab.GetComponent<AbilityMonoBehaviour>());
                    // Unlike the random branch, CurrentAbilities records the prefab itself rather
                    // than the new instance, and no icon is set.
                    sortedPlayers[j].CurrentAbilities.Add(sortedPlayers[j].Abilities[k]);
                    abilitiesOfCurrentPlayer.Add(abilityMonoBehaviours[abilityMonoBehaviours.Count - 1]);
                }
            }


            // Always three indicators, cloned from the first three AbilityReadyIndicators entries,
            // so that list needs at least three; they follow the slime and start hidden.
            for (int l = 0; l < abilityReadyIndicators.Length; l++)
            {
                abilityReadyIndicators[l] = Instantiate(AbilityReadyIndicators[l].GetComponent<AbilityReadyIndicator>(), playerSpawnsRoot.transform);
                abilityReadyIndicators[l].Init();
                abilityReadyIndicators[l].GetComponent<FollowTransform>().Leader = slimeObject.transform;
                abilityReadyIndicators[l].gameObject.SetActive(false);

                // Holds for all three because the icon list was padded to three; a null icon is
                // passed on for abilities that are not random.
                if (l < sortedPlayers[j].AbilityIcons.Count)
                {
                    abilityReadyIndicators[l].SetSprite(sortedPlayers[j].AbilityIcons[l], true);
                }
            }

            slimeController.abilities = abilitiesOfCurrentPlayer;
            slimeController.AbilityReadyIndicators = abilityReadyIndicators;

            spawnedSlimes.Add(slimeController);
            PlayerHandler.Get().GetPlayer(id).playersAndClonesStillAlive = 1;
        }
        return spawnedSlimes;
    }

    public class TeamSorter : IComparer<Player>
    {
        public int Compare(Player x, Player y)
        {
            // Orders by Team, then by Id within a team, both ascending: Team 0 Id 3 comes before
            // Team 1 Id 1, and within one team Id 2 comes before Id 4.
            if (x.Team == y.Team)
            {
                return x.Id - y.Id;
            }
            return x.Team - y.Team;
        }
    }
}
