/*
 * Once SecondsBeforeYouCanExit has passed since Start, any player pressing start plays a sound,
 * empties the player list and loads the colour-select scene for the current game mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SessionWinner : MonoBehaviour
{
    public float SecondsBeforeYouCanExit;
    public Settings settings;
    float time;
    // Start is called before the first frame update
    void Start()
    {
        time = 0;
    }

    // Update is called once per frame
    void Update()
    {
        time += Time.deltaTime;
        bool buttonPressed = false;
        List<Player> players = PlayerHandler.Get().PlayerList();
        for (int i = 0; i < players.Count; ++i)
        {
            // OR-accumulates, so one press from any player is enough.
            buttonPressed |= players[i].StartButton_isDown_RAW();
        }
        if (buttonPressed && time > SecondsBeforeYouCanExit)
        {
            AudioManager.Get().Play("startGame");
            PlayerHandler.Get().PlayerList().Clear();
            SceneManager.LoadScene(Constants.ColorSelectorSceneIndex(settings.GameMode));
        }
    }
}
