/*
 * Single shared registry of the current Player objects, with lookups and counts of players and
 * teams.
 */
using System.Collections.Generic;

public class PlayerHandler
{
	static PlayerHandler instance;

	/// <summary>
	/// Holds the same list instance that was passed to SetPlayerList; it is not copied.
	/// </summary>
	List<Player> playerList;
	public void ResetForNextStage()
	{
	}

	/// <summary>
	/// Linear scan that returns the first player with a matching Id, or null when there is none.
	/// </summary>
	public Player GetPlayer(int playerId)
	{
		for (int i = 0; i < playerList.Count; i++)
		{
			if (playerId == playerList[i].Id)
			{
				return playerList[i];
			}
		}
		return null;
	}
	
	private PlayerHandler()
	{
		playerList = new List<Player>();
	}

	public int NumberOfPlayers() {
		      
		if (playerList != null)
		{
			return playerList.Count;
		}

		return 0;
	}

	public void SetPlayerList(List<Player> playerlist)
	{
		playerList = playerlist;
	}

	/// <summary>
	/// Created on first use; every later call returns the same instance.
	/// </summary>
	public static PlayerHandler Get()
	{
		if (instance == null)
		{
			instance = new PlayerHandler();
		}
		return instance;
	}

	public List<Player> PlayerList()
	{
		return playerList;
	}

	/// <summary>
	/// A living player counts only if no later living player shares its team, so each team is
	/// counted once. Example: teams A, A, B, all alive: the first A is skipped and the second A and
	/// B count, giving 2.
	/// </summary>
	public int TeamsLeft()
	{
		int teamsAlive = 0;
		for (int i = 0; i < playerList.Count; i++)
		{
			if (playerList[i].IsAlive)
			{
				bool isAnotherPlayerFromSameTeamAlive = false;

				for (int j = i + 1; j < playerList.Count; j++)
				{
					isAnotherPlayerFromSameTeamAlive |= (playerList[j].IsAlive && playerList[j].Team == playerList[i].Team);
				}

				if (isAnotherPlayerFromSameTeamAlive == false)
				{//a player where there are not alive any other player with the same team number
					teamsAlive++;
				}
			}
		}

		return teamsAlive;
	}

	public bool HasAliveTeammate(int playerId)
	{
		bool isAnotherPlayerFromSameTeamAlive = false;
		// Throws if playerId is unknown; the player itself is skipped, so only another living
		// player of its team counts.
		Player player = GetPlayer(playerId);

		for (int i = 0; i < playerList.Count; i++)
		{
			isAnotherPlayerFromSameTeamAlive |= (playerList[i].Id != playerId && playerList[i].IsAlive && playerList[i].Team == player.Team);
		}

		return isAnotherPlayerFromSameTeamAlive;
	}

	/// <summary>
	/// Same last-occurrence rule as TeamsLeft, but it ignores whether players are alive.
	/// </summary>
	public int NumberOfTeams()
	{
		int numberOfTeams = 0;
		for(int i=0;i<playerList.Count;i++)
		{
			bool teamAlreadyCounted = false;
			for(int j=i+1;j<playerList.Count;j++)
			{
				teamAlreadyCounted |= (playerList[j].Team == playerList[i].Team);
			}

			if(teamAlreadyCounted == false)
			{
				numberOfTeams++;
			}
		}

		return numberOfTeams;
	}
}
