/*
 * Confirms leaving a running game. DontExit logs and closes the popup, while Exit closes it, logs,
 * requests a forfeit with a return to the lobby, and then closes every open panel.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Handles the on exit from game popup.
/// </summary>
public class Popup_ExitFromGame : PopupPainter
{

    public void DontExit()
    {
        PlayMainAudioClip("Cancel");
        AnalyticsLogger.AddLog(AnalyticLogMessage.ExitGame_Close);
        Cancel();
    }

    public void Exit()
    {
        Cancel();
        PlayMainAudioClip("OK");
        AnalyticsLogger.AddLog(AnalyticLogMessage.ExitGame_Lobby);
        RequestForfeitAndLobby();
        PanelPainter.CloseAllPanels();
    }
}
