/*
 * Receives every Steam socket message, copies it into one reused 2048-byte buffer and decides its
 * type by payload size alone. Messages from an invalid Steam ID or from a user outside the current
 * lobby are dropped. Sizes 105, 1, 3, 4, 15, 2 and six-byte pings are lobby and UI control traffic
 * decoded through NetworkTools and applied to SteamManager, the connected players' SteamConnection
 * state or the character-select and session handlers. Everything else goes to the game network
 * client once it is initialised, so a game packet whose length equals a control size is read as
 * control traffic.
 */
using global::System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine;

using Steamworks;
using Steamworks.Data;

public class SteamSocket : SocketManager
{
	/// <summary>
	/// Shared receive buffer; larger messages are rejected before copying.
	/// </summary>
	byte[] messageBuffer = new byte[2048];
	/// <summary>
	/// Scratch arrays reused by NetworkTools readers for integer conversion, so decoding does not
	/// allocate.
	/// </summary>
	byte[] ulongConversionArray = new byte[8];
	byte[] uintConversionArray = new byte[4];
	byte[] ushortConversionArray = new byte[2];
	/// <summary>
	/// Six bytes, the size of the ack sent back in answer to a ping.
	/// </summary>
	byte[] lobbyPingAckBuffer = new byte[6];
	byte[] lobbyInitBuffer = new byte[2];
	/// <summary>
	/// Matches the 105-byte start request handled below.
	/// </summary>
	byte[] startRequestBuffer = new byte[105];
	byte[] uiCommunicationBuffer = new byte[1];

	public override void OnConnecting(Connection connection, ConnectionInfo data)
	{
		// Each hook calls the base first so the socket manager's own handling still runs, then
		// only logs.
		base.OnConnecting(connection, data);
        Debug.Log("SocketManager OnConnecting");
    }

	public override void OnConnected(Connection connection, ConnectionInfo data)
	{
		base.OnConnected(connection, data);
        Debug.Log("New player connected");
    }

	public override void OnDisconnected(Connection connection, ConnectionInfo data)
	{
		base.OnDisconnected(connection, data);
        Debug.Log("Player disconnected");

    }

