/*
 * Runs the round-results screen. OnEnable picks one of four winner-triangle layouts from who won
 * the last round, then reveals the two buttons after a staggered delay. Each frame, after an input
 * grace period, it reads start or return presses and either loads the next level or goes back to
 * ability select. Offline, this loads the scene directly. Online, the lobby owner loads and
 * broadcasts, while other clients only send suggestions. Static flags, set through the static
 * Force and Suggest methods, carry host commands and client suggestions into OnlineUpdate.
 * Transition cancels pending reveals and animates every element out before a scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterStatsList : MonoBehaviour
{
	/// <summary>
	/// Host commands waiting for the next OnlineUpdate. ForceNextLevelLoad and
	/// ForceBackToAbilitySelect each refuse to set their flag while the other is set, so at most
	/// one is pending.
	/// </summary>
	private static bool hostRequestsNextLevelLoad = false;

	private static bool hostRequestsBackToAbilitySelect = false;

	/// <summary>
	/// Suggestions from other players, read and cleared only when the local player owns the lobby.
	/// </summary>
	private static bool someoneSuggestedNextLevel = false;

	private static bool someoneSuggestedBacktoAbilitySelect = false;

	/// <summary>
	/// Static, so it blocks input on every instance until OnEnable clears it.
	/// </summary>
	private static bool isLoading = false;

	public float YOffset;

	public float Delay;

	public float DelaySpacing;

	public float buttonsTextsDelay;

	public GameObject nextLevelRef;

	public GameObject changeAbilitiesRef;

	public Image WinnerRef;

	public Animator WinnerTriangleRef;

	public Image[] winnersOfDraw;

	public Animator DrawTriangleRef;

	public Image[] teams2v2WinnersRef;

	public Animator teams2v2TriangleRef;

	public Image[] teams3v1WinnersRef;

	public Animator teams3v1TriangleRef;

	private List<GameObject> playerRows;

	public HandleAbilitySelectUI abilitySelectUi;

	public NamedSpriteList abilityIcons;

	/// <summary>
	/// Reset in OnDisable and accumulated in LateUpdate. Presses count only once it exceeds
	/// TimeBeforeInputsAreAllowed.
	/// </summary>
	private float timeSinceDisabled;

	/// <summary>
	/// Limits suggestions to one per 0.1 s. It starts high so that the first suggestion is sent at
	/// once.
	/// </summary>
	private float timeSinceLastStartSuggest = 100000f;

	public float TimeBeforeInputsAreAllowed = 2f;

	public float transitionSpeed = 1f;

	private static float deleteDelay = 5f;

	private IEnumerator DelayedActivate(GameObject target, float StartDelay)
	{
		yield return new WaitForSeconds(StartDelay);
		target.SetActive(value: true);
		target.GetComponent<Animator>().SetBool("visible", value: true);
	}

	/// <summary>
	/// Hides the target through its animator, then destroys it DestructionDelay seconds later.
	/// DelayedDeactivate does the same but only deactivates the target, so the buttons can be
	/// reused.
	/// </summary>
	private IEnumerator DelayedRemove(GameObject target, float StartDelay, float DestructionDelay)
	{
		yield return new WaitForSeconds(StartDelay);
		target.GetComponent<Animator>().SetBool("visible", value: false);
		yield return new WaitForSeconds(DestructionDelay);
		Updater.DestroyFix(target);
	}

	private IEnumerator DelayedDeactivate(GameObject target, float StartDelay, float DeactivationDelay)
	{
		yield return new WaitForSeconds(StartDelay);
		target.GetComponent<Animator>().SetBool("visible", value: false);
		yield return new WaitForSeconds(DeactivationDelay);
		target.SetActive(value: false);
	}

	public void OnEnterHover_NextLevel()
	{
	}

	public void OnExitHover_NextLevel()
	{
	}

	public void OnEnterHover_AbilitySelect()
	{
	}

	public void OnExitHover_AbilitySelect()
	{
	}

	public void OnClick_NextLevel()
	{
		if (isLoading || !(timeSinceDisabled > TimeBeforeInputsAreAllowed))
		{
			return;
		}
		List<Player> players = PlayerHandler.Get().PlayerList();
		bool allReady = true;
		// Holds the id of the last keyboard-and-mouse player, or -1. Offline, it names who is
		// shown as blocked.
		int startedId = -1;
		for (int i = 0; i < players.Count; i++)
		{
			if (players[i].UsesKeyboardAndMouse)
			{
				startedId = players[i].Id;
			}
		}
		if (GameLobby.isOnlineGame)
		{
			for (int j = 0; j < players.Count; j++)
			{
				if (players[j].IsLocalPlayer)
				{
					allReady = allReady && !players[j].HasAbilitySelectOpenend;
				}
			}
			List<SteamConnection> connectedPlayers = SteamManager.instance.connectedPlayers;
			for (int k = 0; k < connectedPlayers.Count; k++)
			{
				bool wonThisRound = false;
				for (int l = 0; l < players.Count; l++)
				{
					if (players[l].steamId == connectedPlayers[k].id)
					{
						wonThisRound = players[l].WonThisRound;
					}
				}
				// A connected peer counts as ready if its player won this round or its lobby ready
				// flag is set. Every peer must pass, and no local player may have the ability list
				// open.
				allReady = allReady && (wonThisRound || connectedPlayers[k].lobby_isReady);
			}
			Player player = null;
			for (int m = 0; m < players.Count; m++)
			{
				if (players[m].IsLocalPlayer)
				{
					player = players[m];
				}
			}
			if (GameSession.IsInitialized())
			{
				// The local player's id is passed here, so the host hosts the next level for its
				// own player.
				TryStartNextLevel_online(allReady, player.Id);
			}
		}
		else
		{
			for (int n = 0; n < players.Count; n++)
			{
				allReady = allReady && !players[n].HasAbilitySelectOpenend;
			}
			if (allReady)
			{
				AudioManager.Get().Play("startGame");
				isLoading = true;
				Transition();
				GameSessionHandler.LoadNextLevelScene();
			}
			else
			{
				abilitySelectUi.NotifySomeoneIsBlockedByOpenAbilityList(startedId);
			}
		}
	}

	public void OnClick_AbilitySelect()
	{
		if (isLoading || !(timeSinceDisabled > TimeBeforeInputsAreAllowed))
		{
			return;
		}
		List<Player> players = PlayerHandler.Get().PlayerList();
		bool allReady = true;
		int startedId = -1;
		for (int i = 0; i < players.Count; i++)
		{
			// Here readiness covers every player, remote ones included. This differs from the
			// next-level check, which looks only at local players and peer ready flags.
			allReady = allReady && !players[i].HasAbilitySelectOpenend;
			if (players[i].UsesKeyboardAndMouse)
			{
				startedId = players[i].Id;
			}
		}
		if (GameLobby.isOnlineGame)
		{
			Player player = null;
			for (int j = 0; j < players.Count; j++)
			{
				if (players[j].IsLocalPlayer)
				{
					player = players[j];
				}
			}
			if (GameSession.IsInitialized())
			{
				TryReturnToAbilitySelect_online(allReady, player.Id);
			}
			return;
		}
		if (allReady)
		{
			isLoading = true;
			Transition();
			GameSessionHandler.LoadAbilitySelectScene();
		}
		else
		{
			abilitySelectUi.NotifySomeoneIsBlockedByOpenAbilityList(startedId);
		}
	}

	public static void ForceBackToAbilitySelect()
	{
		if (!hostRequestsNextLevelLoad)
		{
			hostRequestsBackToAbilitySelect = true;
		}
	}

	public static void ForceNextLevelLoad()
	{
		if (!hostRequestsBackToAbilitySelect)
		{
			hostRequestsNextLevelLoad = true;
		}
	}

	/// <summary>
	/// A suggestion that arrives while the game is paused is only stored; the host acts on it in
	/// OnlineUpdate. Otherwise the next level is hosted for the suggesting player and loaded at
	/// once.
	/// </summary>
	public static void OnNextLevelWasSuggested(int hostPlayerId, NamedSpriteList AbilityIcons)
	{
		if (GameSessionHandler.GameIsPaused)
		{
			someoneSuggestedNextLevel = true;
			return;
		}
		SteamManager.instance.HostNextLevel(PlayerHandler.Get().GetPlayer(hostPlayerId), AbilityIcons);
		ForceNextLevelImmediately();
	}

	public static void SuggestBacktoAbilitySelect()
	{
		someoneSuggestedBacktoAbilitySelect = true;
	}

	private void TryStartNextLevel_online(bool allReady, int startedId)
	{
		if (allReady)
		{
			if (SteamManager.LocalPlayerIsLobbyOwner)
			{
				SteamManager.instance.HostNextLevel(PlayerHandler.Get().GetPlayer(startedId), abilityIcons);
				// The host starts the level itself. Clients send a suggestion instead, limited by
				// the 0.1 s timer.
				SteamManager.ForceLoadNextLevel();
			}
			else if (timeSinceLastStartSuggest > 0.1f)
			{
				SteamManager.instance.SendStartSuggest();
				AudioManager.Get().Play("startGame");
				timeSinceLastStartSuggest = 0f;
			}
		}
		else
		{
			abilitySelectUi.NotifySomeoneIsBlockedByOpenAbilityList(startedId);
		}
	}

	private void TryReturnToAbilitySelect_online(bool allReady, int startedId)
	{
		if (allReady)
		{
			if (SteamManager.LocalPlayerIsLobbyOwner)
			{
				// The lobby is made joinable again before broadcasting, so players can join while
				// abilities are being chosen.
				SteamManager.instance.currentLobby.SetJoinable(joinable: true);
				SteamManager.instance.BroadcastBacktoAbilityCommand();
				SteamManager.ForceBacktoAbilitySelect();
				AudioManager.Get().Play("return");
				isLoading = true;
				Transition();
			}
			else if (timeSinceLastStartSuggest > 0.1f)
			{
				SteamManager.instance.SendReturnToAbilitySelectSuggest();
				AudioManager.Get().Play("return");
				timeSinceLastStartSuggest = 0f;
			}
		}
		else
		{
			abilitySelectUi.NotifySomeoneIsBlockedByOpenAbilityList(startedId);
		}
	}

	private void LateUpdate()
	{
		timeSinceDisabled += Time.deltaTime;
		timeSinceLastStartSuggest += Time.deltaTime;
		if (GameLobby.isOnlineGame)
		{
			OnlineUpdate();
		}
		else
		{
			OfflineUpdate();
		}
	}

	/// <summary>
	/// Hides the winner canvas and the stats list parent before an instant scene load. It also
	/// clears both host flags so that no stale command fires afterwards.
	/// </summary>
	public static void ForceBackToAbilitySelectImmediately()
	{
		if (WinnerTriangleCanvas.instance != null)
		{
			GameObject winnerCanvasObject = WinnerTriangleCanvas.instance.gameObject;
			GameObject statsListParent = WinnerTriangleCanvas.instance.charStatsList.transform.parent.gameObject;
			winnerCanvasObject.SetActive(value: false);
			statsListParent.SetActive(value: false);
		}
		hostRequestsBackToAbilitySelect = false;
		hostRequestsNextLevelLoad = false;
		GameSessionHandler.InstantlyLoadAbilitySelectScene();
	}

	public static void ForceBackToAbilitySelectTransitionFade()
	{
		hostRequestsBackToAbilitySelect = false;
		hostRequestsNextLevelLoad = false;
		isLoading = true;
		GameSessionHandler.LoadAbilitySelectScene();
	}

	public static void ForceNextLevelImmediately()
	{
		hostRequestsNextLevelLoad = false;
		hostRequestsBackToAbilitySelect = false;
		AudioManager.Get().Play("startGame");
		isLoading = true;
		GameSessionHandler.LoadNextLevelScene();
	}

	private void OnlineUpdate()
	{
		// A pending host command wins over local input, and next level is checked before ability
		// select.
		if (hostRequestsNextLevelLoad)
		{
			Transition();
			ForceNextLevelImmediately();
			return;
		}
		if (hostRequestsBackToAbilitySelect)
		{
			Transition();
			ForceBackToAbilitySelectTransitionFade();
			return;
		}
		hostRequestsBackToAbilitySelect = false;
		hostRequestsNextLevelLoad = false;
		bool allReady = true;
		bool startNextLevel = false;
		bool returnToAbilitySelect = false;
		// Only the lobby owner consumes suggestions, and next level wins over ability select. The
		// flags are cleared here, before the input gate below, so a suggestion that arrives while
		// loading or during the grace period is dropped.
		if (SteamManager.LocalPlayerIsLobbyOwner)
		{
			if (someoneSuggestedNextLevel)
			{
				startNextLevel = true;
			}
			else if (someoneSuggestedBacktoAbilitySelect)
			{
				returnToAbilitySelect = true;
			}
			someoneSuggestedNextLevel = false;
			someoneSuggestedBacktoAbilitySelect = false;
		}
		List<Player> players = PlayerHandler.Get().PlayerList();
		Player player = null;
		for (int i = 0; i < players.Count; i++)
		{
			if (players[i].IsLocalPlayer)
			{
				player = players[i];
			}
		}
		for (int j = 0; j < players.Count; j++)
		{
			if (players[j].IsLocalPlayer)
			{
				allReady = allReady && !players[j].HasAbilitySelectOpenend;
			}
		}
		List<SteamConnection> connectedPlayers = SteamManager.instance.connectedPlayers;
		for (int k = 0; k < connectedPlayers.Count; k++)
		{
			bool wonThisRound = false;
			for (int l = 0; l < players.Count; l++)
			{
				if (players[l].steamId == connectedPlayers[k].id)
				{
					wonThisRound = players[l].WonThisRound;
				}
			}
			allReady = allReady && (wonThisRound || connectedPlayers[k].lobby_isReady);
		}
		if (isLoading || !(timeSinceDisabled > TimeBeforeInputsAreAllowed))
		{
			return;
		}
		// Presses start a request only when no suggestion has already set one. Ability button 2
		// counts as return only for gamepad players.
		if ((player.StartButton_isDown_RAW() || player.JumpButton_isDown_RAW()) && !startNextLevel)
		{
			startNextLevel = true;
		}
		if (((player.AbilityButton_2_IsDown_RAW() && !player.UsesKeyboardAndMouse) || player.SelectButton_isDown_RAW()) && !returnToAbilitySelect)
		{
			returnToAbilitySelect = true;
		}
		// When both a return and a start are requested, return wins.
		if (returnToAbilitySelect && GameSession.IsInitialized())
		{
			TryReturnToAbilitySelect_online(allReady, player.Id);
		}
		else if (startNextLevel)
		{
			TryStartNextLevel_online(allReady, player.Id);
		}
	}

	private void OfflineUpdate()
	{
		bool startPressed = false;
		bool returnPressed = false;
		int startedId = -1;
		int returnStartedId = -1;
		List<Player> players = PlayerHandler.Get().PlayerList();
		bool allReady = true;
		for (int i = 0; i < players.Count; i++)
		{
			allReady = allReady && !players[i].HasAbilitySelectOpenend;
		}
		if (isLoading || !(timeSinceDisabled > TimeBeforeInputsAreAllowed))
		{
			return;
		}
		// Any player's press counts, and the last player found pressing is the one named if the
		// action is blocked. As with online input, return is handled before start.
		for (int j = 0; j < PlayerHandler.Get().NumberOfPlayers(); j++)
		{
			Player player = PlayerHandler.Get().PlayerList()[j];
			int id = player.Id;
			if (player.StartButton_isDown_RAW() || player.JumpButton_isDown_RAW())
			{
				startPressed = true;
				startedId = id;
			}
		}
		for (int k = 0; k < PlayerHandler.Get().NumberOfPlayers(); k++)
		{
			Player player = PlayerHandler.Get().PlayerList()[k];
			int id = player.Id;
			if ((player.AbilityButton_2_IsDown_RAW() && !player.UsesKeyboardAndMouse) || player.SelectButton_isDown_RAW())
			{
				returnPressed = true;
				returnStartedId = id;
			}
		}
		if (returnPressed && GameSession.IsInitialized())
		{
			if (allReady)
			{
				isLoading = true;
				Transition();
				GameSessionHandler.LoadAbilitySelectScene();
			}
			else
			{
				abilitySelectUi.NotifySomeoneIsBlockedByOpenAbilityList(returnStartedId);
			}
		}
		else if (startPressed)
		{
			if (allReady)
			{
				AudioManager.Get().Play("startGame");
				isLoading = true;
				Transition();
				GameSessionHandler.LoadNextLevelScene();
			}
			else
			{
				abilitySelectUi.NotifySomeoneIsBlockedByOpenAbilityList(startedId);
			}
		}
	}

	/// <summary>
	/// Cancels all pending coroutines, including the delayed button reveals from OnEnable, so
	/// nothing appears during the exit. Rows then leave one after another. For example, with
	/// DelaySpacing 0.1 and transitionSpeed 1, rows start hiding at 0, 0.1 and 0.2 s, the
	/// change-abilities button at 0.1 s and the next-level button at 0.2 s. Each is removed
	/// deleteDelay seconds after it starts hiding.
	/// </summary>
	private void Transition()
	{
		StopAllCoroutines();
		for (int i = 0; i < playerRows.Count; i++)
		{
			StartCoroutine(DelayedRemove(playerRows[i], (float)i * DelaySpacing / transitionSpeed, deleteDelay));
		}
		PlayerHandler.Get().PlayerList();
		StartCoroutine(DelayedDeactivate(changeAbilitiesRef, 1f * DelaySpacing / transitionSpeed, deleteDelay));
		StartCoroutine(DelayedDeactivate(nextLevelRef, 2f * DelaySpacing / transitionSpeed, deleteDelay));
		// Only the triangle chosen in OnEnable is active, so only that one gets its hide trigger.
		if (WinnerTriangleRef.isActiveAndEnabled)
		{
			WinnerTriangleRef.SetBool("visible", value: false);
		}
		if (DrawTriangleRef.isActiveAndEnabled)
		{
			DrawTriangleRef.SetBool("visible", value: false);
		}
		if (teams2v2TriangleRef.isActiveAndEnabled)
		{
			teams2v2TriangleRef.SetBool("visible", value: false);
		}
		if (teams3v1TriangleRef.isActiveAndEnabled)
		{
			teams3v1TriangleRef.SetBool("visible", value: false);
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < playerRows.Count; i++)
		{
			Updater.DestroyFix(playerRows[i]);
		}
		playerRows.Clear();
		changeAbilitiesRef.SetActive(value: false);
		nextLevelRef.SetActive(value: false);
		// Restarts the input grace period for the next time this screen is shown.
		timeSinceDisabled = 0f;
	}

	/// <summary>
	/// Clears the shared loading flag so input works again. It also builds a fresh row list and
	/// then counts the most recent winners.
	/// </summary>
	private void OnEnable()
	{
		isLoading = false;
		playerRows = new List<GameObject>();
		List<Player> players = PlayerHandler.Get().PlayerList();
		List<Player> sortedPlayers = new List<Player>();
		for (int i = 0; i < players.Count; i++)
		{
			sortedPlayers.Add(players[i]);
		}
		int winnerCount = 0;
		for (int j = 0; j < sortedPlayers.Count; j++)
		{
			if (sortedPlayers[j].IsMostRecentWinner)
			{
				winnerCount++;
			}
		}
		bool isDraw = false;
		// It is a draw only if at least two most recent winners are on different teams. Several
		// winners on one team is a team win.
		if (winnerCount > 1)
		{
			for (int k = 0; k < sortedPlayers.Count; k++)
			{
				if (!sortedPlayers[k].IsMostRecentWinner)
				{
					continue;
				}
				for (int l = k + 1; l < sortedPlayers.Count; l++)
				{
					if (sortedPlayers[l].IsMostRecentWinner)
					{
						isDraw |= sortedPlayers[l].Team != sortedPlayers[k].Team;
					}
				}
			}
		}
		sortedPlayers.Sort(new PlayerSorter());
		// The layout is chosen from winnerCount and isDraw. One winner gives the single triangle.
		// Winners on different teams give the draw layout. Two winners on one team give 2v2. Any
		// other count, including three winners on one team, reaches the 3v1 layout, which reads
		// the first three sorted players. Each layout takes colours from the front of the list
		// sorted by PlayerSorter.
		if (winnerCount == 1)
		{
			DrawTriangleRef.gameObject.SetActive(value: false);
			teams2v2TriangleRef.gameObject.SetActive(value: false);
			teams3v1TriangleRef.gameObject.SetActive(value: false);
			WinnerTriangleRef.gameObject.SetActive(value: true);
			WinnerRef.material = sortedPlayers[0].Color;
			WinnerTriangleRef.SetBool("visible", value: true);
		}
		else if (isDraw)
		{
			WinnerTriangleRef.gameObject.SetActive(value: false);
			teams2v2TriangleRef.gameObject.SetActive(value: false);
			teams3v1TriangleRef.gameObject.SetActive(value: false);
			DrawTriangleRef.gameObject.SetActive(value: true);
			DrawTriangleRef.SetBool("visible", value: true);
			int drawSlot = 0;
			for (int m = 0; m < sortedPlayers.Count; m++)
			{
				if (sortedPlayers[m].IsMostRecentWinner)
				{
					winnersOfDraw[drawSlot].gameObject.SetActive(value: true);
					winnersOfDraw[drawSlot].material = sortedPlayers[m].Color;
					drawSlot++;
				}
			}
			// Hides the draw slots left over after the winners have been placed.
			for (; drawSlot < winnersOfDraw.Length; drawSlot++)
			{
				winnersOfDraw[drawSlot].gameObject.SetActive(value: false);
			}
		}
		else if (winnerCount == 2)
		{
			WinnerTriangleRef.gameObject.SetActive(value: false);
			DrawTriangleRef.gameObject.SetActive(value: false);
			teams3v1TriangleRef.gameObject.SetActive(value: false);
			teams2v2TriangleRef.gameObject.SetActive(value: true);
			teams2v2WinnersRef[0].material = sortedPlayers[0].Color;
			teams2v2WinnersRef[1].material = sortedPlayers[1].Color;
			teams2v2TriangleRef.SetBool("visible", value: true);
		}
		else
		{
			WinnerTriangleRef.gameObject.SetActive(value: false);
			DrawTriangleRef.gameObject.SetActive(value: false);
			teams2v2TriangleRef.gameObject.SetActive(value: false);
			teams3v1TriangleRef.gameObject.SetActive(value: true);
			teams3v1WinnersRef[0].material = sortedPlayers[0].Color;
			teams3v1WinnersRef[1].material = sortedPlayers[1].Color;
			teams3v1WinnersRef[2].material = sortedPlayers[2].Color;
			teams3v1TriangleRef.SetBool("visible", value: true);
		}
		// The buttons appear after every row slot. For example, with Delay 0.5, four players,
		// DelaySpacing 0.1 and buttonsTextsDelay 0.2, change abilities appears at 1.1 s and next
		// level at 1.2 s.
		StartCoroutine(DelayedActivate(changeAbilitiesRef, Delay + (float)sortedPlayers.Count * DelaySpacing + buttonsTextsDelay));
		StartCoroutine(DelayedActivate(nextLevelRef, Delay + (float)(sortedPlayers.Count + 1) * DelaySpacing + buttonsTextsDelay));
	}
}
