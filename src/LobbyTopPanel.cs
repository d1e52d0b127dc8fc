/*
 * Drives the lobby's top bar: the chip balance, the player's level progress and a buy-chips button
 * that splits into two halves while a timed deal runs. Chip updates and progression updates are
 * independent. The progression block reads the current player's Level from APIData and fills each
 * ProgressionElements label in one pass. SetTimeToDeal picks the button layout from the seconds
 * left and, in the double layout, writes the remaining time into the text found under the right
 * half.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using TMPro;
using I2.Loc;

[System.Serializable]
public class ProgressionElements 
{    
    public TextMeshProUGUI level;
    public SmoothScrollBar levelProgressBar;
    public TextMeshProUGUI totalMaxBet;
    public TextMeshProUGUI levelUpBonus;
    public TextMeshProUGUI maxSpecialBonus;
    public TextMeshProUGUI xp;// the amount of xp user needs to level up
}

[Serializable]
public class LobbyTopPanel
{

    /// <summary>
    /// Single shows one buy button; Double shows the left and right halves plus the deal timer.
    /// </summary>
    public enum BuyChipsState { Single, Double }
    public ProgressionElements progression;
    public RawImage avatar;//userAvatar
    [RangeAttribute(0, 10)]
    public float durationOfUpdate = 2;
    public TextMeshProUGUI chipsCounter;
    /// <summary>
    /// This is the last balance shown; both chip update paths keep it in step with the label.
    /// </summary>
    private int currentCount = 0;

    public Sprite singleButton_BG_sprite;
    public GameObject singleButton;
    public Sprite doubleButton_BG_sprite;
    public GameObject doubleButtonLeft;
    public GameObject doubleButtonRight;
    public Image buttonBG_image;

    public GameObject facebookButton;
    public GameObject fullscreenButton;

    private TextMeshProUGUI dealTimeText;

    #region Chips
    /// <summary>
    /// This is the coroutine form of the chip update. It sets the label and the cached count in its
    /// first step and ends without waiting. N0 adds group separators, so 1234567 becomes 1,234,567
    /// under a culture that uses commas.
    /// </summary>
    public IEnumerator UpdateChipsCount(int newCount)
    {
        if (newCount == currentCount)
        {
            chipsCounter.text = newCount.ToString("N0");
            yield break;
        }

        currentCount = newCount;
        chipsCounter.text = currentCount.ToString("N0");
    }

    public void UpdateCountNow(int newCount)
    {
        chipsCounter.text = newCount.ToString("N0");
        currentCount = newCount;
    }
    #endregion

    #region ProgressionData

    /// <summary>
    /// Returns without touching any label when the data, the player or the level is missing.
    /// </summary>
    public void UpdateProgressionData(APIData apiData)
    {
        if(apiData == null || apiData.CurrentPlayer == null || apiData.CurrentPlayer.level == null)
        {
            return;
        }

        Level levelData = apiData.CurrentPlayer.level;

        progression.level.text = string.Format(ScriptLocalization.Get("Lobby_LevelNumber"), Utils.KiloFormat(levelData.level_no));
        // Progress is the xp earned in this level over the xp the level needs. For example, 300 of
        // 1200 gives a bar size of 0.25, and the xp label below shows the remaining 900.
        progression.levelProgressBar.size = (float)levelData.xp / levelData.level_xp;
        progression.totalMaxBet.text = Utils.KiloFormat(apiData.TotalMaxBet);
        progression.levelUpBonus.text = Utils.KiloFormat(levelData.bonus);
        progression.xp.text = Utils.KiloFormat(levelData.level_xp - levelData.xp);
    }
    #endregion

    #region Double ChipsText Control
    public void SetTimeToDeal(int secondsLeftToGetDeal)
    {
        // A positive remainder means a deal is running, so the button splits and shows the time;
        // zero or less returns to the single button.
        if(secondsLeftToGetDeal > 0)
        {
            SetBuyChipsState(BuyChipsState.Double);
            WriteDealTime(secondsLeftToGetDeal);
        }
        else
        {
            SetBuyChipsState(BuyChipsState.Single);
        }
    }

    /// <summary>
    /// Swaps the shared background sprite together with the active buttons, so the frame matches
    /// the layout.
    /// </summary>
    private void SetBuyChipsState(BuyChipsState buyChipsState)
    {
        if(buyChipsState == BuyChipsState.Single)
        {
            buttonBG_image.sprite = singleButton_BG_sprite;
            doubleButtonLeft.SetActive(false);
            doubleButtonRight.SetActive(false);
            singleButton.SetActive(true);
        }
        else
        {
            buttonBG_image.sprite = doubleButton_BG_sprite;
            doubleButtonLeft.SetActive(true);
            doubleButtonRight.SetActive(true);        
            singleButton.SetActive(false);
        }
    }

    private void WriteDealTime(int secondsLeft)
    {
        // The label is found once among the right half's children and cached for later ticks.
        if (dealTimeText == null)
        {
            dealTimeText = doubleButtonRight.GetComponentInChildren<TextMeshProUGUI>();
        }
        
        dealTimeText.text = string.Format(ScriptLocalization.Get("Lobby_DealTime"), Utils.SecondsToFormattedTimeString(secondsLeft));
    }
    #endregion

}
