/*
 * Matchmaking popup. On awake it starts or reuses the game audio player, logs that matching is
 * shown and records the start time. It hides itself on GameFinished or WaitCancelled updates, and
 * on Lobby updates only after a one-second delay has set isCancelable. When GameOn data is set, it
 * fills in both players' pictures and names. Half a second later it plays the match-found clip and
 * switches on the "MatchFoundObjects" group, then hides itself three seconds after that.
 * Cancelling forfeits to the lobby, stops the game audio and logs the seconds spent waiting.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Popup_FindOpponent : PopupPainter
{
    public RawImage playerImage;
    public RawImage opponentImage;
    public Text playerName;
    public Text opponentName;

    public string gameAudioPlayerPrefabName = "GameAudioPlayer";
    public string playlistToPlayOnAwake = "MainGame";
    public string clipToPlayOnMatchFound = "OpponentFound";

    GameAudioPlayer gameAudio;
    /// <summary>
    /// Stays false for the first second after awake, so Lobby updates during that time do not close
    /// the popup.
    /// </summary>
    bool isCancelable = false;

    float startTime;

    public void StopGameAudio()
    {
        if (gameAudio != null)
        {
            gameAudio.GameDone();
        }
    }

    public void MarkCancelSelected()
    {
        PlayMainAudioClip("Cancel");
        RequestForfeitAndLobby();
        StopGameAudio();
        // Seconds since OnAwake, truncated by the int cast: 7.8 s is logged as 7.
        float deltaTime = Time.time - startTime;

        AnalyticsLogger.AddLog(AnalyticLogMessage.MatchingYou_Cancel, new AnalyticData((int)deltaTime));
        Cancel();

    }

    protected override void OnAwake()
    {
        base.OnAwake();
        // play music
        PlayStartGameMusic();

        StartCoroutine(AllowCancelInAWhile());

        AnalyticsLogger.AddLog(AnalyticLogMessage.MatchingYou_Show, new AnalyticData(apiData.CurrentTableName));

        startTime = Time.time;
    }

    protected override void HandleAPIUpdate(APIUpdateReceived updateType)
    {
        switch (updateType)
        {
            case APIUpdateReceived.Lobby:
                // even with "PreventPreviousStatesOfType" this still can happen...
                if (isCancelable)
                    HideAndKill();
                break;
            case APIUpdateReceived.GameFinished:
            case APIUpdateReceived.WaitCancelled:
                HideAndKill();
                break;
        }
    }

    protected override void HandleAPIDataWasSet(APIUpdateReceived updateType)
    {
        switch (updateType)
        {

            case APIUpdateReceived.GameOn:
                ShowStartGame();
                break;
        }
    }

    IEnumerator AllowCancelInAWhile()
    {
        yield return new WaitForSeconds(1);
        isCancelable = true;
    }

    private void PlayStartGameMusic()
    {
        gameAudio = GameObject.FindObjectOfType<GameAudioPlayer>();

        // An existing player that reports IsGameDone is not reused; a fresh one is instantiated
        // from the current table's asset bundle.
        if (gameAudio == null || gameAudio.IsGameDone)
        {

            GameObject go = AssetsLoader.GetPrefabByNameAndBundleNameAndInstantiateIt(gameAudioPlayerPrefabName, apiData.CurrentTableAssetBundleName);
            if (go != null)
            {
                gameAudio = go.GetComponent<GameAudioPlayer>();
            }
        }

        // If instantiation returned nothing, no music plays and an error is logged instead.
        if (gameAudio != null)
        {
            gameAudio.PlayPlaylist(playlistToPlayOnAwake);
        }
        else
        {
            ULogger.Error()("Could not start the GameAudio :( it is null for some reasons...");
        }
    }

    private void ShowStartGame()
    {
        UpdatePlayersPicture();
        UpdatePlayersName();
        AnimateMatchStart();
    }

    void PlayFoundMatchClip()
    {
        AudioPlayer.MainAudio.PlayClip(clipToPlayOnMatchFound, true);
    }

    private void UpdatePlayersPicture()
    {
        networkManager.GetTextureFromRuntimeOrDownloadTexture(apiData.CurrentGameState.player.picture_url, playerImage);
        networkManager.GetTextureFromRuntimeOrDownloadTexture(apiData.CurrentGameState.opponent.picture_url, opponentImage);
    }

    private void UpdatePlayersName()
    {
        // The local player's real name is shown only when socially logged in; otherwise the
        // localized text under the key Player_Local is shown.
        if (SocialConnection.IsLoggedIn())
        {
            playerName.text = apiData.CurrentGameState.player.first_name;
        }
        else
        {
            playerName.text = I2.Loc.ScriptLocalization.Get("Player_Local");
        }

        opponentName.text = apiData.CurrentGameState.opponent.first_name;
    }

    private void AnimateMatchStart()
    {
        StartCoroutine(WaitAndAnimateMatchStart());
    }

    IEnumerator WaitAndAnimateMatchStart()
    {
        yield return new WaitForSeconds(0.5f);
        PlayFoundMatchClip();
        // Activates only the MatchFoundObjects group and deactivates every other switch group of
        // this popup.
        SwitchToItems("MatchFoundObjects");

        yield return new WaitForSeconds(3);
        // Closes and destroys the popup 3.5 seconds after GameOn in total.
        HideAndKill();

    }
}
