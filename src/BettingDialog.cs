/*
 * Shows the local player's betting buttons, or a waiting message while an opponent bets.
 * DisplayBettingOptions reads a Betting state and does nothing unless it is the player's turn. It
 * then builds a BettingMove flag set: Fold always, Raise or Reraise when raise amounts exist, and
 * Call or Check by the call amount. SetOptions turns those flags into button visibility, and the
 * raise amounts go to the scroll bar. Setting isUpdate makes the next Update redraw from betTest.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class BettingDialog : MonoBehaviour {

	public GameObject checkBtn;
	public GameObject callBtn;
	public GameObject raiseBtn;
	public GameObject raiseBtnDisabled;
	public GameObject reraiseBtn;
	public GameObject reraiseBtnDisabled;
	public GameObject foldBtn;

	public RectTransform betButtons;
	public RectTransform betSelector;
	public RectTransform betMessage;

	public ScrollbarWithFill scrollBar;
	public TextMeshProUGUI betText;

	public Scrollbar betScrollBar;

	public Betting betTest;

	/// <summary>
	/// Polled every frame: set it true to redraw once from betTest; Update clears it before
	/// redrawing.
	/// </summary>
	public bool isUpdate = false;

	void Start () 
	{
		// Zeroing call_amount makes the first display offer Check instead of Call.
		betTest.call_amount = 0;
		DisplayBettingOptions(betTest);
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(isUpdate)
		{
			isUpdate = false;
			DisplayBettingOptions(betTest);
				
		}
	}

	public void StopBetting()
	{
		gameObject.SetActive(false);
		betSelector.gameObject.SetActive(false);
	}

	public void DisplayBettingMessage(string opponentName)
	{
		string message = opponentName + " " + ScriptLocalization.Get("IsBetting");
		betText.font = FontManager.MainTMPFont;
		betText.text = message;
		betMessage.gameObject.SetActive(true);
		betButtons.gameObject.SetActive(false);

		this.gameObject.SetActive(true);
	}

	public void DisplayBettingOptions(Betting currentBetStatus)
	{
		// A null is_your_bet counts as not the player's turn, so the panel is left as it was.
		if(null == currentBetStatus.is_your_bet || !currentBetStatus.is_your_bet.Value)
		{
			return;
		}
		
		betMessage.gameObject.SetActive(false);
		betButtons.gameObject.SetActive(true);
		
		gameObject.SetActive(true);
		
		BettingMove availableMoves = BettingMove.Fold;
		
		if(null != currentBetStatus.raise_amounts && currentBetStatus.raise_amounts.Length > 0)
		{
			// Reraise is offered only when the previous action was exactly "raise"; a null or any
			// other last_action, such as "call", gives Raise.
			if(null ==currentBetStatus.last_action || currentBetStatus.last_action != "raise")
			{
				availableMoves |= BettingMove.Raise;
			}
			else
			{
				availableMoves |= BettingMove.Reraise;
			}
		}
		
		// Exactly one of Call and Check is set: a null or zero call amount means there is nothing
		// to match.
		if(null != currentBetStatus.call_amount && currentBetStatus.call_amount.Value > 0)
		{
			availableMoves |= BettingMove.Call;
		}
		else
		{
			availableMoves |= BettingMove.Check;
		}

		SetOptions(availableMoves, currentBetStatus);
		scrollBar.SetupScrollData(currentBetStatus.raise_amounts);
	}

	void SetOptions(BettingMove availableMoves, Betting currentBetStatus)
	{

		callBtn.SetActive((int)BettingMove.Call == ((int)BettingMove.Call & (int)availableMoves));
		checkBtn.SetActive((int)BettingMove.Check == ((int)BettingMove.Check & (int)availableMoves));
		foldBtn.SetActive((int)BettingMove.Fold == ((int)BettingMove.Fold & (int)availableMoves));

		if(((int)BettingMove.Raise & (int)availableMoves) == (int)BettingMove.Raise)
		{

			raiseBtn.SetActive(true);
			reraiseBtn.SetActive(false);
			raiseBtnDisabled.SetActive(false);
			reraiseBtnDisabled.SetActive(false);
		
		}
		else if(((int)BettingMove.Reraise & (int)availableMoves) == (int)BettingMove.Reraise)
		{
			raiseBtn.SetActive(false);
			reraiseBtn.SetActive(true);
			raiseBtnDisabled.SetActive(false);
			reraiseBtnDisabled.SetActive(false);

		}
		else
		{
			// No raise amounts: the greyed-out button follows the same last_action test, so a
			// player facing a raise sees a disabled reraise.
			raiseBtn.SetActive(false);
			reraiseBtn.SetActive(false);
			
			if(null != currentBetStatus.last_action && currentBetStatus.last_action == "raise")
			{
				reraiseBtnDisabled.SetActive(true);
				raiseBtnDisabled.SetActive(false);
			}
			else
			{
				raiseBtnDisabled.SetActive(true);
				reraiseBtnDisabled.SetActive(false);
			}
		}
	}
}
