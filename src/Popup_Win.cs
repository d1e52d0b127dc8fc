/*
 * Runs the end-of-match popup: it fills in both players' avatars and names, plays a timed win
 * sequence, and manages rematch choices. The sequence runs chips, then the cup, the chip movement
 * with sounds, the score and the chips-won label. rematchStatus is shared by the player's buttons,
 * opponent-suggestion checks (polled after a random delay and on GameFinished updates) and
 * opponent-left handling. The SwitchToItems override attaches a RematchPanel with the allowed
 * ratio buttons whenever the "PlayerMayRematch" or "OpponentWantsRematch" items are shown. Rematch
 * views only appear while the player still has chips.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Popup_Win : PopupPainter
{
    /// <summary>
    /// Only NotRequested lets an opponent suggestion change the view, so once the player has asked
    /// or the opponent has left, later suggestions are ignored.
    /// </summary>
    protected enum RematchStatus
    {
        NotRequested,
        PlayerRequested,
        OpponentRequested,
        OpponentLeft
    }

    /// <summary>
    /// Indexes into playersUI: 0 is the local player on the left, 1 the opponent on the right.
    /// </summary>
    private const int LEFT_PLAYER_ID = 0;
    private const int RIGHT_PLAYER_ID = 1;

    public ChipsAnimator chips;
    public WinDigit winCount;
    public WinPlayerUI[] playersUI;
    public RectTransform animatedChipsWon;
    public TextMeshProUGUI animatedChipsWonText;

    public string smallWinSoundClipName;
    public string mediumWinSoundClipName;
    public string bigWinSoundClipName;
    public string loseSoundClipName;
    public string winShownClipName;

    /// <summary>
    /// Starts as NotRequested, the enum's first value.
    /// </summary>
    RematchStatus rematchStatus;

    protected override void OnAwake()
    {
        base.OnAwake();

        Utils.ShowMainBackground(true);
    }

    protected override void OnStart()
    {
        base.OnStart();

        UpdatePlayersData();

        // A player with no chips gets neither rematch nor opponent-left items.
        if (IsMatchingAllowedForPlayer())
        {
            if (apiData.OpponentPresent)
            {
                SwitchToItems("PlayerMayRematch");
                // Started by name so OpponentHasLeft can stop it with the same string.
                StartCoroutine("WaitAndSync");
            }
            else
            {
                SwitchToItems("OpponentLeft");
            }
        }

        if (networkManager != null)
        {
            APIData.MatchResult matchResult = apiData.Match;
            if (matchResult != null)
            {
                LogEndGame(matchResult.match);
                // A PlayerWon result puts the cup on the left; playerPoints becomes leftCount,
                // which also picks the win sound.
                ShowWinner(matchResult.match == APIData.EndGameResult.PlayerWon, matchResult.playerPoints, matchResult.opponentPoints);
            }
        }
    }

    protected override void HandleAPIUpdate(APIUpdateReceived updateType)
    {
        ULogger.Info().Invoke("Popup_Win: HandleAPIUpdate = " + updateType);
        // A GameOn update closes the popup.
        if (updateType == APIUpdateReceived.GameOn)
        {
            HideAndKill();
            return;
        }

        if (updateType == APIUpdateReceived.WaitCancelled)
        {
            // the opponent has left the game
            OpponentHasLeft();
            return;
        }
    }

    protected override void HandleAPIDataWasSet(APIUpdateReceived updateType)
    {
        ULogger.Info().Invoke("Popup_Win: HandleAPIDataWasSet = " + updateType);

        // Any data update while no opponent is present counts as the opponent leaving and skips
        // the switch, so the WaitCancelled case below only runs while an opponent is still
        // reported present.
        if (!apiData.OpponentPresent)
        {
            // opponent has left
            OpponentHasLeft();
            return;
        }

        switch (updateType)
        {
            case APIUpdateReceived.Wait:
                break;
            case APIUpdateReceived.WaitCancelled:
                // the opponent has left the game
                OpponentHasLeft();
                break;
            case APIUpdateReceived.GameFinished:
                // Possibly the opponent has set a rematch
                CheckOpponentRematchSuggestion();
                break;
        }
    }

    protected override void HandlePopupReceived(PopupMessage popupMessage)
    {
        System.Type popupType = popupMessage.GetType();
        // Opponent offline or short of chips makes a rematch impossible: the opponent-left view is
        // shown if the player can still play, otherwise the popup closes.
        if (popupType == typeof(Popup_OpponentOffline) || popupType == typeof(Popup_OpponentNotEnoughChips))
        {
            // Player has been notified the opponent is Offline. 
            // Or Opp doesn't have enough chips.
            if (IsMatchingAllowedForPlayer())
            {
                SwitchToItems("OpponentLeft");
            }
            else
            {
                HideAndKill();
            }
        }

        if (popupType == typeof(Popup_NoChips) || popupType == typeof(Popup_NotEnoughChips))
        {
            // this popup requires a new board so it should not be here any longer
            HideAndKill();
        }
    }
    #region Log
    void LogEndGame(APIData.EndGameResult result)
    {
        if (apiData.CurrentBoard != null && apiData.CurrentGameState != null)
        {
            // Pot is the board stake plus player_bet when set: stake 100 with bet 50 gives 150,
            // stake 100 with no bet gives 100. The result is logged as 0 when the opponent won and
            // 1 otherwise.
            int potSize = apiData.CurrentBoard.stake + (apiData.CurrentBoard.player_bet.HasValue ? apiData.CurrentBoard.player_bet.Value : 0);
            AnalyticsLogger.AddLog(AnalyticLogMessage.Game_Finished, new AnalyticData(potSize, (result == APIData.EndGameResult.OpponentWon) ? 0 : 1, apiData.CurrentBoard.OpponentType(), apiData.CurrentBoard.GameServed(), apiData.CurrentTableName, apiData.CurrentGameState.opponent.id));
        }
    }
    #endregion

    void OpponentHasLeft()
    {
        // stop any coroutine that may be active
        StopCoroutine("WaitAndSync");
        // Setting OpponentLeft also makes CheckOpponentRematchSuggestion a no-op from now on.
        rematchStatus = RematchStatus.OpponentLeft;

        if (IsMatchingAllowedForPlayer())
        {
            SwitchToItems("OpponentLeft");
        }
    }

    void UpdatePlayersData()
    {
        if (apiData.CurrentGameState == null)
        {
            return;
        }

        // The player fills the left slot and the opponent the right one, matching the cup side
        // chosen in ShowWinner.
        networkManager.GetTextureFromRuntimeOrDownloadTexture(apiData.CurrentGameState.player.picture_url, playersUI[LEFT_PLAYER_ID].avatar);
        networkManager.GetTextureFromRuntimeOrDownloadTexture(apiData.CurrentGameState.opponent.picture_url, playersUI[RIGHT_PLAYER_ID].avatar);

        playersUI[LEFT_PLAYER_ID].name.text = apiData.CurrentGameState.player.first_name;
        playersUI[RIGHT_PLAYER_ID].name.text = apiData.CurrentGameState.opponent.first_name;
    }

    #region Win flow
    /// <summary>
    /// The win animation and the rematch polling run side by side as separate coroutines.
    /// </summary>
    public void ShowWinner(bool toTheLeft, int leftCount, int rightCount)
    {
        StartCoroutine(WinningFlow(toTheLeft, leftCount, rightCount));
        StartCoroutine("CheckForRematchSuggestionAtRandomTime");
    }

    /// <summary>
    /// Timeline from the start: music at 0 s, chips at 0.3 s, cup at 2.8 s, chip movement, sound
    /// and score at 3.8 s, chips-won label at 4.8 s.
    /// </summary>
    IEnumerator WinningFlow(bool winnerOnTheLeft, int leftCount, int rightCount)
    {
        // start music, then wait 300 msc
        AudioPlayer.MainAudio.PlayClip(winShownClipName, true);
        yield return new WaitForSeconds(0.3f);

        // show chips
        ShowChips();
        yield return new WaitForSeconds(2.5f);

        // show cup
        ShowCup(winnerOnTheLeft);
        // show cup and wait
        yield return new WaitForSeconds(1f);

        // move chips
        MoveChips(winnerOnTheLeft);

        // play win sounds
        if (leftCount == 3)
            GameAudioPlayer.PlayClipByName(smallWinSoundClipName);
        else if (leftCount == 4)
            GameAudioPlayer.PlayClipByName(mediumWinSoundClipName);
        else if (leftCount == 5)
            GameAudioPlayer.PlayClipByName(bigWinSoundClipName);
        else if (leftCount < 3)
            AudioPlayer.MainAudio.PlayClip(loseSoundClipName, true);

        // wait with count: set count
        DisplayWinCount(leftCount, rightCount);
        yield return new WaitForSeconds(1f);

        // show chips won
        if (apiData.CurrentBoard != null)
        {
            // lastNoneEmptyPot is the amount shown as won, beside the winner's avatar.
            DisplayChipsWon(winnerOnTheLeft, apiData.CurrentBoard.lastNoneEmptyPot);
        }
    }

    IEnumerator CheckForRematchSuggestionAtRandomTime()
    {
        // Waits a random 0.1 to 7 s, then checks four times 2 s apart; with a 3 s wait the checks
        // fall at 3, 5, 7 and 9 s.
        float waitTime = Random.Range(0.1f, 7f);
        ULogger.Warning().Invoke("Wait for rematch check, for: " + waitTime);
        yield return new WaitForSeconds(waitTime);

        // check to see if server has notified of a rematch option from the opponent
        ULogger.Warning().Invoke("CheckForRematchSuggestionAtRandomTime if RematchStatus.NotRequested!");

        for (int i = 0; i < 4; i++)
        {
            CheckOpponentRematchSuggestion();
            yield return new WaitForSeconds(2f);
        }
    }

    void CheckOpponentRematchSuggestion()
    {
        // check to see if server has notified of a rematch option from the opponent
        if (rematchStatus == RematchStatus.NotRequested && apiData.OpponentWantsRematch)
        {
            rematchStatus = RematchStatus.OpponentRequested;

            if (IsMatchingAllowedForPlayer())
            {
                SwitchToItems("OpponentWantsRematch");
            }
        }
    }
    #endregion

    #region Rematch
    /// <summary>
    /// The button variant without a ratio always sends ratio 1.
    /// </summary>
    public void RequestRematch()
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.Score_Rematch);
        rematchStatus = RematchStatus.PlayerRequested;
        SwitchToItems("PlayerRematch");
        networkManager.RequestByAction(new ApiAction(Actions.Rematch, 1));
    }

    /// <summary>
    /// Reached from RematchPanel buttons through handleRematchSelected with the ratio of the
    /// pressed button.
    /// </summary>
    public void RequestRematch(int ratio)
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.Score_Rematch, new AnalyticData(ratio));
        rematchStatus = RematchStatus.PlayerRequested;
        SwitchToItems("PlayerRematch");
        networkManager.RequestByAction(new ApiAction(Actions.Rematch, ratio));
    }

    public void RequestNewOpponent()
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.Score_NewOpponent);
        networkManager.RequestByAction(new ApiAction(Actions.InviteRandom));
    }

    public void AcceptRematchRequest()
    {
        SwitchToItems("Rematching");
        // Accepting the opponent's suggestion sends ratio 0, unlike the request methods, which
        // send a ratio.
        networkManager.RequestByAction(new ApiAction(Actions.Rematch, 0));
    }
    #endregion

    void ShowChips()
    {
        DisplayItems("Chips");
    }

    void ShowCup(bool isLeftCup)
    {
        if (isLeftCup)
        {
            DisplayItems("LeftCup");
        }
        else
        {
            DisplayItems("RightCup");
        }
    }

    void MoveChips(bool toTheLeft)
    {
        chips.DealChipsToWinner(toTheLeft);
    }

    void DisplayWinCount(int left, int right)
    {
        // winCount is optional; without it the score is not shown.
        if (winCount == null)
        {
            return;
        }

        winCount.DisplayDigits(left, right);
    }

    void DisplayChipsWon(bool winnerOnTheLeft, int chipsWon)
    {
        int index = winnerOnTheLeft ? LEFT_PLAYER_ID : RIGHT_PLAYER_ID;
        // N0 adds group separators and drops decimals, so 12500 becomes "+12,500" in an English
        // culture.
        animatedChipsWonText.text = string.Format("+{0}", chipsWon.ToString("N0"));
        // Reparenting under the winner's anchor and zeroing anchoredPosition places the label
        // exactly on that anchor.
        animatedChipsWon.SetParent(playersUI[index].chipsWonBasePosition);
        animatedChipsWon.anchoredPosition = Vector2.zero;
        animatedChipsWon.gameObject.SetActive(true);
    }

    bool IsMatchingAllowedForPlayer()
    {
        // True only when game state exists and the player has more than 0 chips.
        return apiData.CurrentGameState == null ? false : (apiData.CurrentGameState.player.chips <= 0 ? false : true);
    }

    IEnumerator WaitAndSync()
    {
        yield return new WaitForSeconds(4.0f);
        // Four seconds after the rematch view appears, the server is asked to sync with the
        // opponent.
        networkManager.RequestByAction(new ApiAction(Actions.SyncWithOpponent));
    }

    void SetRematchPanel(RematchPanel rematchPanel)
    {
        if (rematchPanel == null)
        {
            return;
        }

        // Null or empty leaves the panel as it was, with an error logged.
        var availableRematches = AvailableRematches;
        if (availableRematches == null || availableRematches.Count < 1)
        {
            ULogger.Error().Invoke("No available rematches!");
            return;
        }

        // Each button will call RequestRematch(int) with its own ratio.
        rematchPanel.handleRematchSelected = RequestRematch;
        rematchPanel.ClearButtons();

        foreach (var availableRematch in availableRematches)
        {
            int ratio = availableRematch.Key;
            string buttonText;
            // Ratios 2 and 3 have their own labels; every other ratio, including 1, uses the
            // Rematch_Ratio1 label.
            switch (ratio)
            {
                case 2:
                    buttonText = I2.Loc.ScriptLocalization.Get("Rematch_Ratio2");
                    break;
                case 3:
                    buttonText = I2.Loc.ScriptLocalization.Get("Rematch_Ratio3");
                    break;
                default:
                    buttonText = I2.Loc.ScriptLocalization.Get("Rematch_Ratio1");
                    break;
            }

            rematchPanel.DrawRematchOption(ratio, buttonText);
        }
    }

    /// <summary>
    /// Caps the server's ratios by the opponent's suggestion: with ratios 1, 2 and 3 and suggestion
    /// 2, the result holds 1 and 2. A suggestion of 0 or less returns the server's dictionary
    /// itself, and missing ratios give null.
    /// </summary>
    Dictionary<int, RematchData> AvailableRematches
    {
        get
        {
            Dictionary<int, RematchData> availableRematches = null;
            if (apiData.RematchRatiosAvailable != null)
            {
                int opponentMaxRematchRatio = apiData.OpponentRematchSuggestion;
                if (opponentMaxRematchRatio > 0)
                {
                    availableRematches = new Dictionary<int, RematchData>();
                    foreach (var rematch in apiData.RematchRatiosAvailable)
                    {
                        // filter out any rematch values higher than the opponent allows
                        if (rematch.Key <= opponentMaxRematchRatio)
                        {
                            availableRematches.Add(rematch.Key, rematch.Value);
                        }
                    }
                }
                else
                {
                    availableRematches = apiData.RematchRatiosAvailable;
                }
            }

            return availableRematches;
        }
    }

    /// <summary>
    /// The base switch always runs first. After that, the override returns null for anything except
    /// a single rematch item, so only the two rematch views return their items. A null or
    /// multi-item call logs an error and breaks into the debugger.
    /// </summary>
    public override GameObject[] SwitchToItems(params string[] itemsID)
    {
        var displayedItems = base.SwitchToItems(itemsID);

        RematchPanel addToRematchPanel = null;
        if (itemsID == null || itemsID.Length > 1)
        {
            ULogger.Error().Invoke("Please add support for multiple items switch in Popup_Win.");
            Debug.DebugBreak();
            return null;
        }

        switch (itemsID[0])
        {
            case "PlayerMayRematch":
            case "OpponentWantsRematch":
                // Uses the first displayed item that contains a RematchPanel; if none does,
                // SetRematchPanel receives null and does nothing.
                for (int i = 0; i < displayedItems.Length; i++)
                {
                    addToRematchPanel = displayedItems[i].GetComponentInChildren<RematchPanel>();
                    if (addToRematchPanel != null)
                    {
                        // found it
                        break;
                    }
                }
                break;
            default:
                // not this popup's responsibility!!
                return null;
        }

        SetRematchPanel(addToRematchPanel);

        return displayedItems;
    }
}
