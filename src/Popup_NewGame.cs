/*
 * Announces a newly unlocked game, choosing the button layout by whether the player is at the
 * lobby or at a table. It shows the game's own image when its texture is available. The asset name
 * arrives as the popup's loading data in OnStart, and the current table name is captured in
 * OnAwake; both feed the analytics entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class Popup_NewGame : PopupPainter {

    public UnityEngine.UI.RawImage newGameImage;
    private string newGameAssetName;
    private string existingGameName;

    public void BackToGame()
    {
        //no need to send bonus. It was at the original flow idea, but not what it currently is.
        apiData.LevelUpFlowDone();
        HideAndKill();
    }

    public void LogGoToLobbyAndGameType()
    {
        // Logs the two names joined with an underscore, e.g. "newgame_current"; a missing name
        // leaves its side empty.
        AnalyticsLogger.AddLog(AnalyticLogMessage.NewGame_ToLobby, new AnalyticData(newGameAssetName + "_" + existingGameName));
    }

    public void LogGoToGameAndGameType()
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.NewGame_BackToGame, new AnalyticData(newGameAssetName + "_" + existingGameName));
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        AudioPlayer.MainAudio.PlayClip("NewTable", true);
        if (!apiData.IsNowAtLobby)
        {
            DisplayItems(new string[] { "DualButtonView" });
        }
        else
        {
            DisplayItems(new string[] { "SingleButtonView" });
        }
        existingGameName = apiData.CurrentTableAssetBundleName;
    }

    protected override void OnStart()
    {
        base.OnStart();
        DisplayMainImage();
    }

    private void DisplayMainImage()
    {
        // The loading data must be a string or null; a null or empty name falls back to the
        // default image.
        newGameAssetName = (string)loadingData;
        if (!string.IsNullOrEmpty(newGameAssetName))
        {
            ShowNewGameImage();
        }
        else { SwitchToItems(new string[] { "DefaultGameImage" }); }
    }

    private void ShowNewGameImage()
    {        
        var assets = AssetBundlesTextureManager.GetGameAssetsByName(newGameAssetName);
        // Falls back to the default image when the asset set, its texture or the target image is
        // missing.
        if (assets != null && assets.newGameTexture != null && newGameImage != null)
        {
            newGameImage.texture = assets.newGameTexture;
            SwitchToItems(new string[] { "PerGameImage" });
        }
        else { SwitchToItems(new string[] { "DefaultGameImage" }); }
    }
}
