/*
 * Shows the text only while a SteamManager instance exists and has no connected players; otherwise
 * it hides it.
 */
using UnityEngine;
using TMPro;

public class ShowTextIfLobbyEmpty : MonoBehaviour
{

    public TextMeshProUGUI text; 

    void Update() {
        if (SteamManager.instance != null && SteamManager.instance.connectedPlayers.Count < 1) {
            text.enabled = true;
        } else {
            text.enabled = false;
        }
    }   
}
