using UnityEngine;

/// <summary>
/// Extends the PanelPainter functionality resolving some general functionality. 
/// 
/// - Works with all Popup_XXX classes
/// - Contains extra functionality such as urls 
/// - Can be closed in various ways (Retry, Refresh, BackToLobby, Cancel)
/// - Can handle apiData.OnPopupReceived(PopupMessage popupMessage) event
/// </summary>
public class PopupPainter : PanelPainter
{
    /// <summary>
    /// This hides the base class's private apiData; the base subscriptions use their own reference
    /// to the same instance.
    /// </summary>
    protected APIData apiData = APIData.GetInstance();

    #region Actions to usables

    /// <summary>
    /// Opens url on platform specific store
    /// </summary>
    public void GoToStore()
    {
        Utils.OpenURL("https://chrome.google.com/webstore/detail/five-o-poker/jajjdppmldkodfjppfhfhmgnefjipbph?hl=en");
    }

    public void BuyChips()
    {
        StateProcessor.ShowLocalPopup("Popup_Store", true, null);
    }

    /// <summary>
    /// navigates back to the lobby. 
    /// </summary>
    public void BackToLobby()
    {
        // This uses a different call from RequestForfeitAndLobby and does not show the lobby
        // locally.
        networkManager.Request(NetworkRequest.GameForfeitAndLobby, null);
    }

    public void RestartSession()
    {
        Utils.ResetGame();
    }

    public void LoginToFacebook()
    {
        SocialConnection.LoginToFacebook();
    }

    public void LogoutOfFacebook()
    {
        SocialConnection.LogoutOfFacebook();
    }

    public void RequestLobby()
    {
        // The lobby is shown right away, before the server answers.
        LobbyHolder.ShowLobby();

        networkManager.Request(NetworkRequest.GameLobby, null);
    }

    public void RequestForfeitAndLobby()
    {
        LobbyHolder.ShowLobby();

        networkManager.RequestByAction(new ApiAction(Actions.ForfeitAndLobby), null);
    }

    #endregion

    /// <summary>
    /// Sets specifics for the 'PopupMessage'.
    /// Implemented only for some popup types for now.
    /// 
    /// These popups use the set values:
    /// - Popup_Refill
    /// - Popup_EveryXWins
    /// </summary>
    /// <param name="popupMessage"></param>
    public virtual void SetPopupItemsFromMessage(PopupMessage popupMessage)
    {
        // Only Popup_Refill and Popup_EveryXWins change the text. Other known names do nothing,
        // and unknown names only log a warning.
        switch(popupMessage.popup)
        {
            case "Popup_NotEnoughChips":
                break;
            case "Popup_NoChips":
                break;
            case "Popup_AskFriends":
                break;
            case "Popup_ConnectWithFacebook":
                break;
            case "Popup_InviteReminder":
                break;
            case "Popup_OpponentOffline":
                break;
            case "Popup_TableMismatch":
                break;
            case "Popup_NoviceRefill":
                break;
            case "Popup_daily_refill":
                break;
            case "Popup_Refill":
                {
                    // The cast assumes the message's popup name matches its runtime type; if they
                    // differ, the cast gives null and the next line throws. A null chips value
                    // throws as well.
                    Popup_Refill popup = popupMessage as Popup_Refill;
                    mainText01.text = string.Format(I2.Loc.ScriptLocalization.Get("ChipsCredited"), popup.chips.Value);
                    break;
                }
            case "Popup_LevelBonus":
                break;
            case "Popup_MissionBonus":
                break;
            case "Popup_ConsecutiveWinsBonus":
                break;
            case "Popup_EveryXWins":
                {
                    Popup_EveryXWins popup = popupMessage as Popup_EveryXWins;
                    mainText01.text = string.Format(I2.Loc.ScriptLocalization.Get("ChipsCredited"), popup.chips.Value);
                    break;
                }
            case "Popup_InviterBonus":
                break;
            case "Popup_Review":
                break;
            case "Popup_ReviewBonus":
                break;
            case "Popup_SmsBonus":
                break;
            case "Popup_FacebookBonus":
                break;
            case "Popup_WeeklyContestResult":
                break;
            case "Popup_EarnChips":
                break;
            case "Popup_Promotion":
                break;
            case "Popup_Offer":
                break;
            case "Popup_OfferDisabled":
                break;
            case "Popup_PersonalMessage":
                break;
            default:
                ULogger.Warning()("Unsupported popup of type: " + popupMessage.popup);
                break;
        }
    }
}
