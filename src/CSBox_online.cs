/*
 * Fills one lobby slot card with a connected online player's name, team colours, slime material,
 * ready state and ping. Init binds the card to a SteamConnection and picks that player's lobby
 * team. Update then polls the connection every frame. It hides the card once the player is gone,
 * waits until the player has both a team and a colour, and only then refreshes the ping readout
 * and recolours every text, border, fill and character image.
 */
using UnityEngine;
using BoplFixedMath;
using UnityEngine.UI;
using TMPro;
public class CSBox_online : MonoBehaviour
{
    /// <summary>
    /// Tracks which of the two status labels is currently shown, so each transition between
    /// choosing and ready is animated only once.
    /// </summary>
    private bool choosingTextIsVisible = true;
    public TextMeshProUGUI[] textsToColor;
    public Image[] borderImages;
    public Image[] fillImages;
    public Image[] characters;
    [SerializeField] TeamColors teamColors;
    [SerializeField] PlayerColors playerColors;

    public SteamConnection connectedPlayer;
    public AnimateInOutUI choosingText;
    public AnimateInOutUI readyText;

    public float TimeSecondsBetweenPings = 0.33f;
    public TextMeshProUGUI pingText;
    /// <summary>
    /// Static, so one acknowledgement buffer is shared by every card's SendPing call.
    /// </summary>
    private static byte[] ackPingBuffer = new byte[6];

    public TextMeshProUGUI playerNameText;

    private AnimateInOutUI animateInOut;

    [HideInInspector]
    public bool isVisible;

    public void AnimateOut()
    {
        animateInOut.AnimateOut();
        isVisible = false;
    }

    private int currentlyDisplayedPing;
    private float timeSinceLastPing;

    public void Init(SteamConnection targetPlayer)
    {
        // A card reused after its previous player was ready still shows the ready label, so that
        // label is animated out before choosing is shown again.
        if (!choosingTextIsVisible)
        {
            readyText.AnimateOut();
        }
        connectedPlayer = targetPlayer;
        choosingTextIsVisible = true;

        // The lobby owner always gets team 0; everyone else takes the lowest team from 1 to 3 that
        // no connected player holds yet.
        if (SteamManager.instance.currentLobby.IsOwnedBy(targetPlayer.id))
        {
            targetPlayer.lobby_team = 0;
        }
        else
        {
            //Set player team to first available
            for (byte team = 1; team < 4; team++)
            {
                bool isAvailable = false;
                for (int i = 0; i < SteamManager.instance.connectedPlayers.Count; i++)
                {
                    SteamConnection player = SteamManager.instance.connectedPlayers[i];
                    // Despite its name, this flag becomes true when some player already holds this
                    // team. For example, if teams 1 and 2 are held, the loop settles on 3. If all
                    // three are held, lobby_team is left unchanged.
                    isAvailable |= player.lobby_team == team;
                }
                if (!isAvailable)
                {
                    targetPlayer.lobby_team = team;
                    break;
                }
            }
        }

        #region Init Player Name

        // A non-zero Hide setting blanks the player's name.
        if (Settings.Get().Hide == 0)
        {
            playerNameText.text = targetPlayer.steamName;
        }
        else
        {
            playerNameText.text = string.Empty;
        }


        #endregion

        isVisible = true;
        choosingText.AnimateIn();
        animateInOut.AnimateIn();
    }

    private void updatePing()
    {
        // Ping is read in seconds and shown in whole milliseconds; for example, 0.0427 becomes
        // "42ms". The text is only rebuilt when that integer changes.
        int ping = (int)(connectedPlayer.Ping * 1000f);

        if (currentlyDisplayedPing != ping)
        {
            //Display:
            currentlyDisplayedPing = ping;
            pingText.text = ping.ToString() + "ms";
        }

        //Update timer
        timeSinceLastPing += Time.deltaTime;
        // Pings go out at most once per TimeSecondsBetweenPings; the default of 0.33 gives about
        // three per second.
        if (timeSinceLastPing < TimeSecondsBetweenPings)
        {
            return;
        }
        //Send ping
        timeSinceLastPing = 0;
        connectedPlayer.SendPing(Time.timeSinceLevelLoad, ackPingBuffer);
    }

    private void Awake()
    {
        animateInOut = GetComponent<AnimateInOutUI>();
    }

    // Update is called once per frame
    void Update()
    {
        //Check existance of player:
        if (connectedPlayer == null || !connectedPlayer.Connected)
        {
            //Player closed connection or left
            if (isVisible)
            {
                animateInOut.AnimateOut();
                isVisible = false;
            }
            connectedPlayer = null;
            return;
        }
        //Check if player has initiated teams & player colors yet
        if (connectedPlayer.lobby_team < 0 || connectedPlayer.lobby_color < 0)
        {
            return;
        }

        updatePing();

        TeamColor teamColor = teamColors.teamColors[connectedPlayer.lobby_team];
        // Fallback material, kept when no player colour matches lobby_color.
        Material clr = characters[0].material;

        #region Choosing/Ready text State Update
        if (connectedPlayer.lobby_isReady && choosingTextIsVisible)
        {
            choosingText.AnimateOut();
            readyText.AnimateIn();
            choosingTextIsVisible = false;
        }
        else if (!connectedPlayer.lobby_isReady && !choosingTextIsVisible)
        {
            // The reverse animations bring the choosing label back when a player un-readies.
            choosingText.AnimateOut_reverse();
            readyText.AnimateIn_reverse();
            choosingTextIsVisible = true;
        }
        #endregion
        #region Slime Color Update
        for (int i = 0; i < playerColors.Length; i++)
        {
            if (playerColors[i].colorIndex == connectedPlayer.lobby_color)
            {
                clr = playerColors[i].uiMaterial;
                break;
            }
        }
        #endregion
        for (int i = 0; i < textsToColor.Length; i++)
        {
            textsToColor[i].color = teamColor.border;
        }
        for (int i = 0; i < borderImages.Length; i++)
        {
            borderImages[i].color = teamColor.border;
        }
        for (int i = 0; i < fillImages.Length; i++)
        {
            fillImages[i].color = teamColor.fill;
        }
        for (int i = 0; i < characters.Length; i++)
        {
            characters[i].material = clr;
        }
    }
}
