/*
 * Holds per-peer state for one Steam connection: lobby choices, avatar, kick flag and a round-trip
 * ping measurement. Whenever a connection reports connected and the local user owns the lobby, a
 * two-byte lobby init carrying the configured ability count goes to the first player in the list
 * that is connected and not yet sent one, and that player is marked so it is not sent again.
 * SendPing records the send time under a sequence number and sends a ping; ReceiveAck matches the
 * echoed number to compute the ping.
 */
using UnityEngine;
using Steamworks;

using System.Collections.Generic;
using Steamworks.Data;

public class SteamConnection : ConnectionManager
{
	/// <summary>
	/// Static, so one two-byte buffer is shared by every instance for encoding the init message.
	/// </summary>
	static byte[] lobbyInitBuffer = new byte[2];
	public string steamName;

	public SteamId id;
	public ushort readySeqNum;
    public Texture2D avatar;

    public bool hasAvatar = false;
    public bool beingKicked = false;

	public bool lobby_isReady = false;
    public bool lobby_usesKeyboardAndMouse = false;
    public byte lobby_team;
    public int lobby_color;
	public byte lobby_ability1;
	public byte lobby_ability2;
	public byte lobby_ability3;
    public bool ownsFullGame;
	public uint pingsSentToThisPlayer = 0;
    public uint acksReceivedFromThisPlayer = 0;

    Dictionary<uint, float> PingTimes = new Dictionary<uint, float>();
    /// <summary>
    /// Reused scratch list of sequence numbers to prune, so pruning does not allocate.
    /// </summary>
    uint[] toRemovePingTimes = new uint[(int)byte.MaxValue + 1];
    float ping = 0;
    public float Ping
    {
        get
        {
            return ping;
        }
    }

    public bool haveSentInit_hostonly = false;


    override public void OnConnected(ConnectionInfo info)
	{
		base.OnConnected(info);
		var otherPlayers = SteamManager.instance.connectedPlayers;

		if (SteamManager.instance.currentLobby.IsOwnedBy(SteamClient.SteamId))
		{
			for (int i = 0; i < otherPlayers.Count; i++)
			{
				if (otherPlayers[i].Connected && !otherPlayers[i].haveSentInit_hostonly)
				{
					NetworkTools.EncodeLobbyInit(ref lobbyInitBuffer, new LobbyInit { nrOfAbilites = (byte)Settings.Get().NumberOfAbilities, extraByte = 0 });
					otherPlayers[i].Connection.SendMessage(lobbyInitBuffer);
					otherPlayers[i].haveSentInit_hostonly = true;
                    break;
				}
			}
		}
	}

	override public void OnDisconnected(ConnectionInfo info)
	{
		base.OnDisconnected(info);

		Connected = false;
	}

	public void SendPing(float timestamp, byte[] ackPingBuffer)
	{

        int maxTimes = 100;
        // Pruning runs only once more than 100 pings are outstanding, and then drops those sent
        // more than 5 units before timestamp; recent unanswered pings stay.
        if (PingTimes.Count > maxTimes)
        {
            int nrToRemove = 0;
            foreach (var key in PingTimes)
            {
                if (timestamp - key.Value > 5 /* old ping*/)
                {
                    toRemovePingTimes[nrToRemove] = key.Key;
                    nrToRemove++;
                }
            }
            // Removal happens after the loop because a Dictionary cannot be changed while it is
            // being enumerated.
            for (int i = 0; i < nrToRemove && i < toRemovePingTimes.Length; i++)
            {
                PingTimes.Remove(toRemovePingTimes[i]);
            }
        }

        // Keyed by pingsSentToThisPlayer, which is incremented only after sending, so the ack
        // echoing this number finds this entry.
        PingTimes.Add(pingsSentToThisPlayer, timestamp);
		// The playerId byte carries the ping type here; the peer answers with the same sequence
		// number.
		NetworkTools.EncodeAckForNetwork(ref ackPingBuffer, new Ack { playerId = (byte)UIPingType.ping, seqNumber = pingsSentToThisPlayer });
        Connection.SendMessage(ackPingBuffer, SendType.NoNagle);
        pingsSentToThisPlayer++;
    }

    public void ReceiveAck(Ack ack, float timeOfArrival)
    {
        if (PingTimes.ContainsKey(ack.seqNumber))
        {

            float sentTime = PingTimes[ack.seqNumber];
            // Ping is the raw difference: sent at 10.00 and acked at 10.08 gives 0.08, since
            // EstimatePing returns its input unchanged; timestamps passed to SendPing must use the
            // same clock as timeOfArrival.
            ping = EstimatePing(timeOfArrival-sentTime);
            // Removing the entry makes a repeated ack for the same number do nothing.
            PingTimes.Remove(ack.seqNumber);
        }
    }

    float EstimatePing(float newLag)
    {
        return newLag;
    }


}
