/*
 * Runs the lobby as a game state. On start it plays the lobby music, marks the lobby as passed,
 * clears the game-over flag, and finds or creates the lobby UI. Its one queued action refreshes
 * that UI and ends the state. Incoming API updates then decide whether the music stops and the UI
 * is destroyed.
 */
using UnityEngine;

public class GameStateLobby : GameState
{
	private LobbyUI lobbyUI;
	public int timeToDeal;

	[Header("GameStateLobby")]
	public static bool weHavePassedLobby = false;

	/// <summary>
	/// Reuses a LobbyUI already in the scene or else instantiates the prefab, so callers get a UI
	/// even if the one found in OnStart has since been destroyed.
	/// </summary>
	protected LobbyUI ActiveLobbyUI
	{
		get
		{
			if (lobbyUI == null)
			{
				lobbyUI = FindObjectOfType<LobbyUI>();
				if (lobbyUI == null)
				{
					lobbyUI = Instantiate(LobbyUIprefab);
				}
			}

			return lobbyUI;
		}
	}
	
	public LobbyUI LobbyUIprefab
	{ 
		get 
		{ 
			return LobbyHolder.LobbyUIprefab;
		}
	}

	public void LeaveLobby()
	{
		ULogger.Warning()("Leaving Lobby!");
		AudioPlayer.MainAudio.StopClip("LobbyMusic");
		if (lobbyUI != null)
		{
			Destroy(lobbyUI.gameObject);
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
	}

	protected override void OnStart()
	{
		base.OnStart();
		AudioPlayer.MainAudio.PlayClip("LobbyMusic");
		weHavePassedLobby = true;
		InGameState.gameMarkedAsOver = false;
		lobbyUI = FindObjectOfType<LobbyUI>();
		if (lobbyUI == null)
		{
			lobbyUI = Instantiate(LobbyUIprefab);
		}
	}

	protected override void OnKilled()
	{
		base.OnKilled();
	}
	
	protected override void AddActionsToState()
	{
		AddQueuedStateAction(new StateAction(UpdateLobbyScreen));
	}
	
	protected override void HandleAPIUpdate(APIUpdateReceived updateType)
	{
		switch(updateType)
		{
			case APIUpdateReceived.GameOn:
			case APIUpdateReceived.GameFinished:
            case APIUpdateReceived.TutorialOn:
			{
				EndState();
				LeaveLobby();
			}
			break;
			
			// Wait stops the music but keeps the UI, and Lobby or Login keep both.
			case APIUpdateReceived.Wait:
			{
				AudioPlayer.MainAudio.StopClip("LobbyMusic");
				EndState();
			}
			break;
			
			case APIUpdateReceived.Lobby:
			case APIUpdateReceived.Login:
			{
				EndState();
			}
			break;
		}
	}
	
	void UpdateLobbyScreen()
	{
		ActiveLobbyUI.ShowContent();
		ActiveLobbyUI.UpdateLobbyScreen();
		
		EndState();
	}
}
