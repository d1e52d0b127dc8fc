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
		// Nothing is requested when not at the lobby, and ReadyForNextAction is never called here.
		if (apiData.IsNowAtLobby)
		{
			networkManager.Request(NetworkRequest.GameLobby, null);
		}
	}
}
