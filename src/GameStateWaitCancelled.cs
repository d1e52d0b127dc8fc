using UnityEngine;

public class GameStateWaitCancelled : GameState
{
	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnKilled()
	{
		base.OnKilled();
	}
	
	protected override void AddActionsToState()
	{
		AddQueuedStateAction(new StateAction(LobbyOrNewOpponent));
	}
	
	protected override void HandleAPIUpdate(APIUpdateReceived updateType)
	{
		switch(updateType)
		{
			case APIUpdateReceived.GameOn:
			case APIUpdateReceived.Lobby:
			case APIUpdateReceived.GameFinished:
			case APIUpdateReceived.Wait:
			case APIUpdateReceived.WaitCancelled:
			{
				EndState();
			}
			break;
		}
	}

	void LobbyOrNewOpponent()
	{
		// At the lobby the lobby is requested and its update ends the state. Elsewhere (the win
		// popup's new opponent) the updates that follow may already be queued behind this state, so
		// it ends now.
		if (apiData.IsNowAtLobby)
		{
			networkManager.Request(NetworkRequest.GameLobby, null);
		}
		else
		{
			EndState();
		}
	}
}
