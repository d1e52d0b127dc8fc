using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The lobby screen (prefab "LobbyCanvas"): the player's panel on top, bonus, gifts and the last
/// contest winner at the bottom, and the table cards in between.
/// </summary>
public class LobbyUI : MonoBehaviour
{
    public Canvas lobbyCanvas;
    public GameObject content;
    public LobbyTopPanel uiTopPanel;
    public LobbyBottomPanel uiBottomPanel;
    public RoomList roomList;
    public ItemPathAnimator chipsAnimator;
    public ItemPathAnimator giftAnimator;
    public FontUpdatableTextObjects tmpTextObjects;

    private APIData apiData = APIData.GetInstance();

    void Awake()
    {
        // The prefab's bonus bar fill carries the smooth bar that the countdown moves.
        uiBottomPanel.specialBonusView.barFill.gameObject.AddComponent<SmoothScrollBar>();
    }

    public void ShowContent()
    {
        content.SetActive(true);
    }

    public void ShowLobby(bool show)
    {
        lobbyCanvas.enabled = show;
    }

    public void ViewingMainLobby()
    {
        ShowLobby(true);
        UpdatePlayerData();
    }

    public void HandlePopUpDone()
    {
        UpdatePlayerData();
    }

    public void UpdateLobbyScreen()
    {
        UpdatePlayerData();
        UpdateProfilePictures();
        UpdateLastWinner();
        roomList.UpdateListOfRooms(apiData.TableList, HandleRoomSelected);

        StopCoroutine("CountDownToBonusAndDeal");
        StartCoroutine("CountDownToBonusAndDeal");
    }

    public void UpdateProfilePictures()
    {
        if (apiData.CurrentPlayer != null)
        {
            NetworkManager.GetInstance().GetTextureFromRuntimeOrDownloadTexture(apiData.CurrentPlayer.picture_url, uiTopPanel.avatar);
        }

        State_Lobby lobby = apiData.CurrentLobbyState;
        if (lobby != null && lobby.contest != null && lobby.contest.last_winner != null)
        {
            NetworkManager.GetInstance().GetTextureFromRuntimeOrDownloadTexture(lobby.contest.last_winner.picture_url, uiBottomPanel.firstPlayerAvatar);
        }
    }

    public void UpdateFontForCurrentLanguage()
    {
        tmpTextObjects.UpdateAllTMPTextObjects(FontManager.MainTMPFont);
        uiTopPanel.UpdateProgressionData(apiData);
        uiBottomPanel.ResetSetWinnerText();
    }

    private void UpdatePlayerData()
    {
        Player player = apiData.CurrentPlayer;
        if (player == null)
        {
            return;
        }

        StartCoroutine(uiTopPanel.UpdateChipsCount(player.chips));
        uiTopPanel.UpdateProgressionData(apiData);
        uiBottomPanel.DisplayGiftIcon(player.gifts_count > 0);
        uiBottomPanel.giftsText.text = player.gifts_count.ToString();
    }

    private void UpdateLastWinner()
    {
        State_Lobby lobby = apiData.CurrentLobbyState;
        if (lobby == null || lobby.contest == null || lobby.contest.last_winner == null)
        {
            return;
        }

        uiBottomPanel.LastWinnerName = lobby.contest.last_winner.first_name;
        uiBottomPanel.LastWinnerNumbers = lobby.contest.last_winner_chips;
    }

    /// <summary>
    /// Asks for an opponent at the chosen table; RoomSelector has already made it the current table.
    /// A table whose bundle is not loaded yet downloads it on its card first, so the wait finds the
    /// table's music; a failed download stays on the card and sends nothing.
    /// </summary>
    private void HandleRoomSelected(TableNG table, RoomSelector room)
    {
        if (table.locked || !table.enabled || room.AssetDownloadingInProgress)
        {
            return;
        }

        if (AssetsLoader.GetGameObjectAsset(table.asset_id, "GameAudioPlayer") == null)
        {
            room.AssetDownloadingInProgress = true;
            AssetBundleManager.UpdateProgress handleProgress = null;
            handleProgress = progress =>
            {
                if (progress == AssetBundleManager.COMPLETED_LOADING || progress == AssetBundleManager.FAILED_DOWNLOAD)
                {
                    AssetBundleManager.onProgressUpdated -= handleProgress;
                    room.AssetDownloadingInProgress = false;
                }

                if (progress != AssetBundleManager.COMPLETED_LOADING)
                {
                    room.UpdateProgress(progress);
                    return;
                }

                room.HideLoadingProgress();
                HandleRoomSelected(table, room);
            };
            AssetBundleManager.onProgressUpdated += handleProgress;
            AssetsLoader.DownloadMissingTableAssetBundle(table.asset_id);
            return;
        }

        // The wait state shows the find-opponent popup only before the lobby was seen; from here the lobby shows it.
        StateProcessor.ShowLocalPopup("Popup_FindOpponent");
        NetworkManager.GetInstance().RequestByAction(new ApiAction(Actions.InviteRandom));
    }

    /// <summary>
    /// Once a second: the time left until the next refill and until the active offer expires.
    /// </summary>
    private IEnumerator CountDownToBonusAndDeal()
    {
        State_Lobby lobby = apiData.CurrentLobbyState;
        if (lobby != null && lobby.refill_wait_period > 0)
        {
            uiBottomPanel.InformOfCountStart(lobby.refill_wait_period);
        }

        while (true)
        {
            if (lobby != null && lobby.refill_at != null)
            {
                uiBottomPanel.SetTimeToBonus((int)(lobby.refill_at.Value - DateTime.Now).TotalSeconds);
            }

            Offer offer;
            uiTopPanel.SetTimeToDeal(apiData.GetLatestActiveOffer(out offer) ? (int)(offer.expires_at.Value - DateTime.Now).TotalSeconds : 0);

            yield return new WaitForSeconds(1);
        }
    }
}
