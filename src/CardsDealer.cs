/*
 * Lays out and animates a two-player card table and a three-slot dealer row from Board snapshots,
 * and turns the local player's drag-and-drop into a move. DrawBoard resets per-draw state in
 * InitDrawPhase, sends every board slot through SetCardForDrawing (which reuses or pools a
 * CardHandler, sets its face and selectability, and queues a move when its slot changed), then
 * lets the BeginDrawToScreen coroutine play the queues. Each card that animates is registered in
 * updatingCards; as cards report back, NotifyIfCardsAreDone fires onCardsDoneDealing, replays a
 * drop remembered during drawing and starts the auto-move timer. HandleCardDropped checks a drop
 * against board.valid_moves, animates it at once by shifting the dealer slots, and reports it
 * through onPlayerMadeAction. drawnCards and board.cards share the [deck][hand][card] indexing,
 * and the card dictionary and handler pool are static, so they outlive each instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Gamecore;

public class CardsDealer : MonoBehaviour
{
	/// <summary>
	/// These indexes address both drawnCards and board.cards; deck 0 is the opponent, 1 the local
	/// player and 2 the dealer row, which has a single hand.
	/// </summary>
	public const int LOCAL_PLAYER_INDEX = 1;
	public const int OPPONENT_PLAYER_INDEX = 0;
	public const int DEALER_DECK_INDEX = 2;
	/// <summary>
	/// The dealer slot that receives board.next_card and is the only selectable card; slot 1 gets
	/// next2_card and slot 0 is always drawn face down.
	/// </summary>
	public const int TOP_DEALER_CARD_COL = 2;

	/// <summary>
	/// Indexes passed to TipManager; TIP_COMPLETE_ROW follows a rejected drop and TIP_FIFTH_ROW
	/// follows a table holding 40 cards.
	/// </summary>
	private const int TIP_PLACE_CARD = 0;
	private const int TIP_COMPLETE_ROW = 1;
	private const int TIP_FIFTH_ROW = 2;

	/// <summary>
	/// Keyed by rank+suit, with a second rank+suit+"b" key for blocked cards that points at the
	/// same GameCard object; built in SetupCards and reset by ClearGameCardsMemory or RemoveBoard.
	/// </summary>
	public static Dictionary<string, GameCard> gameCards;

	/// <summary>
	/// The values match LOCAL/OPPONENT/DEALER index constants: Top is 0, Bottom is 1 and Dealer is
	/// 2.
	/// </summary>
	public enum Deck
	{ 
		Top = 0,
		Bottom = 1,
		Dealer = 2
	};

	public delegate void PlayerMadeAction( Actions playerActionType );
	public PlayerMadeAction onPlayerMadeAction;
	public delegate void CardsDoneDealing();
	public CardsDoneDealing onCardsDoneDealing;
	public APIData apiData = APIData.GetInstance();
	/// <summary>
	/// Seconds between consecutive cards of one draw when no reveal delay is active; also handed to
	/// DrawingQueue.AddDrawTime after a drop.
	/// </summary>
	public float cardDealSpeedOffset = 0.15f;
	public CardHandler cardPrefab;
	public bool autoPlay;
	public RectTransform deckPanel;
	public RectTransform[] deckCardsPositions;
	public RectTransform[] topRowPanels;
	public RectTransform[] bottomRowPanels;
	public Sprite[] sprites;
	public CardTableRow[] playingCardsRows;
	public AnimationCurve dealToTableCurveX;
	public AnimationCurve dealToTableCurveY;
	public float dealerDeckXstart = 190;
	/// <summary>
	/// Measured in reference-resolution pixels; FitXValueToCurrentScreen and SetCardForDrawing
	/// scale it to the actual width.
	/// </summary>
	public float dealerDeckXspacing = 50;
	[Range( 0.0f, 1f )]
	public int cardsInDeck = 52;
	public int handsPerPlayer = 5;
	public int cardsPerHand = 5;
	public int dealerDecks = 1;
	public int cardsAtDealerDeck = 3;
	/// <summary>
	/// Two player decks plus the dealer row; the player loops run to deckCount-1, and the dealer
	/// deck is appended last, so it lands at index 2 only while this stays 3.
	/// </summary>
	public int deckCount = 3;
	public Button propagatedBackButton;
	public Button propagatedOutsButton;
	public float delayOnceOpponentCardIsRevealed = 1f;
	
	protected Board boardToDraw;
	protected bool isAnimatingDisable = false;
	protected bool endGameDrawing = false;
	/// <summary>
	/// Reset to 0 for every draw and raised to half of delayOnceOpponentCardIsRevealed once an
	/// end-game reveal or win mark happens, which slows every later card in that draw.
	/// </summary>
	protected float currentDealDelay;
	/// <summary>
	/// Cached game id read once from PlayerPrefs, then kept in step with the last board drawn.
	/// </summary>
	private int? lastGameOnID;
	/// <summary>
	/// step_no of the previous board; null means this instance has not drawn yet, which
	/// InitDrawPhase treats as the first deal.
	/// </summary>
	private int? previousStep;
	private string[][][] currentCards;
	private static int currentOpponentID = -2;
	private Board newBoard;
	private CanvasScaler scaler;
	private float cardXspacingFitted;
	private float dealerDeckXstartFitted;
	private float dealerDeckXspacingFitted;
	private bool animateMove;

	private bool updateOngoing = false;
	/// <summary>
	/// Stagger unit for one card. Example: with no reveal, 0 + 0.15 = 0.15 s, so the fourth queued
	/// card (index 3) starts after 0.45 s; after a reveal with the default 1 s, each step is 0.5 +
	/// 0.15 = 0.65 s.
	/// </summary>
	protected float CurrentCardDealTime
	{
		get{ return currentDealDelay + cardDealSpeedOffset; }
	}
	public bool StillDrawing
	{
		// True from InitDrawPhase until BeginDrawToScreen finishes, and afterwards while any card
		// has not reported done; drops made during this time are refused.
		get{ return updateOngoing || updatingCards.Count > 0; }
	}

	/// <summary>
	/// Set when the local drop is accepted and cleared when a board says it is the player's move
	/// again; while set, SetCardForDrawing does not pull a dealer card into the local slot, because
	/// DrawPlayerCardDrop already put the dropped card there.
	/// </summary>
	private bool playerMadeHisLastMove;
	private List< List< List< CardHandler > > > drawnCards;
	private List< DeckPanelLayout> deckPanels;
	/// <summary>
	/// Records player slots that a card has already moved into, so the dealer's top card is pulled
	/// into a given slot at most once.
	/// </summary>
	private PositionedCards positionedCards;

	/// <summary>
	/// Both queues are replaced in every InitDrawPhase, so a new DrawBoard drops whatever the
	/// previous draw had queued.
	/// </summary>
	private DrawingQueue drawToTableQ;
	private DrawingQueue drawToDealerQ;
	/// <summary>
	/// Shared by all instances; created in SetupCards with room for cardsInDeck + 10 handlers, then
	/// disposed and nulled in OnDestroy.
	/// </summary>
	private static PrefabCollection<CardHandler> cardHandlerCollection;
	/// <summary>
	/// Instance ids of cards whose animation or flip has not yet called HandleCardDoneUpdating;
	/// emptiness of this set means drawing is finished.
	/// </summary>
	private HashSet< int > updatingCards = new HashSet<int>();
	/// <summary>
	/// Running position of the next card in the current draw; multiplied by CurrentCardDealTime to
	/// get that card's start delay.
	/// </summary>
	private int numberOfCardsBeingDealtInDrawing = 0;
	/// <summary>
	/// True only for the first board this instance draws; it stops the end-game flip-up so cards
	/// are not revealed one by one on entry.
	/// </summary>
	private bool firstDealInRound = false;
	private bool isNewGame;
	private TipManager tipManager;
    private GameUI gameUI;
    private int cardsOnTable = 0;
    
    private bool? youHadThePreviousMove = null;

	/// <summary>
	/// Holds at most one drop made while cards were still moving, to be replayed by
	/// NotifyIfCardsAreDone.
	/// </summary>
	private CardDropData previousDropAttempted = new CardDropData();
    
	/// <summary>
	/// Remembers the last drop attempted while drawing; HasPreviousDrop needs both cards, and each
	/// property is read-once, returning its card and then nulling it.
	/// </summary>
	public class CardDropData
	{
		private CardHandler previousDroppedCardAttempted;
		private CardHandler previousDroppedUponCardAttempted;

		public CardDropData()
		{}

		public bool HasPreviousDrop()
		{
			return previousDroppedCardAttempted != null && previousDroppedUponCardAttempted != null;
		}

		public void SetPrevious( CardHandler droppedCard, CardHandler droppedUponCard )
		{
			previousDroppedCardAttempted = droppedCard;
			previousDroppedUponCardAttempted = droppedUponCard;
		}

		public void Clear()
		{
			previousDroppedCardAttempted = null;
			previousDroppedUponCardAttempted = null;
		}

		public CardHandler PreviousDropped
		{
			// Reading clears the stored card, so a second read returns null.
			get 
			{
				CardHandler dropped = previousDroppedCardAttempted; 
				previousDroppedCardAttempted = null; 
				return dropped; 
			}
		}
		public CardHandler PreviousDroppedUpon
		{
			get 
			{
				CardHandler droppedUpon = previousDroppedUponCardAttempted; 
				previousDroppedUponCardAttempted = null; 
				return droppedUpon; 
			}
		}
	}

	/// <summary>
	/// Stores a slot as one int, deck + hand*100 + card*10000. Example: deck 1, hand 3, card 4
	/// gives 1 + 300 + 40000 = 40301; codes stay distinct while deck and hand are below 100.
	/// </summary>
	private class PositionedCards
	{
		private const int DECK = 0;
		private const int HAND = 100;
		private const int CARD = 10000;
		/// <summary>
		/// Created lazily; IsPositionTaken treats a null set as empty.
		/// </summary>
		private HashSet< int > filledPositions;

		public PositionedCards()
		{ }

		public bool IsPositionTaken( int deck, int hand, int card )
		{
			int position = deck + (hand * HAND) + (card * CARD);
			return filledPositions != null && filledPositions.Contains( position );
		}

		public void TakePosition( int deck, int hand, int card )
		{
			if( filledPositions == null )
			{
				filledPositions = new HashSet<int>();
			}

			int position = deck + (hand * HAND) + (card * CARD);
			if( !filledPositions.Contains( position ) )
			{
				filledPositions.Add( position );
			} 
		}

		public void Clear()
		{
			filledPositions = new HashSet<int>();
		}
	}

	// Use this for initialization
	void Awake()
	{
		// Order matters: SetupCards assigns scaler here, and SetupCanvas in Start reads it, which
		// works because Unity runs Awake before Start.
		SetupButtonPropagation();
		SetupTips();
		SetupCards();
	}

	void Start()
	{
		SetupCanvas();
	}

	public void StartUpdate()
	{
	}

	/// <summary>
	/// A null board is ignored. Otherwise the pending auto-move and any draw still waiting to start
	/// are stopped, the new board replaces the drawing state, and player decks are laid out before
	/// the dealer row, or after it for the end game.
	/// </summary>
	public void DrawBoard( Board board, bool isEndGame = false )
	{
		if(board == null)
			return;

		// Stopping by name works only because these coroutines are also started by name.
		StopCoroutine( "AutoDealIfAvailable" );
		StopCoroutine( "BeginDrawToScreen" );
		InitDrawPhase( board, isEndGame );
		if( !isEndGame )
		{
			DrawCardUpdates( boardToDraw );
		}
		else
		{
			DrawEndGameCardUpdates( boardToDraw );
		}
		StartCoroutine( "BeginDrawToScreen" );

		// A board with a null is_your_move leaves the last known value in place.
		if( board.is_your_move != null )
		{
			youHadThePreviousMove = board.is_your_move;
		}
	}	

	public void DrawEndGameBoard()
	{
		// Needs apiData to hold a finished-game state; when it does not, an error is logged and
		// nothing is drawn.
		State_GameFinished endGameBoard = apiData.EndGameState;
		if( endGameBoard == null )
		{
			ULogger.Error().Invoke("Could not draw end game state as expected since the CurrentGameOn is not of GameStateGameFinished!");
			return;
		}
		DrawBoard( endGameBoard.board, true );
	}
	 
	public static void ClearGameCardsMemory()
	{
		// The next SetupCards rebuilds the whole dictionary instead of only refreshing sprites.
		gameCards = null;
	}

	public void RemoveBoard()
	{
		gameCards = null;
		if( this.gameObject != null )
		{
			Destroy( this.gameObject );
		}
	}

	#region CardHandlerCallbacks 
	public void HandleCardDragStarted( CardHandler cardSelected )
	{
		// Touching or dragging a card cancels the pending automatic move, so the timer never plays
		// over the player.
		StopCoroutine ("AutoDealIfAvailable");
	}
	
	public void HandleCardSelected( CardHandler cardSelected )
	{
		StopCoroutine ("AutoDealIfAvailable");
	}
	
	/// <summary>
	/// Returns true only for an accepted move. The target must be the last card of a column listed
	/// in valid_moves, so the dropped card lands directly below it.
	/// </summary>
	public bool HandleCardDropped( CardHandler droppedCard, CardHandler cardDroppedUpon )
	{
		// A drop made while cards are still moving is remembered instead of discarded, but only
		// while selecting is allowed. NotifyIfCardsAreDone replays it once every card has
		// settled.
		if( StillDrawing || CardHandler.isSelectingACardAllowed == false )
		{
			// A drop is remembered only while selection is still allowed; once a move has locked
			// selection, later drops are just refused.
			if( CardHandler.isSelectingACardAllowed == true )
			{
				previousDropAttempted.SetPrevious( droppedCard, cardDroppedUpon );
			}
			ULogger.Warning().Invoke("May not make move while updating.");
			return false;
		}

		// Cleared first so a drop replayed from NotifyIfCardsAreDone cannot be replayed again.
		previousDropAttempted.Clear();

		ULogger.Info().Invoke("HandleCardDropped");

		if( droppedCard == null || cardDroppedUpon == null || droppedCard.GetInstanceID() == cardDroppedUpon.GetInstanceID() )
			return false;

		int[] validMoves = boardToDraw.valid_moves;
		// Cards currently on the board in the column that was dropped upon; its length tells
		// whether the target is that column's last card.
		string[] oppositeCards = boardToDraw.cards[ cardDroppedUpon.Deck.Value ][ cardDroppedUpon.Column.Value ];

		if( validMoves != null )
		{
			for(int i = 0; i < validMoves.Length; i++)
			{
				int validColumn = validMoves[i];

				if( cardDroppedUpon.Column == validColumn )
				{
					// Example: a column holding 3 cards accepts a drop on row 2 (3 == 1 + 2), but
					// not on row 1.
					if( oppositeCards.Length == (1 + cardDroppedUpon.Row) )
					{
						// Locks selection so no second move can be made before the next board
						// arrives.
						CardHandler.isSelectingACardAllowed = false;
						StopCoroutine ("AutoDealIfAvailable");
						cardDroppedUpon.dropAtValidLocation = null;

						DrawPlayerCardDrop( droppedCard, cardDroppedUpon );

						DrawingQueue.AddDrawTime( cardDealSpeedOffset );
						// Makes the next board's redraw keep the dropped card in place instead of
						// dealing the dealer's top card into that slot.
						playerMadeHisLastMove = true;
						ULogger.Info().Invoke("The player dropped a card at a valid position!");
                        // Only the action type reaches onPlayerMadeAction; the column is not
                        // passed on.
                        SendAction( new ApiAction( Actions.MakeMove, validColumn ) );

						HideTips();
						return true;
					}
				}

				// Shown only once every valid move has been passed without a match.
				if( i == validMoves.Length - 1 )
					ShowOneTimeTipByIndex( TIP_COMPLETE_ROW );
			}
		}

		return false;
	}
	#endregion CardHandlerCallbacks

	/// <summary>
	/// Returns true when the board's game id differs from the stored one and the board is not a
	/// rematch, meaning a non-null rematch_ratio. The first call reads the stored id from
	/// PlayerPrefs, defaulting to -1. A changed id always raises the game count and sets isNewGame,
	/// but only a non-rematch is saved to PlayerPrefs. Because lastGameOnID is then updated, later
	/// boards of the same game return false.
	/// </summary>
	protected virtual bool IsThisFirstEntranceToThisGameAndNotARematch()
	{
		bool firstMove = false;

		bool isRematch = boardToDraw.rematch_ratio != null;

		string currentGameIDkey = PlayerPreferences.LastGameOnID.ToString();
        
        isNewGame = false;
		if( lastGameOnID == null ) // Used to know when the player is seeing this game for the first time and wasn't present in the updating of the state
		{
			lastGameOnID = PlayerPrefs.GetInt( currentGameIDkey, -1 );
		}
        
		if ( boardToDraw.game_id != lastGameOnID )
		{
            isNewGame = true;
            
			apiData.IncreaseGameCount();

			if( !isRematch )
			{
				PlayerPrefs.SetInt( currentGameIDkey, boardToDraw.game_id );
				PlayerPrefs.Save ();
				firstMove = true;
			}
		}
        
		lastGameOnID = boardToDraw.game_id;
		currentOpponentID = apiData.CurrentOpponentID;
		return firstMove;
	}

	protected virtual void FlipUpCardWithDelay( CardHandler cardHandler, int deck, int hand, int card )
	{
		// The card flips after its position in the draw times the stagger unit; at the end game,
		// FlipIndex pairs cards so two flip together.
		int flipIndex = FlipIndex( numberOfCardsBeingDealtInDrawing );
		cardHandler.FlipUp( flipIndex * CurrentCardDealTime, true );
	}

	/// <summary>
	/// Works only at the end game once WinningHands is known, and only on the last card of a hand:
	/// the local player's card if that hand is marked true, the opponent's card if it is marked
	/// false.
	/// </summary>
	protected virtual void SetWinDrawing( Board board, CardHandler currentCard, int deck, int hand, int card )
	{
		if( endGameDrawing && apiData.WinningHands != null )
		{
			if( deck == LOCAL_PLAYER_INDEX && card == (board.cards[LOCAL_PLAYER_INDEX][hand].Length-1) )
			{
				if( apiData.WinningHands.ContainsKey( hand ) && apiData.WinningHands[ hand ] == true )
				{
					// Raises the stagger before the delay is computed. Example: the 6th card gives
					// FlipIndex 6, and 6 × (0.5 + 0.15) = 3.9 s.
					currentDealDelay = delayOnceOpponentCardIsRevealed * 0.5f;
					currentCard.MarkWin( FlipIndex( numberOfCardsBeingDealtInDrawing ) * CurrentCardDealTime );
				}
			}

			if( deck == OPPONENT_PLAYER_INDEX && card == (board.cards[OPPONENT_PLAYER_INDEX][hand].Length-1) )
			{
					if( apiData.WinningHands.ContainsKey( hand ) && apiData.WinningHands[ hand ] == false )
					{
						currentDealDelay = delayOnceOpponentCardIsRevealed * 0.5f;
						// The opponent's mark waits a further delayOnceOpponentCardIsRevealed when
						// bets are disabled, so with the defaults 3.9 s becomes 4.9 s.
						float timeDelayForSelectYourOpponentMessage = boardToDraw != null && !boardToDraw.is_bets_enabled ? delayOnceOpponentCardIsRevealed : 0f;
						currentCard.MarkWin( (FlipIndex( numberOfCardsBeingDealtInDrawing ) * CurrentCardDealTime)  + timeDelayForSelectYourOpponentMessage );
					}
			}
		}
	}

	protected void SendAction( ApiAction action )
	{
		// With no listener, the action is dropped silently.
		if( onPlayerMadeAction == null )
			return;
		
		onPlayerMadeAction( action.type );
	}

	protected void ShowTipByIndex( int index )
	{
		if( tipManager == null )
		{
			return;
		}
		tipManager.ShowTip( index );
	}

	protected void ShowOneTimeTipByIndex( int index )
	{
		if( tipManager == null )
		{
			return;
		}
		tipManager.ShowOneTimeTip( index );
	}
	
	/// <summary>
	/// During normal drawing the count is used unchanged; at the end game it is rounded down to
	/// even, so counts 4 and 5 both give 4 and cards flip in pairs.
	/// </summary>
	private int FlipIndex( int numberOfCardsBeingDealtInDrawing )
	{
		if( !endGameDrawing )
		{ 
			return numberOfCardsBeingDealtInDrawing;
		}
		else
		{
			return numberOfCardsBeingDealtInDrawing - numberOfCardsBeingDealtInDrawing%2;
		}
	}

	/// <summary>
	/// On a first entrance that is not a rematch, waits 3 s before playing; a new game that is a
	/// rematch starts the main playlist instead. It then plays the table queue before the dealer
	/// queue and clears updateOngoing.
	/// </summary>
	private IEnumerator BeginDrawToScreen()
	{
		if( IsThisFirstEntranceToThisGameAndNotARematch() )
		{
			yield return new WaitForSeconds( 3f );
		}
        else if(isNewGame)
        {
            GameAudioPlayer.PlayPlayListByName("MainGame");
        }

		if( DrawingQueue.HaveDrawingsToDequeue )
		{ 
			foreach (DrawCard cardToDraw in drawToTableQ)
			{
				cardToDraw.Draw ();
			}

			foreach (DrawCard cardToDraw in drawToDealerQ)
			{
				cardToDraw.Draw ();
			}
		}
		else // Imidiatly set it to false if no cards are in queue so NotifyIfCardsAreDone() is called to detect game start sequence.
		{
			updateOngoing = false;
		}

		updateOngoing = false;
		// Finishes here only if no card is animating; otherwise the last HandleCardDoneUpdating
		// call completes the draw.
		NotifyIfCardsAreDone();
	}

	private void MarkCardUpdate( CardHandler card )
	{
		// The callback is set before the card is counted, so a card that finishes at once is still
		// removed from the set.
		card.notifyOnCardDoneUpdating = HandleCardDoneUpdating;
		int cardID = card.GetInstanceID();
		if( !updatingCards.Contains( cardID ) )
		{
			updatingCards.Add( cardID );
		}
	}

	/// <summary>
	/// A null card while cards are pending restarts a 10 s fallback instead of stopping, so only
	/// one fallback runs. An id that is not in the set is logged, but completion is still checked.
	/// </summary>
	private void HandleCardDoneUpdating( CardHandler card )
	{
		if( card == null && updatingCards.Count > 0 )
		{
			ULogger.Error().Invoke( "Critical error! card should not be null here!" );
			StopCoroutine( "DelayedForceDoneWithCards" );
			StartCoroutine( "DelayedForceDoneWithCards" );
			return;
		}

		if( updatingCards.Count > 0 && !updatingCards.Remove( card.GetInstanceID() ) )
		{
			ULogger.Error().Invoke( "A card was done moving but wasn't in list of moving cards." );
		}

		NotifyIfCardsAreDone();
	}

	/// <summary>
	/// Does nothing while any card is pending. When none are, it runs in order: place-card tip on
	/// the player's move, onCardsDoneDealing, replay of a remembered drop (or clearing a
	/// half-filled one), then the auto-move timer and autoPlay.
	/// </summary>
	private void NotifyIfCardsAreDone()
	{
		if( updatingCards.Count <= 0 )
		{
			if( boardToDraw != null && boardToDraw.is_your_move != null && (bool)boardToDraw.is_your_move )
			{
				ShowOneTimeTipByIndex( TIP_PLACE_CARD );
			}

			ULogger.Info().Invoke( "All cards were dealt!" );

			if( onCardsDoneDealing != null )
			{
				onCardsDoneDealing();
			}

			if( previousDropAttempted.HasPreviousDrop() )
			{
				// The read-once properties empty the record as it is replayed.
				HandleCardDropped( previousDropAttempted.PreviousDropped, previousDropAttempted.PreviousDroppedUpon );
			}
			else
			{
				previousDropAttempted.Clear();
			}

			StartCoroutine( "AutoDealIfAvailable" );

			if ( autoPlay )
			{
				AutoPlay();
			}
		}
	}

	private void AutoPlay()
	{
	}

	IEnumerator AutoDealIfAvailable()
	{
		// Moves automatically only on the player's move when there is exactly one valid column.
		if( boardToDraw.is_your_move == null || !(bool)boardToDraw.is_your_move ||
			boardToDraw.valid_moves == null || boardToDraw.valid_moves.Length != 1 )
		{
			yield break;
		}
		// Waits for the configured timeout; a drag, a selection or a new DrawBoard cancels this
		// first.
		float timeToAutoDeal = this.apiData.configuration.game.auto_move_timeout;

		yield return new WaitForSeconds( timeToAutoDeal );
		int validColumn = boardToDraw.valid_moves[0];
		int lastCardInColumn = boardToDraw.cards[LOCAL_PLAYER_INDEX][validColumn].Length - 1;
		// Drops the dealer's top card on the last card of the valid column. Example: valid_moves
		// {3} with two cards in column 3 targets drawnCards[1][3][1].
		CardHandler availableCard = drawnCards[DEALER_DECK_INDEX][0][TOP_DEALER_CARD_COL];
		CardHandler validCardToDropUpon = drawnCards[LOCAL_PLAYER_INDEX][validColumn][lastCardInColumn];
		HandleCardDropped( availableCard, validCardToDropUpon );
	}

	private IEnumerator DelayedForceDoneWithCards()
	{
		ULogger.Error().Invoke( "Error handling: DelayedForceDoneWithCards fired!" );
		yield return new WaitForSeconds( 10f );
		ULogger.Error().Invoke( "Error handling: DelayedForceDoneWithCards will now notify on end of drawing!" );
		// Discards whatever is still pending so completion can fire even if some cards never
		// report.
		updatingCards = new HashSet<int>();
		NotifyIfCardsAreDone();
	}

	#region Card Drawing
	/// <summary>
	/// Animates the move at once rather than through the queues. The dropped card moves to the row
	/// below its target, and the dealer row shifts toward the top slot: slot 1 goes to slot 2 and
	/// slot 0 goes to slot 1.
	/// </summary>
	private void DrawPlayerCardDrop( CardHandler droppedCard, CardHandler cardDroppedUpon )
	{
		// Droppped on card on the table
		int deck = cardDroppedUpon.Deck.Value;
		int hand = cardDroppedUpon.Column.Value;
		// Example: a drop on row 2 places the card at row 3 of the same deck and column.
		int card = cardDroppedUpon.Row.Value + 1;
		List< DrawingKey > animationAndSoundKeys = new List< DrawingKey >();
		// The card the player dropped on
		animationAndSoundKeys.Add(DealToPlayerDeck( deck, hand, card, 0.0f, true ));
		DrawCard drawDroppedUpon = new DrawCard( droppedCard, animationAndSoundKeys );
		drawDroppedUpon.Draw();
		droppedCard.SetNewSpot( deck, hand, card );
		droppedCard.IsSelectable = false;
		// Recording the card here lets the next redraw see it already in place, so
		// MoveCardIfChangedPosition leaves it alone.
		drawnCards[deck][hand][card] = droppedCard;



		// The top card of dealer deck (left)
		List< CardHandler > dealerDrawnCards = drawnCards[DEALER_DECK_INDEX][0];
		animationAndSoundKeys = new List< DrawingKey >();

		animationAndSoundKeys.Add(DealToDealerDeck( TOP_DEALER_CARD_COL, 0.0f, true ));
		DrawCard drawDealerTopCardToStayAtInitialDealersCardsPosition = new DrawCard( dealerDrawnCards[1], animationAndSoundKeys );
		drawDealerTopCardToStayAtInitialDealersCardsPosition.Draw();

		dealerDrawnCards[1].SetNewSpot( DEALER_DECK_INDEX, 0, TOP_DEALER_CARD_COL );
		// Slot 2 now refers to the card that was in slot 1; slot 1 is overwritten just below when
		// slot 0 holds a card.
		dealerDrawnCards[2] = dealerDrawnCards[1];

		// The bottom card of dealer deck (right) 
		animationAndSoundKeys = new List< DrawingKey >();
		animationAndSoundKeys.Add(DealToDealerDeck( /* card -> */ 1, 0.0f, true ));
		DrawCard drawDealTopCard = new DrawCard( dealerDrawnCards[0], animationAndSoundKeys );
		drawDealTopCard.Draw();

		if( dealerDrawnCards[0] != null )
		{
			dealerDrawnCards[0].SetNewSpot( DEALER_DECK_INDEX, 0, 1 );
			dealerDrawnCards[1] = dealerDrawnCards[0];

			dealerDrawnCards[0] = null;
		}
	}

	/// <summary>
	/// Starts a draw: marks drawing as ongoing, stores the board and resets stagger, delay and
	/// queues. Whether the steps are consecutive only affects logging, because in every branch
	/// animateMove ends up as !isAnimatingDisable.
	/// </summary>
	private void InitDrawPhase( Board board, bool isEndGame = false )
	{
		updateOngoing = true;
		boardToDraw = board;
		firstDealInRound = previousStep == null ? true : false;

		endGameDrawing = isEndGame;
		currentDealDelay = 0f;

		if( board.is_your_move != null && (bool)board.is_your_move )
		{
			// A board offering the player a move means any earlier local drop has been settled, so
			// new local cards may come from the dealer again.
			playerMadeHisLastMove = false;
		}

		// Example: previousStep 7 followed by step_no 9 takes the missed-steps branch and logs an
		// error; steps 7 → 8 or 7 → 7 do not.
		ULogger.Info().Invoke( "Drawing step_no: "+ board.step_no );

		// Handles discarted cards
		if ( previousStep == null || board.step_no == previousStep + 1 || board.step_no == previousStep || isEndGame )
		{
			// the last move made
			if (!isAnimatingDisable)
			{
				animateMove = true;
			}
			else
			{
				animateMove = false;
			}
		}
		else
		{
			if (isAnimatingDisable)
			{
				animateMove = false;
			}
			else
			{
				ULogger.Error().Invoke( "Missed steps! previousStep = " + previousStep+"; board.step_no = " + board.step_no );
				animateMove = true;
			}
		}

		// Stored only after the comparison above has used the old value.
		previousStep = board.step_no;
		drawToTableQ = new DrawingQueue();
		drawToDealerQ = new DrawingQueue();
		numberOfCardsBeingDealtInDrawing = 0;
	}

	private void DrawCardUpdates( Board board )
	{
		// Player decks go first, so slots can pull the dealer's top card before the dealer slots
		// are refilled from next_card and next2_card.
		DrawPlayerCards ( board );
		DrawDealerCards ( board );
	}

	private void DrawEndGameCardUpdates( Board board )
	{
		// At the end game the dealer row is drawn first, so the flips and win marks of the player
		// decks come later in the stagger.
		DrawDealerCards( board );
		DrawPlayerCards( board );
	}

	/// <summary>
	/// Loops hand, then row, then deck, so the two players' cards alternate (opponent then local at
	/// each hand and row); this is the order of the deal stagger. The jagged board.cards is
	/// bounds-checked, so short columns are skipped.
	/// </summary>
	private void DrawPlayerCards( Board board )
	{
		cardsOnTable = 0;
		if(board.cards != null)
		{
			int deck = 0;
			int hand = 0;
			int card = 0;

			for ( hand = 0; hand < handsPerPlayer; hand++)
			{
				for ( card = 0; card < cardsPerHand; card++)
				{
					for( deck = 0; deck < deckCount-1; deck++ )
					{
						if( deck < board.cards.Length &&
						    hand < board.cards[deck].Length &&
						    card < board.cards[deck][hand].Length )
						{
							SetCardForDrawing( board, board.cards[deck][hand][card], drawToTableQ, deck, hand, card );
							cardsOnTable++;
						}
					}
				}
			}
		}

		// With the defaults this is 40 of the 50 player slots (2 decks × 5 hands × 5 cards).
		if( cardsOnTable == 40 )
		{
			ShowOneTimeTipByIndex( TIP_FIFTH_ROW );
		}
	}

	private void DrawDealerCards( Board board )
	{
		CardHandler dealerNextCard;
		CardHandler dealerNextCard2;

		// A null card type for slot 0 always draws a face-down card there.
		dealerNextCard = SetCardForDrawing( board, board.next_card, drawToDealerQ, DEALER_DECK_INDEX, 0, TOP_DEALER_CARD_COL );
		dealerNextCard2 = SetCardForDrawing( board, board.next2_card, drawToDealerQ, DEALER_DECK_INDEX, 0, 1 );
		SetCardForDrawing( board, null, drawToDealerQ, DEALER_DECK_INDEX, 0, 0 );

		// next2_card is raised first and next_card last, so the top card ends up rendered above
		// the other two.
		if( dealerNextCard2 != null )
		{
			dealerNextCard2.transform.SetAsLastSibling ();
		}

		if( dealerNextCard != null )
		{
			dealerNextCard.transform.SetAsLastSibling ();
		}
	}

	/// <summary>
	/// Picks the handler for one slot, sets its face, selectability and drop callback, queues a
	/// move if the slot changed, and stores it back in drawnCards. Returns null while drawnCards
	/// does not exist.
	/// </summary>
	private CardHandler SetCardForDrawing( Board board, string cardType, DrawingQueue drawingQ, int deck, int hand, int card )
	{
		if( drawnCards == null )
		{
			return null;
		}

		CardHandler currentCard = drawnCards[deck][hand][card];

		bool isPlayerCard = deck == LOCAL_PLAYER_INDEX;

		if( !endGameDrawing && board != null )
		{
			// && binds tighter than ||, so this is (opponent's last card of the hand the board
			// marks as selected by the opponent) or (local last card of the hand marked as
			// selected locally, when no local drop already placed it).
			if( deck == OPPONENT_PLAYER_INDEX && card == board.cards[OPPONENT_PLAYER_INDEX][hand].Length-1 && 
			    boardToDraw.IsThisLastHandOpponentSelected( hand ) ||
			    !playerMadeHisLastMove && deck == LOCAL_PLAYER_INDEX && card == board.cards[LOCAL_PLAYER_INDEX][hand].Length-1 &&
			    boardToDraw.IsThisLastHandLocalPlayerSelected( hand ) )
			{
				if( positionedCards.IsPositionTaken( deck, hand, card ) == false )
				{
					// Takes the dealer's top card so the new table card visibly travels from the
					// dealer row; then slot 1 moves to 2, slot 0 to 1, and slot 0 is emptied.
					currentCard = drawnCards[DEALER_DECK_INDEX][0][TOP_DEALER_CARD_COL];
					drawnCards[DEALER_DECK_INDEX][0][TOP_DEALER_CARD_COL] = drawnCards[DEALER_DECK_INDEX][0][1];
					drawnCards[DEALER_DECK_INDEX][0][1] = drawnCards[DEALER_DECK_INDEX][0][0];
					drawnCards[DEALER_DECK_INDEX][0][0] = null;
				}
				else
				{
					ULogger.Warning().Invoke( string.Format("Position ({0},{1},{2}) taken!", deck, hand, card) );
				}
			}		
		}

		if( endGameDrawing && board != null )
		{
			// Same condition as above, but at the end game the dealer's top card is animated into
			// the slot directly and the dealer slots are not shifted.
			if( deck == OPPONENT_PLAYER_INDEX && card == board.cards[OPPONENT_PLAYER_INDEX][hand].Length-1 && 
			    boardToDraw.IsThisLastHandOpponentSelected( hand ) ||
			    !playerMadeHisLastMove && deck == LOCAL_PLAYER_INDEX && card == board.cards[LOCAL_PLAYER_INDEX][hand].Length-1 &&
			    boardToDraw.IsThisLastHandLocalPlayerSelected( hand ) )
			{
				if( positionedCards.IsPositionTaken( deck, hand, card ) == false )
				{
					currentCard = drawnCards[DEALER_DECK_INDEX][0][TOP_DEALER_CARD_COL];
					List< DrawingKey > animationAndSoundKeys = new List< DrawingKey >();
					animationAndSoundKeys.Add(DealToPlayerDeck( deck, hand, card, 0.0f, true ));
					DrawCard TopDealerCardToDealToCurrentCardPosition = new DrawCard( currentCard, animationAndSoundKeys );
					TopDealerCardToDealToCurrentCardPosition.Draw();
				}
			}		
		}

		if (currentCard == null)
		{
			// An empty slot takes a handler from the shared pool.
			currentCard = cardHandlerCollection.GetInstantiatedPrefab();
			currentCard.Setup();
		}

		// This has to be here to handle different screen strecthings. TIP: doing it in Start was not working..
		if(dealerDeckXstartFitted == 0)
		{
			// Computed once, from the first card drawn after SetupCards: panel width, minus one
			// card, minus the scaled spacing times (slots - 1). Example: panel 600, card 100,
			// spacing 50 at reference width 1920 on a 1920-wide screen gives 600 - 100 - 100 =
			// 400.
			dealerDeckXstartFitted = deckPanel.sizeDelta.x - currentCard.Width - ( (dealerDeckXspacing / scaler.referenceResolution.x) * Screen.width ) * (cardsAtDealerDeck - 1);
		}
		currentCard.CardType = cardType;
		currentCard.IsPlayerCard = isPlayerCard;

		if( !string.IsNullOrEmpty( currentCard.CardType ) )
		{
			// cardType must be a key of gameCards, so a blocked type needs its "b" suffix.
			currentCard.SpriteImage = gameCards[cardType].sprite;
			// Reveals face-down cards at the end game, except on the first deal; the flip counts
			// toward the stagger and is awaited like a move.
			if( endGameDrawing && !currentCard.IsFacingUp && !firstDealInRound ) // Flip up card if is end-game and card is not facing up
			{
				currentDealDelay = delayOnceOpponentCardIsRevealed * 0.5f;
				FlipUpCardWithDelay( currentCard, deck, hand, card );
				numberOfCardsBeingDealtInDrawing++;
				MarkCardUpdate( currentCard );
			}
			else if( currentCard.CardType.Length > 2 ) // if string is longer than two chars
			{
				// If the card type is longer than 2 characters it means it is a
				// blocked card, therefore it should be flipped down and maintain a card sprite.
				// Instead of relying on a prefab with an empty sprite to mantain an empty visual
				// state for black cards, we want to allow new cards to be fdrawn on top of them.
				if( deck == DEALER_DECK_INDEX )
				{
					// A blocked dealer card counts as the player's own when it sits in slot 1 on
					// the opponent's move or in slot 2 on the player's move.
					if( (card == 1 && board.IsYourMove() == false) ||
					    (card == 2 && board.IsYourMove() == true ) )
					{
						currentCard.IsPlayerCard = true;
					}
				}
				currentCard.FlipDown ();
			}
			else // Normal cards
			{
				currentCard.FlipUp();
			}
		}
		else // Empty Sprite
		{
			currentCard.FlipDown ();
		}

		// Runs after the face has been chosen, so a win mark uses the stagger that a flip may just
		// have raised.
		SetWinDrawing( board, currentCard, deck, hand, card );

		// Only the dealer's top card on the player's move is selectable; its select and drag
		// callbacks cancel the auto-move.
		if( board != null && board.IsYourMove() && deck == DEALER_DECK_INDEX && card == TOP_DEALER_CARD_COL )
		{
			currentCard.IsSelectable = true;
			currentCard.notifyOnCardSelected = HandleCardSelected;
            currentCard.notifyOnDragStarted = HandleCardDragStarted;
		}
		else
		{
			currentCard.IsSelectable = false;
			currentCard.notifyOnCardSelected = null;
		}

		// Only cards flagged as the player's accept drops, including a blocked dealer card flagged
		// above.
		if( !isPlayerCard )
		{
			currentCard.dropAtValidLocation = null;
		}
		else
		{
			currentCard.dropAtValidLocation = HandleCardDropped;
		}

		if( board != null && board.IsYourMove() && deck == DEALER_DECK_INDEX && card == TOP_DEALER_CARD_COL )
		{
			currentCard.SetAsSelectedCard();
		}

		// Must run before the store below, because it compares the card's recorded spot with the
		// target.
		MoveCardIfChangedPosition( currentCard, deck, hand, card, drawingQ );
		drawnCards[deck][hand][card] = currentCard;
		return currentCard;
	}

	private void SetParentPanel( CardHandler cardHandler, int deck, int hand, int card )
	{
		int deckPanelIndex = deck;
		// Looks up the panel for the deck's layout by slot; the dealer layout repeats deckPanel
		// for each of its slots.
		RectTransform parentPanel = deckPanels[ deckPanelIndex ].panelRect( deckPanelIndex, hand, card );
		// worldPositionStays is true, so the card keeps its screen position and animates from
		// where it was.
		cardHandler.transform.SetParent( parentPanel, true );
	}

	/// <summary>
	/// Does nothing when the card's recorded spot already matches. A new card has a null Deck, so
	/// it always differs. Otherwise it reparents the card, resets its scale, queues the keys with
	/// delay = count × CurrentCardDealTime, records the new spot, advances the count, claims player
	/// slots and waits for the card to finish.
	/// </summary>
	private void MoveCardIfChangedPosition( CardHandler cardHandler, int deck, int hand, int card, DrawingQueue drawingQ )
	{
		int numberOfCardsBeing = numberOfCardsBeingDealtInDrawing;
		// The card has a new spot on the table.
		if( cardHandler.Deck != deck ||
			cardHandler.Column != hand ||
			cardHandler.Row != card )
		{
			float delay = numberOfCardsBeing * CurrentCardDealTime;

			SetParentPanel( cardHandler, deck , hand , card );
			cardHandler.transform.localScale = Vector3.one;

			List< DrawingKey > animationAndSoundKeys = GetDrawingKeys( cardHandler, deck, hand, card, delay );

			DrawCard drawToTable = new DrawCard( cardHandler, animationAndSoundKeys );
			cardHandler.SetNewSpot( deck, hand, card );
			drawingQ.Enqueue( drawToTable, delay );

			numberOfCardsBeingDealtInDrawing++;
			if( deck != DEALER_DECK_INDEX )
				positionedCards.TakePosition( deck, hand, card );

			MarkCardUpdate( cardHandler );
		}
	}

	/// <summary>
	/// A new dealer card jumps to an offscreen point and slides into its slot. A new player card
	/// goes offscreen, then to the dealer's top slot (DEALER_DECK_INDEX equals TOP_DEALER_CARD_COL
	/// as a slot number), then to its table spot. An existing card gets a single key to its new
	/// spot.
	/// </summary>
	private List< DrawingKey > GetDrawingKeys( CardHandler cardHandler, int deck, int hand, int card, float delay )
	{

		List< DrawingKey > animationAndSoundKeys = new List< DrawingKey > ();

		if( cardHandler.Deck == null ) // New Card
		{
			if( deck == DEALER_DECK_INDEX ) // The dealer's deck determines the next card in game state, and sets the position of cards at dealer deck appropriately
			{
				animationAndSoundKeys.Add( DealToInit(card, 0.0f) );
				animationAndSoundKeys.Add( DealToDealerDeck( card, delay ) );
			}
			else // New cards at the player's deck have two step draws, first we animate the card from init through dealer deck then its position is animated through the appropriate player deck spot
			{
				// hack to verify that is your move. For some strenge reason is_your_move can be null when there was no end game before the game loads.
				if( boardToDraw.is_your_move ==null && boardToDraw.next_card == null )
					return new List< DrawingKey >();

				// Only the middle key carries the stagger delay; the other two keys start at 0.
				animationAndSoundKeys.Add( DealToInit(DEALER_DECK_INDEX, 0.0f) );
				animationAndSoundKeys.Add( DealToDealerDeck( DEALER_DECK_INDEX, delay ) );
				animationAndSoundKeys.Add( DealToPlayerDeck( deck, hand, card, 0.0f ) );
			}
		}
		else
			if( deck == DEALER_DECK_INDEX ) // Animations for dealer's deck only traverse the end panels
			{
				animationAndSoundKeys.Add( DealToDealerDeck( card, delay ) );
			}
			else // Animations for player deck traverse panels and location depending on desired spot on the player deck
			{
				animationAndSoundKeys.Add( DealToPlayerDeck(deck, hand, card, delay) );
			}

		return animationAndSoundKeys;
	}

	private DrawingKey DealToInit(int card, float delay)
	{
		if (animateMove)
		{
			// The start point is -300 in x inside the dealer panel; when animation is off, the
			// delay and last argument are 0, as in the other key builders.
			return new DrawingKey( deckPanels[ DEALER_DECK_INDEX ].panelRect( DEALER_DECK_INDEX, 0, card ), new Vector3(-300, 0, 0), delay, CardSounds.None, 0.01f );
		}
		else
		{
			return new DrawingKey( deckPanels[ DEALER_DECK_INDEX ].panelRect( DEALER_DECK_INDEX, 0, card ), new Vector3(-300, 0, 0), 0, CardSounds.None, 0f );
		}
	} 

	/// <summary>
	/// x = fitted start + fitted spacing × slot. Example: start 400 and spacing 50 put slot 0 at
	/// 400 and slot 2 at 500. alwaysAnimate keeps the delay for the immediate drop animation.
	/// </summary>
	private DrawingKey DealToDealerDeck( int card, float delay, bool alwaysAnimate = false )
	{
		FitXValueToCurrentScreen( dealerDeckXspacing, ref dealerDeckXspacingFitted );
		if ( animateMove || alwaysAnimate )
		{
			return new DrawingKey( deckPanels[ DEALER_DECK_INDEX ].panelRect( DEALER_DECK_INDEX, 0, card ), new Vector3(dealerDeckXstartFitted + (dealerDeckXspacingFitted*card), 0, 0), delay, CardSounds.None, 0.3f );
		}
		else
		{
			return new DrawingKey( deckPanels[ DEALER_DECK_INDEX ].panelRect( DEALER_DECK_INDEX, 0, card ), new Vector3(dealerDeckXstartFitted + (dealerDeckXspacingFitted*card), 0, 0), 0, CardSounds.None, 0f );
		}
	}

	private DrawingKey DealToPlayerDeck( int deck, int hand, int card, float delay, bool alwaysAnimate = false )
	{
		// Recomputed on every call from the top row's current width. Example: 1000 / 5 hands =
		// 200, so hand 3 sits at x 600.
		cardXspacingFitted = (topRowPanels[0].rect.width / handsPerPlayer);
		if (animateMove || alwaysAnimate)
		{
			return new DrawingKey( deckPanels[ deck ].panelRect( deck, hand, card ), new Vector3(hand * cardXspacingFitted, 0, 0), delay, CardSounds.Deal, 0.3f );
		}
		else
		{
			return new DrawingKey( deckPanels[ deck ].panelRect( deck, hand, card ), new Vector3(hand * cardXspacingFitted, 0, 0), 0, CardSounds.Deal, 0 );
		}
	}
	#endregion Card Drawing

	/// <summary>
	/// Caches the scaled value on first use, treating 0 as unset. Example: 50 at reference 1920 on
	/// a 2520-wide canvas gives about 65.6.
	/// </summary>
	private void FitXValueToCurrentScreen( float value, ref float fittedValue )
	{
		if(fittedValue == 0)
		{
			fittedValue = ( value / scaler.referenceResolution.x) * GetComponent<RectTransform>().sizeDelta.x;
		}
	}

    /// <summary>
    /// Picks a canvas width from the screen's aspect-ratio band and keeps the reference height.
    /// Example: 2560×1080 is about 2.37, so 2520 is used; 1920×1080 is about 1.78, so 1920.
    /// </summary>
    private void SetupCanvas()
	{
		RectTransform rt = transform as RectTransform;
		float currentScreenRatio = (float)Screen.width / Screen.height;
		float newScreenWidth;

		if( currentScreenRatio >= 2.3f ) // (21/9 = 2.333)
		{
			newScreenWidth = 2520f;
		}

		else if( currentScreenRatio >= 1.7f ) // (16/9 = 1.77)
		{
			newScreenWidth = 1920f;
		}

		else if( currentScreenRatio >= 1.66f ) // (5/3 = 1.66)
		{
			newScreenWidth = 1800f;
		}

		else if( currentScreenRatio >= 1.6f ) // (8/5 = 1.6)
		{
			newScreenWidth = 1728f;
		}

		else if( currentScreenRatio >= 1.5f ) // (3/2 = 1.5)
		{
			newScreenWidth = 1620f;
		}

		else if( currentScreenRatio >= 1.33f ) // (4/3 = 1.33)
		{
			newScreenWidth = 1440f;
		}

		else if( currentScreenRatio >= 1.25f ) // (5/4 = 1.25)
		{
			newScreenWidth = 1350f;
		}

		else // Should be strecthing to 4/3
		{
			newScreenWidth = 1080f;
		}
		rt.sizeDelta = new Vector2(newScreenWidth, scaler.referenceResolution.y);
	}

	/// Set up the functionality to the back button found within the game scene. Was made to implement the ability to call GameUI.OnBackButtonClicked
	private void SetupButtonPropagation()
	{
		// Restarting the coroutine means only one lookup runs at a time.
		StopCoroutine( "GetGameUIandSetupButtonPropagation" );
		StartCoroutine( "GetGameUIandSetupButtonPropagation" );
	}
	 
	private IEnumerator GetGameUIandSetupButtonPropagation()
	{
		// Polls every 0.5 s until a GameUI exists in the scene, and only then wires the back
		// button.
		while (gameUI == null)
		{
			gameUI = FindObjectOfType<GameUI>();
			yield return new WaitForSeconds(0.5f);
		}
		if(propagatedBackButton != null)
		{
			// Removing all listeners first means repeated setups never stack duplicate handlers.
			propagatedBackButton.onClick.RemoveAllListeners ();
			propagatedBackButton.onClick.AddListener (()=>
			{
				gameUI.OnBackButtonClicked();
			});
		}
	}

	private void SetupTips()
	{
		tipManager = GetComponent< TipManager >();
	}

	private void HideTips()
	{
		if( tipManager == null )
		{
			return;
		}
		tipManager.HideTips();
	}

	/// <summary>
	/// Builds the card dictionary or refreshes its sprites, then builds empty slots and panel
	/// layouts. Sprites are read suit-major at colorIndex × ranksLength + rankIndex; with 13 ranks,
	/// suit 2 and rank 4 use sprite 30.
	/// </summary>
	private void SetupCards()
	{
		int colorIndex = 0;
		int rankIndex;
		int ranksLength = Definitions.stringedRanks.Length;

		positionedCards = new PositionedCards();
		if( cardHandlerCollection == null )
		{
			cardHandlerCollection = new PrefabCollection<CardHandler>( cardPrefab, cardsInDeck + 10 );
		}

		// Clears old card objects from the panels before new slots are built.
		DestroyCurrentCards();

		// Resetting this forces SetCardForDrawing to recompute the dealer start for this view.
		dealerDeckXstartFitted = 0;
		scaler = GetComponent< CanvasScaler >();
		// The card dictionary is static and outlives this view. When it already exists, only the
		// sprites are refreshed.
		if( CardsDealer.gameCards == null ) // Add all cards to memory so that it won't have to generate it again on the next game
		{
			gameCards = new Dictionary< string, GameCard>( cardsInDeck );
			foreach( string suit in Definitions.stringedSuits )
			{
				rankIndex = 0;
				foreach( string rank in Definitions.stringedRanks )
				{
					GameCard gameCard = new GameCard( suit, rank, sprites[ colorIndex * ranksLength + rankIndex ] );
					// The blocked key shares this GameCard, so refreshing the plain key's sprite
					// later also refreshes the blocked one.
					gameCards.Add( rank+suit, gameCard );
					// Add black cards
					gameCards.Add( rank+suit+"b", gameCard );
					rankIndex++;
				}
				colorIndex++;
			}
		}
		else if( gameCards.Count >= cardsInDeck ) // If cards are already in memory just update the sprites
		{
			// Runs only when the dictionary already has at least cardsInDeck entries; a smaller
			// one keeps its old sprites.
			foreach( string suit in Definitions.stringedSuits )
			{
				rankIndex = 0;
				foreach( string rank in Definitions.stringedRanks )
				{
					gameCards[rank+suit].sprite = sprites[ colorIndex * ranksLength + rankIndex ];
					rankIndex++;
				}
				colorIndex++;
			}
		}

		// Each view builds its own card slots and panels.
		drawnCards = new List< List< List< CardHandler >>>( deckCount );
		// Every player slot starts as null, so the first draw fills each slot from the pool or
		// from the dealer.
		for( int deck = 0; deck < deckCount-1; deck++ )
		{
			drawnCards.Add( new List< List< CardHandler >>(handsPerPlayer) );
			for( int hand = 0; hand < handsPerPlayer; hand++ )
			{
				drawnCards[deck].Add( new List< CardHandler>(cardsPerHand) );
				for( int card = 0; card < cardsPerHand; card++ )
				{
					drawnCards[deck][hand].Add( null );
				}
			}
		}
		drawnCards.Add( new List< List< CardHandler >>(dealerDecks) );
		for( int dealerDeck = 0; dealerDeck < dealerDecks; dealerDeck++ )
		{
			drawnCards[DEALER_DECK_INDEX].Add( new List< CardHandler >(cardsAtDealerDeck) );
			for( int dealerCard = 0; dealerCard < cardsAtDealerDeck; dealerCard++ )
			{
				// Slots are always added to dealer hand 0, the only dealer hand the drawing code
				// reads.
				drawnCards[DEALER_DECK_INDEX][0].Add( null );
			}
		}

		// List order must follow the deck indexes: top rows for the opponent, bottom rows for the
		// local player, then the dealer.
		deckPanels = new List< DeckPanelLayout >( deckCount );
		deckPanels.Add( new DeckPanelLayout( topRowPanels ) );
		deckPanels.Add( new DeckPanelLayout( bottomRowPanels ) );
		deckPanels.Add( new DeckPanelLayout( new RectTransform[]{ deckPanel, deckPanel, deckPanel } ) );
	}

	private void OnDestroy()
	{
		if( cardHandlerCollection != null )
		{
			cardHandlerCollection.Dispose();
		}
		// Nulled so the next instance's SetupCards creates a fresh pool.
		cardHandlerCollection = null;
	}

	private void DestroyCurrentCards()
	{
		// GetComponentsInChildren also returns an Image on the panel itself, so every Image on
		// each panel or below it is destroyed, whether or not it is a card.
		Image[] cards = deckPanel.GetComponentsInChildren<Image> ();
		if( cards != null )
		{
			foreach (Image card in cards)
			{
				Destroy(card.gameObject);
			}
		}

		foreach (RectTransform topRow in topRowPanels)
		{
			cards = topRow.GetComponentsInChildren<Image> ();
			if( cards != null )
			{
				foreach (Image card in cards)
				{
					Destroy(card.gameObject);
				}
			}
		}

		foreach (RectTransform bottomRow in bottomRowPanels)
		{
			cards = bottomRow.GetComponentsInChildren<Image> ();
			if( cards != null )
			{
				foreach (Image card in cards)
				{
					Destroy(card.gameObject);
				}
			}
		}
	}
}
