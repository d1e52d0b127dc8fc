/*
 * Runs a scripted two-step tutorial on the card board. The first step draws a fixed board and
 * shows the goal tip. The second redraws the board with hand-ranking labels and win marks, then
 * shows the winner label and, when allowed, a play button. Steps run either on a timer in
 * AutoTutoring or one per RunTutorialStep call. Card flips, VS icons, rankings and win marks are
 * all timed from one per-hand slot of vsIconDelay + winIconDelay + delayToNextCard seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Gamecore;

public class TutorialCardsDealer : CardsDealer
{
	/// <summary>
	/// Index handed to ShowTipByIndex shortly after the first board is drawn.
	/// </summary>
	private const int TIP_GOAL_OF_GAME = 0;

	public Action onPlayNowClicked;

	public GameObject winnerLabel;

	public Animator playButton;

	public TextMeshProUGUI playButtonText;

	/// <summary>
	/// The second step starts the play button coroutine only when this is set.
	/// </summary>
	public bool mayContinueToGame;

	/// <summary>
	/// Index of the step that the next RunTutorialStep call will run.
	/// </summary>
	private int currentTutorialStep;

	private List<Action> tutorialSteps;

	/// <summary>
	/// Cleared before each step and set again only by AllowUserInput.
	/// </summary>
	private bool isInputAllowed;

	public bool autoTutor = true;

	public float delayBetweenSteps = 1f;

	public float delayToNextCard = 1f;

	public float vsIconDelay = 2f;

	public float winIconDelay = 1f;

	public bool tutNow;

	/// <summary>
	/// Maps each hand index to whether the LOCAL_PLAYER_INDEX side wins it (true) or the
	/// OPPONENT_PLAYER_INDEX side does (false). SetWinDrawing marks the last card of the winner's
	/// hand, and a hand missing from the map gets no mark.
	/// </summary>
	private Dictionary<int, bool> WinningHands = new Dictionary<int, bool>
	{
		{ 0, true },
		{ 1, false },
		{ 2, true },
		{ 3, false },
		{ 4, true }
	};

	public void PlayNow()
	{
		// Nothing is logged when no handler is attached.
		if (onPlayNowClicked != null)
		{
			AnalyticsLogger.AddLog(AnalyticLogMessage.Tutorial_Play);
			onPlayNowClicked();
		}
	}

	private void Update()
	{
		// Update clears the flag before starting, so one set of the flag starts the tutorial only
		// once.
		if (tutNow)
		{
			tutNow = false;
			StartTutoring();
		}
	}

	public void StartTutoring()
	{
		// Set for the first board; the second step clears it again.
		isAnimatingDisable = true;
		// Rebuilt on every start, so a restart runs both steps again from the first.
		tutorialSteps = new List<Action>
		{
			TutorialBoardStep01,
			TutorialBoardStep02
		};
		if (autoTutor)
		{
			StartCoroutine(AutoTutoring());
			return;
		}
		// In manual mode only the first step runs now, and each later step needs another
		// RunTutorialStep call.
		currentTutorialStep = 0;
		RunTutorialStep();
	}

	public void RunTutorialStep()
	{
		if (tutorialSteps == null)
		{
			ULogger.Error()("Tutorial steps are empty. Nothing to do.");
			return;
		}
		// Calls made after the last step do nothing.
		if (tutorialSteps.Count > 0 && currentTutorialStep < tutorialSteps.Count)
		{
			isInputAllowed = false;
			Action action = tutorialSteps[currentTutorialStep++];
			action();
		}
	}

	public void AllowUserInput()
	{
		isInputAllowed = true;
	}

	protected override bool IsThisFirstEntranceToThisGameAndNotARematch()
	{
		return false;
	}

	protected override void FlipUpCardWithDelay(CardHandler cardHandler, int deck, int hand, int card)
	{
		// With default delays a slot is 2 + 1 + 1 = 4 s; for hand 2, deck 1 flips at 8 s and deck
		// 0 one second later at 9 s.
		float slotDuration = vsIconDelay + winIconDelay + delayToNextCard;
		cardHandler.FlipUp(hand * slotDuration + (1 - deck));
	}

	protected override void SetWinDrawing(Board board, CardHandler currentCard, int deck, int hand, int card)
	{
		TutorialBoard tutorialBoard = board as TutorialBoard;
		TutorialCardHandler tutorialCardHandler = currentCard as TutorialCardHandler;
		// Returns before any marks, icons or labels are scheduled.
		if (!endGameDrawing)
		{
			return;
		}
		float slotDuration = vsIconDelay + winIconDelay + delayToNextCard;
		float winMarkDelay = 0f;
		// Both decks of a hand hide their labels at the same moment; with defaults, hand 1 hides
		// at 4 + 2 + 1 = 7 s.
		float hideDelay = hand * slotDuration + vsIconDelay + delayToNextCard;
		// Only the last card of a hand is marked, and only on the side WinningHands names as
		// winner; with defaults, the mark for hand 0 appears at 0 + 2 + 1 = 3 s.
		if (deck == LOCAL_PLAYER_INDEX && card == board.cards[LOCAL_PLAYER_INDEX][hand].Length - 1 && WinningHands.ContainsKey(hand) && WinningHands[hand])
		{
			winMarkDelay = hand * slotDuration + vsIconDelay + winIconDelay;
			currentCard.MarkWin(winMarkDelay);
		}
		else if (deck == OPPONENT_PLAYER_INDEX && card == board.cards[OPPONENT_PLAYER_INDEX][hand].Length - 1 && WinningHands.ContainsKey(hand) && !WinningHands[hand])
		{
			winMarkDelay = hand * slotDuration + vsIconDelay + winIconDelay;
			currentCard.MarkWin(winMarkDelay);
		}
		// A deck whose entry is null, or a card whose entry is null, gets no VS icon or ranking
		// label.
		if (tutorialBoard.tutorialBoardCards[deck] != null)
		{
			TutorialBoardCard tutorialBoardCard = tutorialBoard.tutorialBoardCards[deck][hand][card];
			if (tutorialBoardCard != null)
			{
				float flipDelay = hand * slotDuration + (1 - deck);
				// With a VS icon, the ranking waits vsIconDelay from the start of the hand's slot
				// instead of appearing at the flip.
				if (tutorialBoardCard.hasVsIcon)
				{
					tutorialCardHandler.ShowVSIcon(flipDelay, hideDelay);
					tutorialCardHandler.ShowHandRanking(tutorialBoardCard.handRankingTerm, hand * slotDuration + vsIconDelay, hideDelay);
				}
				else
				{
					tutorialCardHandler.ShowHandRanking(tutorialBoardCard.handRankingTerm, flipDelay, hideDelay);
				}
			}
		}
	}

	private IEnumerator AutoTutoring()
	{
		int stepIndex = 0;
		currentTutorialStep = stepIndex;
		// stepIndex only counts loops, and RunTutorialStep advances currentTutorialStep itself.
		// With two steps, step one runs at once and step two after delayBetweenSteps; the wait
		// also follows the last step.
		while (stepIndex++ < tutorialSteps.Count)
		{
			RunTutorialStep();
			yield return new WaitForSeconds(delayBetweenSteps);
		}
	}

	private IEnumerator ShowGoalAfterAwhile()
	{
		yield return new WaitForSeconds(0.1f);
		ShowTipByIndex(TIP_GOAL_OF_GAME);
	}

	private IEnumerator ShowWinnerLabelAfterAwhile()
	{
		// Waits until every hand's slot has played; if handsPerPlayer is 5 and the delays keep
		// their defaults, that is 5 × 4 = 20 s.
		float timeToShow = handsPerPlayer * (vsIconDelay + winIconDelay + delayToNextCard);
		yield return new WaitForSeconds(timeToShow);
		winnerLabel.SetActive(true);
		DarkenBackground();
	}

	private IEnumerator ShowPlayButtonAfterAwhile()
	{
		// The button appears after five slots, and its animation plays once all handsPerPlayer
		// slots have passed; with five hands timeLeft is 0, so both happen together.
		float handsToShowAfter = 5f;
		float timeToShow = handsToShowAfter * (vsIconDelay + winIconDelay + delayToNextCard);
		float maxTimeToShow = handsPerPlayer * (vsIconDelay + winIconDelay + delayToNextCard);
		float timeLeft = maxTimeToShow - timeToShow;
		// The font is set before waiting, so the text is styled by the time the button appears.
		playButtonText.font = FontManager.MainTMPFont;
		yield return new WaitForSeconds(timeToShow);
		playButton.gameObject.SetActive(true);
		yield return new WaitForSeconds(timeLeft);
		playButton.Play("PlayButtonCenter");
	}

	private void DarkenBackground()
	{
		GameBackground gameBackground = UnityEngine.Object.FindObjectOfType<GameBackground>();
		// Expects a GameBackground with an Animator among its children in the scene.
		gameBackground.GetComponentInChildren<Animator>().Play("DarkenImage");
	}

	private void TutorialBoardStep01()
	{
		// This board carries no ranking labels: tutorialBoardCards is null and DrawBoard gets no
		// second argument.
		TutorialBoard tutorialBoard = new TutorialBoard();
		tutorialBoard.is_your_move = false;
		tutorialBoard.last_move = null;
		tutorialBoard.next_card = "5c";
		tutorialBoard.next2_card = "2d";
		tutorialBoard.rematch_ratio = null;
		tutorialBoard.step_no = 0;
		tutorialBoard.cards = new string[2][][]
		{
			new string[5][]
			{
				new string[5] { "Jd", "Th", "9s", "8s", "7cb" },
				new string[5] { "8h", "Qh", "4h", "5h", "Jhb" },
				new string[5] { "8d", "Js", "9c", "Tc", "Qdb" },
				new string[5] { "4d", "4s", "5d", "5s", "5cb" },
				new string[5] { "9h", "7s", "2c", "8c", "Jcb" }
			},
			new string[5][]
			{
				new string[5] { "2s", "2d", "2h", "3h", "3c" },
				new string[5] { "Ac", "7d", "7h", "Qs", "Qc" },
				new string[5] { "As", "3s", "6s", "Ts", "Ks" },
				new string[5] { "Ad", "Ah", "4c", "6c", "6d" },
				new string[5] { "9d", "Td", "Kd", "Kh", "Kc" }
			}
		};
		tutorialBoard.tutorialBoardCards = null;
		tutorialBoard.valid_moves = null;
		DrawBoard(tutorialBoard);
		StartCoroutine(ShowGoalAfterAwhile());
	}

	private void TutorialBoardStep02()
	{
		// Clears the flag that StartTutoring set for the first board.
		isAnimatingDisable = false;
		TutorialBoard tutorialBoard = new TutorialBoard();
		tutorialBoard.is_your_move = false;
		tutorialBoard.last_move = null;
		tutorialBoard.next_card = "5c";
		tutorialBoard.next2_card = "2d";
		tutorialBoard.rematch_ratio = null;
		tutorialBoard.step_no = 0;
		tutorialBoard.cards = new string[2][][]
		{
			new string[5][]
			{
				new string[5] { "Jd", "Th", "9s", "8s", "7c" },
				new string[5] { "8h", "Qh", "4h", "5h", "Jh" },
				new string[5] { "8d", "Js", "9c", "Tc", "Qd" },
				new string[5] { "4d", "4s", "5d", "5s", "5c" },
				new string[5] { "9h", "7s", "2c", "8c", "Jc" }
			},
			new string[5][]
			{
				new string[5] { "2s", "2d", "2h", "3h", "3c" },
				new string[5] { "Ac", "7d", "7h", "Qs", "Qc" },
				new string[5] { "As", "3s", "6s", "Ts", "Ks" },
				new string[5] { "Ad", "Ah", "4c", "6c", "6d" },
				new string[5] { "9d", "Td", "Kd", "Kh", "Kc" }
			}
		};
		// Indexed by deck, then hand, then card; only the last card of each hand carries a label,
		// and the third deck entry is null.
		tutorialBoard.tutorialBoardCards = new TutorialBoardCard[3][][]
		{
			new TutorialBoardCard[5][]
			{
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_Straight"), true)
				},
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_Flush"), true)
				},
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_Straight"), true)
				},
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_FullHouse"), true)
				},
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_JackHigh"), true)
				}
			},
			new TutorialBoardCard[5][]
			{
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_FullHouse"), false)
				},
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_TwoPairs"), false)
				},
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_Flush"), false)
				},
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_TwoPairs"), false)
				},
				new TutorialBoardCard[5]
				{
					null,
					null,
					null,
					null,
					new TutorialBoardCard(ScriptLocalization.Get("HandRank_ThreeOfAKind"), false)
				}
			},
			null
		};
		tutorialBoard.valid_moves = null;
		DrawBoard(tutorialBoard, true);
		// The winner label and play button timers start as this board is drawn, so they follow the
		// card timings scheduled by it.
		StartCoroutine(ShowWinnerLabelAfterAwhile());
		if (mayContinueToGame)
		{
			StartCoroutine(ShowPlayButtonAfterAwhile());
		}
	}
}
