/*
 * Static flags shared across the game: online mode, ability count, replay playback.
 */
using Steamworks;
using UnityEngine;

public class GameLobby {
    
    
	public static bool isOnlineGame = false;
	public static int nrOfAbilities = -1;

	public static bool isPlayingAReplay = false;
}
