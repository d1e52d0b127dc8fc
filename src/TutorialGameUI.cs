/*
 * Tutorial game screen that logs show and cancel analytics. The back button calls onLeaveTutorial
 * when one is set; otherwise it plays a sound, shows the lobby and requests a forfeit.
 */
using System;

public class TutorialGameUI : GameUI
{
	public Action onLeaveTutorial;

	protected override void OnAwake()
	{
		base.OnAwake();
		AnalyticsLogger.AddLog(AnalyticLogMessage.Tutorial_Show);
	}

	public override void OnBackButtonClicked()
	{
		AnalyticsLogger.AddLog(AnalyticLogMessage.Tutorial_Cancel);
		if (onLeaveTutorial == null)
		{
			AudioPlayer.MainAudio.PlayClip("OK");
			LobbyHolder.ShowLobby();
			networkManager.RequestByAction(new ApiAction(Actions.ForfeitAndLobby));
			MessageQueue.WaitForRefresh();
		}
		else
		{
			onLeaveTutorial();
		}
	}
}
