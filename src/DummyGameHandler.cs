/*
 * Sets up a tutorial or practice scene with players built from pre-placed slime objects rather
 * than a real match. Awake starts a game session, creates a Player per slime with its colour and
 * abilities, and registers the list with PlayerHandler. It then binds input updaters to those
 * players. Start resets the timestop shader value and signals the audio manager that a match has
 * ended and a new one started.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BoplFixedMath;
using TMPro;
using UnityEngine.InputSystem;

public class DummyGameHandler : MonoBehaviour
{
    public SlimeController[] playerObjects;
    public InputUpdater[] inputUpdaters;

    public bool useListOfInputUpdaters;

    private int localPlayerId;
    public LevelType levelType;

    void Start()
    {
        Shader.SetGlobalFloat("_Timestop01", 1f);


        AudioManager.Get().OnMatchEnded(true);
        AudioManager.Get().OnMatchStarted();
    }
    
    void Awake()
    {
        GameSession.Init();
        TutorialGameHandler.isInTutorial = true;

        string[] cmdlineArgs = Environment.GetCommandLineArgs();

        // Defaults to player 1. A "PLAYERID=n" command-line argument overrides it, and a
        // non-numeric n makes int.Parse throw.
        localPlayerId = 1;
        Constants.leveltype = levelType;


        for (int i = 0; i < cmdlineArgs.Length; i++)
        {
            if (cmdlineArgs[i].StartsWith("PLAYERID="))
            {
                localPlayerId = int.Parse(cmdlineArgs[i].Substring("PLAYERID=".Length));
            }
        }

        var players = new List<Player>();

        for (int i = 0; i < playerObjects.Length; ++i)
        {
            var p = new Player(playerObjects[i].GetPlayerId(), i);
            p.Color = playerObjects[i].GetComponentInChildren<SpriteRenderer>().material;
            p.playersAndClonesStillAlive = 1;
            // Only the first slime is marked as using keyboard and mouse.
            if (i == 0)
            {
                p.UsesKeyboardAndMouse = true;
            }
            else
            {
                p.UsesKeyboardAndMouse = false;
            }

            p.CurrentAbilities = new List<GameObject>();
            for (int abilityNumber = 0; abilityNumber < playerObjects[i].abilities.Count; abilityNumber++)
            {
                p.CurrentAbilities.Add(playerObjects[i].abilities[abilityNumber].gameObject);
                // Each ability's indicator gets the full icon that matches the ability object's
                // name. This needs at least as many indicators as abilities.
                playerObjects[i].AbilityReadyIndicators[abilityNumber].GetComponent<SpriteRenderer>().sprite = 
                    playerObjects[i].abilityIconsFull.FindSprite(playerObjects[i].abilities[abilityNumber].gameObject.name);

            }



            players.Add(p);
        }
        PlayerHandler.Get().SetPlayerList(players);


        if (!useListOfInputUpdaters)
        {
            // Single-input mode: the one InputUpdater found drives localPlayerId.
            FindObjectOfType<InputUpdater>().Init(localPlayerId);
        }
        else
        {
            // Pairs updaters and slimes by index, up to the shorter of the two arrays. The
            // player's device is set only when that PlayerInput already has one.
            for (int i = 0; i < inputUpdaters.Length && i < playerObjects.Length; i++)
            {
                int playerId = playerObjects[i].GetPlayerId();

                if (inputUpdaters[i].GetComponent<PlayerInput>().devices.Count > 0)
                {
                    PlayerHandler.Get().GetPlayer(playerId).inputDevice = inputUpdaters[i].GetComponent<PlayerInput>().devices[0];
                }


                inputUpdaters[i].Init(playerId);
            }
        }

    }
}
