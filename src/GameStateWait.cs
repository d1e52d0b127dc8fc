/*
 * Holds the player in a waiting state: it may show the find-opponent popup, then schedules a
 * random recouple request for the time given by the server's wait data. The coroutine is started
 * and stopped by name, so killing the state cancels a pending request.
 */
using UnityEngine;
using System;
using System.Collections;

public class GameStateWait : GameState
{
	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnKilled()
	{
		// Unity's overloaded equality is true once this component is destroyed, so OnKilled then
		// returns before touching coroutines or the base class.
		if (this == null)
		{
			return;
		}
		StopCoroutine("WaitAndRecouple");

		base.OnKilled();
	}
	
	protected override void AddActionsToState()
	{
		GameObject activeNode;
		// The popup is queued only before any lobby has run and only when that popup node is not
		// already present.
		if (!GameStateLobby.weHavePassedLobby && !APINodeObject.TryToGetAPINode("Popup_FindOpponent", out activeNode))
		{
			AddQueuedStateAction(new StateAction(PopupWaitScreen));
		}
		AddQueuedStateAction(new StateAction(RecoupleAfterDelay));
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

	void PopupWaitScreen()
	{
		StateProcessor.ShowLocalPopup("Popup_FindOpponent");

		ReadyForNextAction();
	}

	void RecoupleAfterDelay()
	{
		if (apiData.CurrentWaitState != null && apiData.CurrentWaitState.recouple_at != null)
		{
			DateTime recoupleTime = (DateTime)apiData.CurrentWaitState.recouple_at;

			// This is measured against local time. A recouple_at 90 s ahead waits 90 s; one
			// already past gives a negative value, and the request goes out at once.
			float secondsUntilRecouple = (float)(recoupleTime - DateTime.Now).TotalSeconds;

			StartCoroutine("WaitAndRecouple", secondsUntilRecouple);			
		}
		ReadyForNextAction();
	}

	IEnumerator WaitAndRecouple(float secondsUntilRecouple)
	{
		ULogger.Info()("WaitAndRecouple after " + secondsUntilRecouple + " seconds");
		if (secondsUntilRecouple > 0)
		{
			yield return new WaitForSeconds(secondsUntilRecouple);
		}

		ULogger.Warning()("WaitAndRecouple time to recouple!");
		networkManager.Request(NetworkRequest.GameRecoupleRandom, null);
	}
}
