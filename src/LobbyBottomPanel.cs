/*
 * Drives the lobby's bottom bar as serializable scene references: the leader sentence, the
 * countdown to a special bonus, the collect-bonus buttons, a gift icon and a reduced-refill icon.
 * A timer caller passes seconds left to SetTimeToBonus, which either feeds the countdown view or
 * swaps it for the collect button. InformOfCountStart sets the full span that the progress bar is
 * measured against, so it belongs before the countdown ticks. The two write-only winner properties
 * share cached strings, so either one can change and the localized sentence is rebuilt from both.
 * BonusView and SpecialBonusView wrap the individual widgets.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using System;

[System.Serializable]
public class LobbyBottomPanel
{
    /// <summary>
    /// These are the cached halves of the leader sentence; each setter replaces one half and
    /// re-renders with the other, so setting only the name still shows a score of "0".
    /// </summary>
    private string lastWinnerName = string.Empty;
    private string lastWinnerXP = "0";
    public string LastWinnerName
    {
        set
        {
            lastWinnerName = value;
            ResetSetWinnerText();
        }
    }
    public int LastWinnerNumbers
    {
        set
        {
            // Stores the score already shortened by Utils.KiloFormat, so the sentence shows the
            // formatted form rather than the raw integer.
            lastWinnerXP = Utils.KiloFormat(value);
            ResetSetWinnerText();
        }
    }
    
    public RawImage firstPlayerAvatar;
    public Text lastWinnerText;
    public SpecialBonusView specialBonusView;
    public BonusView collectBonusView;
    public BonusView collectMegaBonusView;
    public RectTransform giftsDisplay;
    public TextMeshProUGUI giftsText;
    public GameObject reducedRefillOnView;

    private Image reducedRefillImage;

    /// <summary>
    /// Marks a fresh countdown so the next SecondsLeftUntilBonus write re-shows the bar, and stores
    /// the total seconds that the fill ratio uses.
    /// </summary>
    public void InformOfCountStart(int startTime)
    {
        specialBonusView.isNewCount = true;
        specialBonusView.StartTime = startTime;
    }

    public void SetTimeToBonus(int secondsLeftToGetBonus)
    {
        // Any positive remainder shows the countdown and hides the collect button; zero or
        // negative means the bonus is ready, so the collect button comes back.
        if (secondsLeftToGetBonus > 0) 
        {
            specialBonusView.SecondsLeftUntilBonus = secondsLeftToGetBonus;
            SetSpecialCount(true);
        }
        else
        {
            SetSpecialCount(false);
        }
    }

    /// <summary>
    /// The countdown and the plain collect button are mutually exclusive; the mega-bonus button is
    /// hidden in both states.
    /// </summary>
    public void SetSpecialCount(bool on)
    {
        specialBonusView.IsEnable = on;
        collectBonusView.IsEnabled = !on;
        collectMegaBonusView.IsEnabled =  false;
    }

    public void DisplayGiftIcon(bool display)
    {
        giftsDisplay.gameObject.SetActive(display);
        giftsText.gameObject.SetActive(display);
    }

    public void DisplayReducedRefillIcon(bool display)
    {
        reducedRefillOnView.SetActive(true);//activate the object so that it will show with the grayshader
        // Availability is shown by material only: the icon is plain when display is true and gray
        // when it is false.
        SetReducedRefillAvailability(display);
    }
    
    public void ResetSetWinnerText()
    {
        // The localized template takes the name as argument 0 and the formatted score as argument
        // 1.
        lastWinnerText.text = string.Format(ScriptLocalization.Get("Lobby_PlayerLeadsWith"), lastWinnerName, lastWinnerXP);

    }

	 /// <summary>
	 /// Looks up the Image on first use and caches it; a null material restores the image's default
	 /// look, while being unavailable swaps in the shared gray material.
	 /// </summary>
	 private void SetReducedRefillAvailability(bool available)
    {
        if(reducedRefillOnView == null)
        {
            return;
        }

        if(reducedRefillImage == null)
        {
            reducedRefillImage = reducedRefillOnView.GetComponent<Image>();
        }

        if (available)
        {
            reducedRefillImage.material = null;
        }
        else
        {
            reducedRefillImage.material = GeneralAssetsHolder.GetMaterial("MaterialGray");
        }
    }
}

/// <summary>
/// A chip image and its button that are always shown or hidden together.
/// </summary>
[System.Serializable]
public class BonusView
{
    public Image chipView;
    public Button buttonView;

    public bool IsEnabled
    {
        set
        {
            chipView.gameObject.SetActive(value);
            buttonView.gameObject.SetActive(value);
        }
    }
}

/// <summary>
/// Countdown widget made of a text label and a fill bar whose size rises from 0 toward 1 as the
/// remaining seconds fall.
/// </summary>
[System.Serializable]
public class SpecialBonusView
{
    public RectTransform bonusViews;
    public Image barFill;
    public TextMeshProUGUI bonusText;//For Bonus views
    private int startTime;
    private SmoothScrollBar scrollBar;
    /// <summary>
    /// Set by InformOfCountStart; the first seconds update after that re-activates the container
    /// and clears this flag.
    /// </summary>
    public bool isNewCount = true;

    public bool IsEnable 
    {
        set 
        { 
        bonusViews.gameObject.SetActive(value); 
        }
    }
    public int StartTime
    {
        set
        {
            startTime = value;
        }
    }
    public int SecondsLeftUntilBonus
    {
        set
        {
            // Without a label nothing is updated, including the bar.
            if (bonusText != null)
            {
                if (scrollBar == null)
                {
                    scrollBar = barFill.GetComponent<SmoothScrollBar>();
                }

                if (isNewCount)
                {
                    isNewCount = false;
                    bonusViews.gameObject.SetActive(true);
                }

                string formattedTime = Utils.SecondsToFormattedTimeString(value);
                this.bonusText.text = string.Format(ScriptLocalization.Get("SpecialBonusIn"),formattedTime);


                // The fill is the elapsed share: with startTime 600 and 150 seconds left, (600 -
                // 150) / 600 = 0.75.
                scrollBar.size = (float)(startTime - value) / startTime;
            }

        }
    }
}
