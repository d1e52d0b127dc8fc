/*
 * List of received player gifts whose count drives a label and a badge. PrepareData copies
 * apiData.CurrentGifts.gifts into the list; admin gifts are not included. With no gifts, the count
 * becomes zero and the list is left as it was.
 */
using System.Collections.Generic;

using TMPro;
using UnityEngine;

public class FriendsWithGiftsList : UIListItemManager
{
    private int _giftCount;

    private int giftCount
    {
        get
        {
            return _giftCount;
        }
        set
        {
            _giftCount = value;
            // Both UI references are optional. The label uses group separators, so 1234 shows as
            // "1,234" in an English culture, and the badge is shown only when the count is above
            // zero.
            if(giftCountText)
            {
                giftCountText.text = value.ToString("N0");
            }

            if(giftCounter)
            {
                giftCounter.gameObject.SetActive(value > 0);
            }
        }
    }

    public TextMeshProUGUI giftCountText;
    public RectTransform giftCounter;

    protected override void PrepareData()
    {
        Gift[] giftsArray = null;

        if (apiData.CurrentGifts == null || apiData.CurrentGifts.gifts == null || apiData.CurrentGifts.gifts.Length < 1)
        { 
            giftCount = 0;
            return;
        }


        giftsArray = apiData.CurrentGifts.gifts;
        giftCount = giftsArray.Length;

        // Capacity is set to the gift count, so the list does not need to grow.
        List<ISearchableListItem> dataList = new List<ISearchableListItem>(giftCount);

        foreach (Gift gift in giftsArray)
        {
            dataList.Add(gift);
        }

        SetupData(dataList);
    }
}
