/*
 * Friends and gifts popup whose two tab indexes map onto several content tabs. On awake it
 * requests both friend lists and the gifts data, indexes the serialized GiftDialogTab objects by
 * tabType, shows the left tab and hides the lobby canvas, which is shown again on disable. Each
 * tab click recomputes the gift count from the current player and picks a content tab from three
 * inputs: social login state, whether any gifts are pending, and left or right tab. Lobby or Gifts
 * data updates refresh the count shown on the active tab.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Popup_Gifts : PopupPainter
{

    /// <summary>
    /// Tab indexes accepted by TabClicked; any other index recomputes the count and logs, but
    /// leaves the content unchanged.
    /// </summary>
    const int LEFT_TAB = 0;
    const int RIGHT_TAB = 1;

    /// <summary>
    /// Values logged with Friends_Show: 0 for a social login and 1 for a guest.
    /// </summary>
    const int LOGGED_IN_AS_GUEST = 1;
    const int LOGGED_IN_AS_FB = 0;
    const bool NONE_PLAYING_FRIENDS = true;
    const bool PLAYING_FRIENDS = false;

    public GiftDialogTab[] giftTabs;

    Gift[] gifts;
    Gift[] adminGifts;

    /// <summary>
    /// Filled once by PrepareTabs and read by SwitchContentOn to activate exactly one content tab.
    /// </summary>
    Dictionary<GiftingTab, GiftDialogTab> tabLookUpTable = new Dictionary<GiftingTab, GiftDialogTab>();

    GiftDialogTab currentTab;
    int currentGiftCount;

    public void TabClicked(int indexOfTabClicked)
    {
        DecideWhichContentToSwitchOn(indexOfTabClicked);
    }

    public void LoginToFacebookFromFriendsPopup()
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.Friends_Connect);
        PlayMainAudioClip("OK");
        LoginToFacebook();
        Cancel();
    }

    public override void Cancel()
    {
        base.Cancel();
    }

    protected override void HandleAPIDataWasSet(APIUpdateReceived updateType)
    {
        switch (updateType)
        {
            case APIUpdateReceived.Lobby:
            case APIUpdateReceived.Gifts:
                SetupGiftCounter();
                // Uses the tab most recently chosen by SwitchContentOn.
                currentTab.SetGiftCount(currentGiftCount);
                break;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        SocialConnection.RequestFriendList(false);
        SocialConnection.RequestFriendList(true);
        networkManager.Request(NetworkRequest.Gifts);

        PrepareTabs();

        DecideWhichContentToSwitchOn(LEFT_TAB);
        // Hidden here and shown again in OnDisableCalled.
        LobbyHolder.ShowLobbyCanvas(false);
    }

    protected override void OnDisableCalled()
    {
        base.OnDisableCalled();
        // return Lobby...
        LobbyHolder.ShowLobbyCanvas(true);
    }

    private void DecideWhichContentToSwitchOn(int indexOfTab)
    {
        // setup gift count 
        SetupGiftCounter();

        // For example, a guest with 0 gifts on the right tab gets GuestCollectNone, and a guest
        // with 3 gifts gets GuestCollectSystemPrize; the guest left tab is GuestSend either way.
        if (SocialConnection.IsLoggedIn())
        {
            AnalyticsLogger.AddLog(AnalyticLogMessage.Friends_Show, new AnalyticData(LOGGED_IN_AS_FB));
            if (currentGiftCount < 1)
            {
                if (indexOfTab == LEFT_TAB)
                {
                    SwitchContentOn(GiftingTab.FacebookSendCollectNone);
                }
                else if (indexOfTab == RIGHT_TAB)
                {
                    SwitchContentOn(GiftingTab.FacebookCollectNone);
                }
            }
            else
            {
                if (indexOfTab == LEFT_TAB)
                {
                    SwitchContentOn(GiftingTab.FacebookSendCollect);
                }
                else if (indexOfTab == RIGHT_TAB)
                {
                    SwitchContentOn(GiftingTab.FacebookCollect);
                }
            }
        }
        else
        {

            AnalyticsLogger.AddLog(AnalyticLogMessage.Friends_Show, new AnalyticData(LOGGED_IN_AS_GUEST));
            if (currentGiftCount < 1)
            {

                if (indexOfTab == LEFT_TAB)
                {
                    SwitchContentOn(GiftingTab.GuestSend);
                }
                else if (indexOfTab == RIGHT_TAB)
                {
                    SwitchContentOn(GiftingTab.GuestCollectNone);
                }
            }
            else
            {

                if (indexOfTab == LEFT_TAB)
                {
                    SwitchContentOn(GiftingTab.GuestSend);
                }
                else if (indexOfTab == RIGHT_TAB)
                {
                    SwitchContentOn(GiftingTab.GuestCollectSystemPrize);
                }
            }
        }


    }

    /// <summary>
    /// Holds the count from the first SetupGiftCounter call; later calls leave it unchanged.
    /// </summary>
    int? startingGiftCount;

    private void SwitchContentOn(GiftingTab tabToSwitchTo)
    {
        // Activates the content tab whose key matches and deactivates all the others; if none
        // matches, currentTab keeps its previous value.
        foreach (KeyValuePair<GiftingTab, GiftDialogTab> entry in tabLookUpTable)
        {
            bool isChosenTab = (tabToSwitchTo == entry.Key);
            entry.Value.gameObject.SetActive(isChosenTab);
            if (isChosenTab)
            {
                currentTab = entry.Value;
            }
        }

        currentTab.SetGiftCount(currentGiftCount);
    }

    private void SetupGiftCounter()
    {
        // Reset first, so a missing CurrentPlayer yields a count of 0.
        currentGiftCount = 0;

        if (apiData.CurrentGifts != null)
        {
            // gifts and adminGifts are replaced only by non-empty arrays, so an empty update keeps
            // the previous arrays.
            if (apiData.CurrentGifts.gifts != null && apiData.CurrentGifts.gifts.Length > 0)
            {
                gifts = apiData.CurrentGifts.gifts;
            }

            if (apiData.CurrentGifts.admin_gifts != null && apiData.CurrentGifts.admin_gifts.Length > 0)
            {
                adminGifts = apiData.CurrentGifts.admin_gifts;
            }
        }

        if(apiData.CurrentPlayer != null)
        {
            currentGiftCount = apiData.CurrentPlayer.gifts_count;
        }

        if (startingGiftCount == null)
            startingGiftCount = currentGiftCount;
    }

    private void PrepareTabs()
    {
        if (giftTabs == null)
            return;

        foreach (GiftDialogTab tab in giftTabs)
        {
            // Each tab's tabType must be distinct, because Dictionary.Add throws on a repeated
            // key.
            tabLookUpTable.Add(tab.tabType, tab);
        }
    }

}