    public override void OnMessage(Connection connection, NetIdentity identity, System.IntPtr data, int size, long messageNum, long recvTime, int channel)
    {
        // Negative or oversized sizes would overrun the copy into messageBuffer, so they are
        // dropped.
        if (size < 0 || size > messageBuffer.Length)
        {
            Debug.Log("got message of unexpected size " + size);
            return;
        }

        // Every reader below works on messageBuffer, so its contents are valid only until the next
        // message arrives.
        Marshal.Copy(data, messageBuffer, 0, size);

        if(!identity.SteamId.IsValid)
		{
			Debug.Log("got message from invalid steamId");
			return;
		}

        SteamId senderSteamId = identity.SteamId;
        Friend senderFriend = new Friend(senderSteamId);
        // Membership is checked against the current lobby, so messages from peers who have left
        // are ignored.
        if (!senderFriend.IsIn(SteamManager.instance.currentLobby.Id))
        {
            Debug.Log("Ignored a msg from " + identity.SteamId.ToString()); ;
            return;
        }

        // A start request is honoured only from the lobby owner: it sets the start parameters,
        // stores them encoded for replay, then starts the game from menus or loads the next level
        // mid-session.
        if (size == 105)
        {
            if (SteamManager.instance.currentLobby.IsOwnedBy(identity.SteamId))
            {
                SteamManager.startParameters = NetworkTools.ReadStartRequest(messageBuffer, ref uintConversionArray, ref ulongConversionArray, ref ushortConversionArray);
                SteamManager.instance.EncodeCurrentStartParameters_forReplay(ref SteamManager.instance.networkClient.EncodedStartRequest, SteamManager.startParameters, false);
                if (GameSession.inMenus)
                {
                    CharacterSelectHandler_online.ForceStartGame(null);
                }
                else
                {
                    SteamManager.ForceLoadNextLevel();
                }
            }
            return;
        }
        else if (size == 1) 
        { 
            // One-byte UI commands; the byte's value selects the action.
            var uiComPack = NetworkTools.ReadUICom(messageBuffer);
            switch (uiComPack.PacketTypeAsEnum)
            {
                case UIPacketType.ack:
                    break;
                case UIPacketType.suggestStartGame:
                    // Only the lobby owner acts on a start suggestion: in menus it tries to start,
                    // otherwise it looks up the owner's player id, 0 if none matches, and passes
                    // it with the ability icons.
                    if (!SteamManager.LocalPlayerIsLobbyOwner)
                    {
                        break;
                    }

                    if (GameSession.inMenus)
                    {
                        CharacterSelectHandler_online.TryStartGame(false);
                        break;
                    }

                    var pList = PlayerHandler.Get().PlayerList();
                    int pId = 0;
                    for (int i = 0; i < pList.Count; i++)
                    {
                        if (SteamManager.instance.currentLobby.IsOwnedBy(pList[i].steamId))
                        {
                            pId = pList[i].Id;
                        }
                    }
                    CharacterStatsList.OnNextLevelWasSuggested(pId, SteamManager.instance.abilityIcons);
                    break;
				case UIPacketType.reject_readyUp:
                        // Passes the host's rejection to character select.
                        CharacterSelectHandler_online.OnReadyUpReject();
                        break;
				case UIPacketType.noLongerReady:
                    // Clears the ready flag only on the sender's own entry.
                    var otherPlayers = SteamManager.instance.connectedPlayers;
                    for (int i = 0; i < otherPlayers.Count; i++)
                    {
                        if(otherPlayers[i].id.Value == identity.SteamId)
						{
							otherPlayers[i].lobby_isReady = false;
							break;
						}
                    }
                    break;
                case UIPacketType.backToAbilitySelect:
                    // Only the lobby owner may send players back to ability select.
                    if (!SteamManager.instance.currentLobby.IsOwnedBy(identity.SteamId))
                    {
                        break;
                    }
                    SteamManager.ForceBacktoAbilitySelect();
                    break;
                case UIPacketType.InstantBackToAbilitySelect:
                    // Instant return and forced close are ignored outside an online game or while
                    // in menus.
                    if (!GameLobby.isOnlineGame || GameSession.inMenus)
                    {
                        break;
                    }
                    SteamManager.ForceBacktoAbilitySelect_instant();
                    break;
                case UIPacketType.suggestBackToAbility:
                    // A suggestion to go back is acted on only by the lobby owner.
                    if (!SteamManager.LocalPlayerIsLobbyOwner)
                    {
                        break;
                    }
                    CharacterStatsList.SuggestBacktoAbilitySelect();
                    break;
                case UIPacketType.ForceCloseCurrentGame:
                    if (!GameLobby.isOnlineGame || GameSession.inMenus)
                    {
                        break;
                    }

                    GameSessionHandler.LeaveGame(true, false);
                    break;
            }
                return;
        }
		else if(size == 3)
		{
            // Three bytes update colour, team and ready flag on the sender's entry; an unknown
            // sender changes nothing.
            var otherPlayers = SteamManager.instance.connectedPlayers;
            for (int i = 0; i < otherPlayers.Count; i++)
            {
                if ((ulong)otherPlayers[i].id == identity.SteamId)
                {
                    LobbyStateUpdate stateUpdate = NetworkTools.ReadLobbyStateUpdate(messageBuffer);
                    otherPlayers[i].lobby_color = stateUpdate.color;
                    otherPlayers[i].lobby_team = stateUpdate.team;
					otherPlayers[i].lobby_isReady = stateUpdate.isReady == 0? false :true;
                    break;
                }
            }
            return;
        }
        else if (size == 4)
        {
            // Four bytes carry the three ability choices and mark the sender ready.
            var otherPlayers = SteamManager.instance.connectedPlayers;
            for (int i = 0; i < otherPlayers.Count; i++)
            {
                if ((ulong)otherPlayers[i].id == identity.SteamId)
                {
					SimpleLobbyReady lobbyReady = NetworkTools.ReadSimpleLobbyReady(messageBuffer);
					otherPlayers[i].lobby_ability1 = lobbyReady.ability1;
					otherPlayers[i].lobby_ability2 = lobbyReady.ability2;
					otherPlayers[i].lobby_ability3 = lobbyReady.ability3;
					otherPlayers[i].lobby_isReady = true;
                    break;
                }
            }
            return;
        }
        else if (size == 15)
        {
           
            LobbyReadyPacket lobbyReadyPacket = NetworkTools.ReadLobbyReadyPacket(messageBuffer, ref ulongConversionArray);
            // The host accepts a ready packet only if it names its own sender and its colour is
            // free, otherwise it sends a reject; accepted packets are rebroadcast and then also
            // applied locally below.
            if (SteamManager.instance.currentLobby.IsOwnedBy(SteamClient.SteamId))
            {
                if (identity.SteamId.Value != lobbyReadyPacket.steamId)
                {
                    return;
                }
                if (CharacterSelectHandler_online.IsColorTaken(lobbyReadyPacket.color, true))
                {
                    SteamManager.instance.SendLobbyReadyReject(identity);
                    return;
                }
                SteamManager.instance.BroadcastLobbyReadyPacket(lobbyReadyPacket);
            }

            // Clients take the packet only from the host or when it describes the sender itself.
            bool isHost = identity.SteamId == SteamManager.instance.currentLobby.Owner.Id;
            bool isMyself = identity.SteamId.Value == lobbyReadyPacket.steamId;
            if (!isHost && !isMyself)
            {
                return;
            }

            var otherPlayers = SteamManager.instance.connectedPlayers;
            for (int i = 0; i < otherPlayers.Count; i++)
            {
                // A matching connected player gets every lobby field copied; if none matches, the
                // packet goes to OnReadyUpAccept instead.
                if (otherPlayers[i].id.Value == lobbyReadyPacket.steamId)
                {
                    otherPlayers[i].lobby_isReady = true;
                    otherPlayers[i].lobby_color = lobbyReadyPacket.color;
                    otherPlayers[i].lobby_team = lobbyReadyPacket.team;
                    otherPlayers[i].lobby_ability1 = lobbyReadyPacket.ability1;
                    otherPlayers[i].lobby_ability2 = lobbyReadyPacket.ability2;
                    otherPlayers[i].lobby_ability3 = lobbyReadyPacket.ability3;
					otherPlayers[i].ownsFullGame = lobbyReadyPacket.ownsFullGame == 0 ? false : true;
                    otherPlayers[i].lobby_usesKeyboardAndMouse = lobbyReadyPacket.usesKeyboardAndMouse > 0;
                    return;
                }
            }

            CharacterSelectHandler_online.OnReadyUpAccept(lobbyReadyPacket);
            return;
        }
        else if (size == 2)
        {
            // Two bytes are the lobby init, which sets the ability count for the game.
            LobbyInit lobbInit= NetworkTools.ReadLobbyInit(messageBuffer);
            CharacterSelectHandler_online.OnLobbyInit();
            GameLobby.nrOfAbilities = lobbInit.nrOfAbilites;
            return;
        }
        else if (size == 6 && messageBuffer[0] > 4)
        {
            Ack ack = NetworkTools.ReadAck(messageBuffer, ref uintConversionArray);

            if (ack.PacketTypeAsEnum == UIPingType.ack)
            {
                var otherPlayers = SteamManager.instance.connectedPlayers;
                for (int i = 0; i < otherPlayers.Count; i++)
                {
                    if (otherPlayers[i].id.Value == identity.SteamId)
                    {
                        // An ack is timed against the sender's recorded send time using
                        // Time.timeSinceLevelLoad.
                        otherPlayers[i].ReceiveAck(ack,Time.timeSinceLevelLoad);
                        return;
                    }
                }
            }
			else if(ack.PacketTypeAsEnum == UIPingType.ping)
			{
                var otherPlayers = SteamManager.instance.connectedPlayers;
                for (int i = 0; i < otherPlayers.Count; i++)
                {
                    if (otherPlayers[i].id.Value == identity.SteamId)
                    {
                        // A ping is answered by switching its type byte to ack and echoing the
                        // same sequence number to the sender.
                        ack.playerId = (byte)UIPingType.ack;
						NetworkTools.EncodeAckForNetwork(ref lobbyPingAckBuffer, ack);
						otherPlayers[i].Connection.SendMessage(lobbyPingAckBuffer, SendType.NoNagle);
                        return;
                    }
                }
            }

        }


        // Reached by every size not handled above and by ping traffic whose sender or type matched
        // nothing; such messages are dropped until the network client is initialised.
        if (SteamManager.networkClientHandle != null && SteamManager.networkClientHandle.hasBeenInitialized)
        {
            SteamManager.networkClientHandle.ReadPacket(messageBuffer,size);
            return;
        }

    }
}
