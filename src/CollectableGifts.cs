/*
 * Gift list screen that merges admin gifts and player gifts from apiData into one list, shows
 * their count and reacts to per-item buttons. The collect button marks the gift collected, lowers
 * the count, logs analytics and sends a CollectBonus request. The gift-back button marks the gift
 * and sends a gift to its sender through SocialConnection. Both then call
 * FillDataToCurrentInstances(true) on the updated gift objects.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class CollectableGifts : UIListItemManager
{
    public TextMeshProUGUI countText;
    /// <summary>
    /// Compared against the index that HandleButtonClicked receives; collect is checked first, so
    /// if both indexes are equal only collect runs.
    /// </summary>
    public int collectGiftButtonIndex;
    public int giftBackButtonIndex = 1;

    private int currentGiftCount;

    public void HandleNewGiftsList(List<ISearchableListItem> newList)
    {
        SetupData(newList);
    }

    public void CollectGift(Gift gift)
    {
        gift.isCollected = true;
        // Decrements the field and passes the new value, so a count of 5 becomes 4 on the label.
        UpdateGiftCount(currentGiftCount -= 1);
        AnalyticsLogger.AddLog(AnalyticLogMessage.Gift_Collect, new AnalyticData(gift.chips));

        // The callback is null, so the local collected state and count are not reconciled with the
        // server's answer here.
        networkManager.RequestByAction(new ApiAction(Actions.CollectBonus, new object[] { gift.bonus_id.ToString() }), null);
        FillDataToCurrentInstances(true);
    }

    public void GiftBack(Gift gift)
    {
        FunShuiFriend friend = new FunShuiFriend();
        // Wraps the sender in a one-item friend list, the form SendGifts takes.
        friend.player = gift.from;

        List<ISearchableListItem> selectedFriends = new List<ISearchableListItem>();
        selectedFriends.Add(friend);

        //Mark this gift as has been gifted back to update the group
        gift.wasGiftedBack = true;

        //Log analytics
        if (gift != null && gift.from != null)
        {
            AnalyticsLogger.AddLog(AnalyticLogMessage.Gift_GiftBack, new AnalyticData(gift.from.id.ToString()));
        }

        SocialConnection.SendGifts(selectedFriends);
        FillDataToCurrentInstances(true);
    }

    protected override void OnEnableList()
    {
        base.OnEnableList();
    }

    protected override void OnDisableList()
    {
        base.OnDisableList();
    }

    protected override void HandleButtonClicked(int buttonIndex, ISearchableListItem itemData)
    {
        // Null and non-gift items return before the base handler runs, so the base handler sees
        // only gifts.
        if (itemData == null) 
            return;

        Gift gift = itemData as Gift;

        if (gift == null) 
            return;

        base.HandleButtonClicked(buttonIndex, itemData);

        if (buttonIndex == collectGiftButtonIndex)
        {
            CollectGift(gift);
        }
        else if (buttonIndex == giftBackButtonIndex)
        {
            GiftBack(gift);
        }
    }

    protected override void PrepareData()
    {
        // With no gift data, the list and count are left as they were.
        Gifts currentGifts = apiData.CurrentGifts;
        if (currentGifts == null)
            return;

        List<ISearchableListItem> updatedGifts = new List<ISearchableListItem>();

        if (currentGifts.admin_gifts != null)
        {
            foreach (ISearchableListItem gift in currentGifts.admin_gifts)
                updatedGifts.Add(gift);
        }

        if (currentGifts.gifts != null)
            foreach (ISearchableListItem gift in currentGifts.gifts)
                updatedGifts.Add(gift);

        // The count includes every admin and player gift in the data, whether or not it has been
        // collected.
        UpdateGiftCount(updatedGifts.Count);

        SetupData(updatedGifts);
    }

    private void UpdateGiftCount(int newCount)
    {   
        currentGiftCount = newCount;
        countText.text = currentGiftCount.ToString();
    }
}
