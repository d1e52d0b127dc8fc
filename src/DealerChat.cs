/*
 * Dealer speech bubble that announces a player's last betting move. The action string from the
 * game is mapped to a move; the move's localized term is shown under the player's name, its sound
 * is played, and the bet amount appears beside it. Showing the bubble activates the GameObject,
 * and hiding it plays the DealerChatDrop animation after an optional delay. The message goes to a
 * legacy Text or a TextMeshPro field, whichever is assigned, and the fonts come from FontManager.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DealerChat : MonoBehaviour
{
    public TextMeshProUGUI chatTitle;
    public TextMeshProUGUI message;
    public Text messageText;
    public TextMeshProUGUI bet;

    private Animator animator;

    private void Awake()
    {
        animator = GetComponent<Animator>();

        if (chatTitle != null)
        {
            // The title is localized only once, in Awake.
            chatTitle.text = I2.Loc.ScriptLocalization.Get("Bet_DealerChat");
            chatTitle.font = FontManager.MainTMPFont;
        }
    }

    public void HideChat(float wait = 0)
    {
        // Runs as a coroutine, which cannot start while the GameObject is inactive.
        StartCoroutine(WaitAndHideChat(wait));
    }

    public void DeactivateGameObject()
    {
        this.gameObject.SetActive(false);
    }

    public void DisplayedLastBetMove(string playerName, string lastAction, int amount)
    {
        // A null or empty action leaves the chat as it is.
        if(string.IsNullOrEmpty(lastAction))
        {
            return;
        }

        BettingMove bettingAction;
        string move = string.Empty;

        // Keys must match exactly, so "Raised" with a capital is not found. An unknown action is
        // logged, and the chat still shows the name with an empty move line.
        if (!stringBetToEnum.TryGetValue(lastAction,out bettingAction))
        {
            ULogger.Error()("lastAction = '"+lastAction+"' not found in stringBetToEnum list");
        }
        else
        {
            move = I2.Loc.ScriptLocalization.Get(betTerms[bettingAction].betTerm);
            // Betting has no clip name, so its audio name is null.
            GameAudioPlayer.PlayClipByName(betTerms[bettingAction].audioClipName);
        }

        // Activated before the texts are written, so a hidden bubble reappears on each move.
        this.gameObject.SetActive(true);
        string messageToDisplay = playerName + "\n" + move;

        // The legacy Text wins when both fields are assigned, and the TextMeshPro message is then
        // hidden.
        if (messageText!=null)
        {
            messageText.font = FontManager.MainFont;
            messageText.text = messageToDisplay;
            messageText.material = FontManager.MainFont.material;
            messageText.gameObject.SetActive(true);

            if (message != null)
            {
                message.gameObject.SetActive(false);
            }

        }
        else if(message!=null)
        {
            message.font = FontManager.MainTMPFont;
            message.text = messageToDisplay;

            if (messageText != null)
            {
                messageText.gameObject.SetActive(false);
            }
        }

        bet.font = FontManager.MainTMPFont;
        bet.text = amount.ToString("N0");
        // Zero or negative amounts hide the bet label; N0 adds group separators, so 1500 shows as
        // "1,500" in an English culture.
        bet.gameObject.SetActive(amount > 0);
    }

    private IEnumerator WaitAndHideChat(float wait)
    {
        if (wait > 0.0f)
        {
            yield return new WaitForSeconds(wait);
        }
        // Retries the lookup if Awake found no Animator.
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        if (animator != null)
        {
            animator.Play("DealerChatDrop");
        }
        else
        {
            ULogger.Error()("The DelarChat's Animator component is missing!");
        }
    }

    /// <summary>
    /// Localization term and optional audio clip name for one move.
    /// </summary>
    class AssetsName
    {
        public string betTerm;
        public string audioClipName;

        public AssetsName(string betTerm, string audioClipName = null)
        {
            this.betTerm = betTerm;
            this.audioClipName = audioClipName;
        }
    }

    /// <summary>
    /// Raise and Reraise share the BetRaised term but play different clips.
    /// </summary>
    Dictionary<BettingMove, AssetsName> betTerms = new Dictionary<BettingMove, AssetsName>()
    {
        {BettingMove.Betting, new AssetsName("BetBetting")},
        {BettingMove.Bet, 
            new AssetsName("BetBet",
                           "Bet")},
        {BettingMove.Call, new AssetsName("BetCalled", "Call")},
        {BettingMove.Check, new AssetsName("BetChecked", "Check")},
        {BettingMove.Fold, new AssetsName("BetFolded", "Fold")},
        {BettingMove.Raise, new AssetsName("BetRaised", "Raise")},
        {BettingMove.Reraise, new AssetsName("BetRaised", "ReRaise")},
        {BettingMove.AllIn, new AssetsName("BetAllin", "AllIn")},
    };

    /// <summary>
    /// Accepts present and past forms and hyphenated spellings; lookups are case-sensitive.
    /// </summary>
    public Dictionary<string, BettingMove> stringBetToEnum = new Dictionary<string, BettingMove>()
    {
        {"raise", BettingMove.Raise},
        {"raised", BettingMove.Raise},
        {"reraise", BettingMove.Reraise},
        {"reraised", BettingMove.Reraise},
        {"re-raise", BettingMove.Reraise},
        {"re-raised", BettingMove.Reraise},
        {"check", BettingMove.Check},
        {"checked", BettingMove.Check},
        {"call", BettingMove.Call},
        {"called", BettingMove.Call},
        {"fold", BettingMove.Fold},
        {"folded", BettingMove.Fold},
        {"allin", BettingMove.AllIn},
        {"all-in", BettingMove.AllIn},
        {"betting", BettingMove.Betting}
    };
}
