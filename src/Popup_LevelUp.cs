/*
 * Shows the level-up reward popup from the level message kept in apiData, fills its localized
 * reward texts and lets the player collect the level bonus. OnAwake closes the popup at once when
 * no message is stored. Otherwise it fills the fields through SetPopupItemsFromMessage and records
 * that a level was reached. Afterwards ShowNewGamesIfExistAndContinue either opens the new-game
 * popup for the first unlocked table or ends the level-up flow.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using I2.Loc;


public class Popup_LevelUp : PopupPainter
{
    public TextMeshProUGUI levelCount;
    public TextMeshProUGUI maxBetCount;
    public TextMeshProUGUI specialBonusCount;
    public TextMeshProUGUI megaBonusCount;
    public TextMeshProUGUI newLevelBenefitsTitle;
    public GameObject levelUpChipsAnimator;
    public GameObject levelUpChipsAnimatorInLobby;

    private Popup_Level levelMessage;
    private string newGameUnlockedName;

    private int chips;
    private int maxBet;
    private int specialBonus;
    private int megaBonus;

    public override void SetPopupItemsFromMessage(PopupMessage popupMessage)
    {
        // A message of another type becomes null here, which UpdateNewLevelData logs before
        // stopping.
        levelMessage = popupMessage as Popup_Level;
        UpdateNewLevelData();
    }

    public void CollectLevelBonus()
    {
        if (levelMessage == null)
        {
            ULogger.Error()("Can not collect bonus since the Popup_LevelBonus object is Empty!");
            return;
        }

        // Without a bonus id nothing is animated or sent. The chip animation differs between lobby
        // and table, and the collect request carries the id as text with no callback.
        if (levelMessage.bonus_id != null)
        {
            if (apiData.IsNowAtLobby)
            {
                Instantiate(levelUpChipsAnimatorInLobby);
            }
            else
            {
                Instantiate(levelUpChipsAnimator);
            }
            networkManager.RequestByAction(new ApiAction(Actions.CollectBonus, levelMessage.bonus_id.Value.ToString()), null);
        }
    }

    /// <summary>
    /// newGameUnlockedName is set by UpdateNewLevelData only when the message lists unlocked
    /// tables.
    /// </summary>
    public void ShowNewGamesIfExistAndContinue()
    {
        //show new game popup if available
        if (string.IsNullOrEmpty(newGameUnlockedName))
        {
            if(apiData.IsNowAtLobby)
            {
                BackToLobby();
            }
            else { apiData.LevelUpFlowDone(); } //do not return to something if at lobby, just go to lobby
        }
        else
        {
            // Passes the table's asset id along as the new popup's data.
            StateProcessor.ShowLocalPopup("Popup_NewGameUnlocked", false, newGameUnlockedName);
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        AudioPlayer.MainAudio.PlayClip("LevelUp", true);

        //prepare new level data
        var popupMessage = apiData.levelUpPopup;
        if (popupMessage == null)
        {
            HideAndKill();
            return;
        }

        SetPopupItemsFromMessage(popupMessage);
        // Reached only after the fields have been filled from a stored message.
        apiData.IncreaseLevelsReached();
    }

    private void UpdateNewLevelData()
    {
        if (levelMessage == null)
        {
            ULogger.Error()("levelMessage is empty. It means popupMessage is not the Popup_ you think.");
            return;
        }

        if (levelMessage.unlocked_tables != null && levelMessage.unlocked_tables.Length > 0)
        {
            // Only the first unlocked table is offered.
            newGameUnlockedName = levelMessage.unlocked_tables[0].asset_id;
        }

        if (levelMessage.level_no != null)
        {
            // A message without chips logs zero, as the assignments below show it.
            AnalyticsLogger.AddLog(AnalyticLogMessage.Level_Show, new AnalyticData(levelMessage.level_no.Value, levelMessage.chips.GetValueOrDefault()));
            levelCount.text = levelMessage.level_no.ToString();
        }

        //we need to call update before using localized text properties, or will see OnEnable error.
        this.chips = levelMessage.chips == null ? 0 : levelMessage.chips.Value;
        // Missing values become 0, here and for chips just above, so the formatted texts still
        // show a number.
        this.maxBet = levelMessage.max_table_stake == null ? 0 : levelMessage.max_table_stake.Value;
        this.specialBonus = levelMessage.refill_amount == null ? 0 : levelMessage.refill_amount.Value;

        UpdateLocalizedValues();
        // The texts are written now and once more on the next frame.
        StartCoroutine(DelayTextMeshProUpdate());

    }

    IEnumerator DelayTextMeshProUpdate()
    {
        yield return null;
        UpdateLocalizedValues();
    }

    void UpdateLocalizedValues()
    {
        var chipsCount = string.Format(ScriptLocalization.Get("NewLevelTitle"), Utils.KiloFormat(chips));
        var maxBetCount = string.Format(ScriptLocalization.Get("LevelUP_MaxBet"), Utils.KiloFormat(maxBet));
        var specialBonusCount = string.Format(ScriptLocalization.Get("LevelUP_SpecialBonus"), Utils.KiloFormat(specialBonus));
        var megaBonusCount = string.Format(ScriptLocalization.Get("LevelUP_MegaBonus"), Utils.KiloFormat(megaBonus));

        newLevelBenefitsTitle.text = chipsCount;
        this.maxBetCount.text = maxBetCount;
        this.specialBonusCount.text = specialBonusCount;
        this.megaBonusCount.text = megaBonusCount;
    }
}
