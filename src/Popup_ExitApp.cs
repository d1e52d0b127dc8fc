/*
 * Confirms quitting the app. Both buttons log an analytics entry and close the popup through
 * Cancel, and Exit then calls Application.Quit.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Called on exiting the lobby.
/// </summary>
public class Popup_ExitApp : PopupPainter
{
    public void DontExit()
    {
        PlayMainAudioClip("Cancel");
        AnalyticsLogger.AddLog(AnalyticLogMessage.CloseApp_Close);
        Cancel();
    }

    public void Exit()
    {
        Cancel();

        PlayMainAudioClip("OK");
        AnalyticsLogger.AddLog(AnalyticLogMessage.CloseApp_Exit);

        Application.Quit();
    }
}
