/*
 * Plays the card table end to end against the server's robot opponent: entering from the lobby,
 * the dealt board and GameUI, drops, bets, timeouts, the end, rematch, leaving and the tutorial.
 * MyMove and MyBet read APIData's board and betting together with the scene's game state and
 * dealer, and Run polls them while the engine advances. EnterTable, PlayToTheBet and PlayToTheEnd
 * chain those waits with DropOn, which calls a card's pointer-up as the engine would. Sent counts
 * only requests made since this test's instance was created, while Requests spans the whole
 * record, so loops take a count just before each action.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static GameSession;

/// <summary>
/// The table (jobs C1-C9): a table picked in the lobby, the board dealt, moves by dropping the dealt
/// card on a hand, bets, the robot opponent's moves, the end of the game, rematch and leaving.
/// </summary>
[Collection("game")]
public class TableTests
{
	/// <summary>
	/// Deck indexes; board.cards uses the same order, indexed by deck, then hand, then row.
	/// </summary>
	const int Me = CardsDealer.LOCAL_PLAYER_INDEX, Opponent = CardsDealer.OPPONENT_PLAYER_INDEX;

	static APIData Api => APIData.GetInstance();

	/// <summary>
	/// Read when xunit creates the instance for one test, so Sent ignores requests from earlier
	/// tests.
	/// </summary>
	readonly int requestsBefore = Server.Requests.Count;

	/// <summary>Requests this test's run sent on a path.</summary>
	GameServerStandIn.RecordedRequest[] Sent(string path) => Since(requestsBefore, path);

	/// <summary>Picks a lobby table as RoomSelector.OnRoomSelected and the lobby's handler do.</summary>
	static void PickTable(string name)
	{
		// First throws if the lobby's table list has no table of that name.
		Api.CurrentTable = Api.TableList.First(t => t.name == name);
		NetworkManager.GetInstance().RequestByAction(new ApiAction(Actions.InviteRandom));
	}

	/// <summary>The lobby, with the server's player (the same device in every test) at level 1 with chips to play.</summary>
	static void ToLobby()
	{
		LaunchToLobby();
		// Set after every launch so values left by earlier tests, such as the level 2 set in C1,
		// do not carry over.
		Server.SetChips(5000);
		Server.SetLevel(1);
	}

	static void EnterTable(string name)
	{
		ToLobby();
		PickTable(name);
		Assert.True(Run(MyMove), "the board is dealt and the player may move");
	}

	/// <summary>
	/// Null when no card object sits at that deck, column and row.
	/// </summary>
	static CardHandler Card(int deck, int hand, int row) =>
		Object.FindObjectsOfType<CardHandler>().FirstOrDefault(c => c.Deck == deck && c.Column == hand && c.Row == row);

	/// <summary>
	/// Counts the board data's cards in a hand, not the card objects in the scene.
	/// </summary>
	static int Hand(int deck, int hand) => Api.CurrentBoard.cards[deck][hand].Length;

	/// <summary>
	/// True only when all signs agree: a game-on state, a dealer done drawing, card selection
	/// allowed, the server's board saying it is the player's move, and a selectable top dealer card
	/// whose type equals next_card, so a card left from the previous step does not count.
	/// </summary>
	static bool MyMove()
	{
		var dealer = Find<CardsDealer>();
		var board = Api.CurrentBoard;
		var dealt = Card(CardsDealer.DEALER_DECK_INDEX, 0, CardsDealer.TOP_DEALER_CARD_COL);
		return Find<GameStateGameOn>() != null && dealer != null && !dealer.StillDrawing && CardHandler.isSelectingACardAllowed
			&& Api.CurrentGameOn != null && board.is_your_move == true && dealt != null && dealt.IsSelectable && dealt.CardType == board.next_card;
	}

	static bool MyBet() =>
		Find<GameStateGameOn>() != null && Api.CurrentBetting != null && Api.CurrentBetting.is_your_bet == true;

	/// <summary>The engine's pointer-up on a card of the player's hand: drops the dealt card on it.</summary>
	static void DropOn(int hand, int row)
	{
		var card = Card(Me, hand, row);
		// On failure the message lists every card as deck/column/row, with the board's step and
		// the engine time.
		Assert.True(card != null, "no card " + hand + "," + row + " among " + string.Join(" ", Object.FindObjectsOfType<CardHandler>().Select(c => c.Deck + "/" + c.Column + "/" + c.Row))
			+ " step " + Api.CurrentBoard.step_no + " time " + Time.time);
		// Called directly with a fresh event on the current EventSystem, with no drag or raycast.
		card.OnPointerUp(new PointerEventData(EventSystem.current));
	}

	/// <summary>
	/// The hand's last row, e.g. row 1 for a hand of two cards.
	/// </summary>
	static void DropOnLast(int hand) { DropOn(hand, Hand(Me, hand) - 1); }

	/// <summary>Plays the first valid hand at each move (calling every bet) until the game finishes.</summary>
	static void PlayToTheEnd()
	{
		// At most 30 passes, so a stuck game fails the assertion at the end rather than looping
		// on.
		for (int moves = 0; moves < 30 && Find<GameStateGameFinished>() == null; moves++)
		{
			Assert.True(Run(() => MyMove() || MyBet() || Find<GameStateGameFinished>() != null), "the game goes on");
			if (MyBet())
			{
				// Every bet is answered with Call.
				Find<GameUI>().Call();
				Assert.True(Run(() => !MyBet()), "the bet is taken");
			}
			else if (MyMove())
			{
				// Taken just before the drop so the wait sees this move's own request.
				int sent = Requests("game/make_move").Length;
				// The first hand the server allows, dropped on its last card as a valid drop must
				// be.
				DropOnLast(Api.CurrentBoard.valid_moves[0]);
				Assert.True(Run(() => Requests("game/make_move").Length > sent), "the move is sent");
			}
		}
		Assert.NotNull(Find<GameStateGameFinished>());
	}

	[Fact]
	public void C1_PickedTableEntersTheGameWithTheTablesPrefabs()
	{
		EnterTable("ng01");
		Assert.Equal("ng01", Sent("game/invite_random").Single().Fields["table"]);
		Assert.NotNull(Find<GameAudioPlayer>());
		Assert.NotNull(Find<GameBackground>());
		Assert.NotNull(Find<GameUI>());
	}

	[Theory]
	[InlineData("without the table's prefabs")]
	[InlineData("not a bundle")]
	[InlineData("listed without this screen's variant")]
	public void C1_TableBundleThatFailsToLoadFailsOnItsCardAndForfeitsAGameToTheLobby(string bundle)
	{
		// The prefabs and their component types that the tableprison bundle is served with again
		// in finally.
		var table = new Dictionary<string, string[]> { ["GameAudioPlayer"] = new[] { "GameAudioPlayer" },
			["GameBackground"] = new[] { "UnityEngine.Animator", "GameBackground" },
			["GameUI"] = new[] { "UnityEngine.RectTransform", "UnityEngine.UI.GraphicRaycaster", "GameUI" },
			["CardsCanvas"] = new[] { "UnityEngine.RectTransform", "UnityEngine.UI.CanvasScaler", "CardsDealer" } };
		// Each prefab is listed a second time under an _SD name with the same components, e.g.
		// GameUI_SD.
		foreach (var k in table.Keys.ToList()) table[k + "_SD"] = table[k];
		// A null content serves a file that does not load as a bundle.
		Server.SetBundle("tableprison", bundle == "not a bundle" ? null : new Dictionary<string, string[]>());
		try
		{
			ToLobby();
			Server.SetLevel(2);
			LaunchToLobby();
			Assert.True(Run(() => GameSession.Card("tableprison") != null), "the table's card");
			if (bundle == "listed without this screen's variant")
			{
				// As a list naming only the other screen size's variant of the table would be read.
				var listed = AssetBundleDefinitions.availableAssets["tableprison"];
				// Keeps every listed variant except the current ScreenVariant.
				listed.variantData = listed.variantData.Where(v => v.variant != AssetBundleManager.ScreenVariant).ToArray();
			}
			var card = GameSession.Card("tableprison");
			card.OnRoomSelected();
			Assert.True(Run(() => card.installPercetnage.text == "Failed" && !card.AssetDownloadingInProgress), "the card shows the failed download");
			// A predicate that never holds runs the engine a further half second, so a late invite
			// would be recorded before the check.
			Run(() => false, 0.5f);
			Assert.Empty(Sent("game/invite_random"));

			// Picking ng03 after the failed card must forfeit and return to the lobby, leaving no
			// dealer in the scene.
			PickTable("ng03");
			Assert.True(Run(() => Sent("game/forfeit_and_lobby").Length > 0), "the game is forfeited");
			Assert.True(Run(() => Api.IsNowAtLobby && Find<GameStateLobby>() != null && Find<GameStateGameOn>() == null), "back in the lobby");
			Assert.Null(Find<CardsDealer>());
		}
		finally { Server.SetBundle("tableprison", table); }
	}

	[Fact]
	public void C2_BoardIsDealtToBothPlayersAndGameUIShowsThem()
	{
		EnterTable("ng01");
		var board = Api.CurrentBoard;
		// Five hands per player; only each hand's first row is compared with the scene.
		for (int hand = 0; hand < 5; hand++)
		{
			Assert.Equal(board.cards[Me][hand][0], Card(Me, hand, 0).CardType);
			Assert.Equal(board.cards[Opponent][hand][0], Card(Opponent, hand, 0).CardType);
		}
		// The dealer's top card must show next_card.
		Assert.Equal(board.next_card, Card(CardsDealer.DEALER_DECK_INDEX, 0, CardsDealer.TOP_DEALER_CARD_COL).CardType);
		var ui = Find<GameUI>();
		var opponent = Api.CurrentGameState.opponent;
		Assert.Equal(opponent.first_name, ui.playersUI[Opponent].name.text);
		Assert.Equal(opponent.level.level_no.ToString(), ui.playersUI[Opponent].level.text);
		// Level 1, as ToLobby sets on the server.
		Assert.Equal("1", ui.playersUI[Me].level.text);
		Assert.True(Run(() => ui.tableChipsCounter.text == board.pot.ToString("N0") && ui.playersUI[Me].ChipsCount == Api.CurrentGameState.player.chips),
			"pot and chips are shown");
		// A fill below 1 shows the player's move timer has started.
		Assert.True(Run(() => ui.playersUI[Me].progress.fillAmount < 1f), "the player's move timer runs");
	}

	[Fact]
	public void C3_DroppingTheDealtCardOnAValidHandSendsTheMoveAndTheOpponentAnswers()
	{
		EnterTable("ng01");
		// Tips hidden a second time while the first hide plays: the tip dialog still goes.
		var ui = Find<GameUI>();
		Assert.True(ui.tipDialog.gameObject.activeSelf);
		ui.HideTips();
		ui.HideTips();
		Assert.True(Run(() => !ui.tipDialog.gameObject.activeSelf), "the tip dialog is hidden");
		// Captured before the drop to check the step_no the move carries and the later step.
		int step = Api.CurrentBoard.step_no;
		DropOnLast(2);
		Assert.True(Run(() => Sent("game/make_move").Length > 0), "the move is sent");
		var move = Sent("game/make_move").Single();
		Assert.Equal("2", move.Fields["move"]);
		Assert.Equal(step.ToString(), move.Fields["step_no"]);
		// step_no rises by 2, e.g. from 4 to 6, once the opponent's reply arrives.
		Assert.True(Run(() => MyMove() && Api.CurrentBoard.step_no == step + 2), "the opponent's move arrives");
		// Hand 2 now holds two cards, and the opponent's five dealt cards plus its reply make 6.
		Assert.Equal(2, Hand(Me, 2));
		Assert.Equal(6, Api.CurrentBoard.cards[Opponent].Sum(h => h.Length));
		Assert.Equal(Api.CurrentBoard.cards[Me][2][1], Card(Me, 2, 1).CardType);
	}

	[Fact]
	public void C3_DropOnAFullColumnOrNotOnTheLastCardIsRefused()
	{
		EnterTable("ng01");
		DropOnLast(0);
		Assert.True(Run(() => MyMove() && Hand(Me, 0) == 2), "first move");
		// Column 0 already has its second card: no longer a valid move.
		DropOnLast(0);
		// Column 1 is valid, but the drop is on a card that is not its last.
		DropOnLast(1);
		// Two moves in all: the first and one of the two drops after it.
		Assert.True(Run(() => Sent("game/make_move").Length == 2), "only the valid drop is sent");
		Assert.True(Run(() => MyMove() && Hand(Me, 1) == 2), "second move");
		DropOn(2, 0);
		DropOn(3, 0);
		// A second of engine time lets a late request be recorded before counting.
		Run(() => false, 1);
		Assert.Equal(3, Sent("game/make_move").Length);
		// Moves went to hands 0, 1 and 2 in that order; the drop on hand 3 was not sent.
		Assert.Equal(new[] { "0", "1", "2" }, Sent("game/make_move").Select(r => r.Fields["move"]));
	}

	[Fact]
	public void C3_WithOneValidColumnTheMoveIsMadeByItself()
	{
		EnterTable("ng01");
		// Gives hands 0 to 3 their second card, leaving hand 4 as the only valid move.
		for (int hand = 0; hand < 4; hand++)
		{
			DropOnLast(hand);
			Assert.True(Run(() => MyMove() && Hand(Me, hand) == 2), "move " + hand);
		}
		Assert.Equal(new[] { 4 }, Api.CurrentBoard.valid_moves);
		// No drop is made on hand 4, so the fifth request comes from the client alone; Run gets a
		// longer limit here.
		Assert.True(Run(() => Sent("game/make_move").Length == 5, 5), "the auto-move is sent");
		Assert.Equal("4", Sent("game/make_move").Last().Fields["move"]);
	}

	/// <summary>Plays a betting table up to the player's bet, before the fifth row.</summary>
	static void PlayToTheBet()
	{
		ToLobby();
		PickTable("ng02");
		// Stops at the player's bet, or after 30 moves.
		for (int moves = 0; moves < 30 && !MyBet(); moves++)
		{
			Assert.True(Run(() => MyMove() || MyBet()), "the game goes on to the bet");
			if (MyMove())
			{
				int sent = Requests("game/make_move").Length;
				DropOnLast(Api.CurrentBoard.valid_moves[0]);
				Assert.True(Run(() => Requests("game/make_move").Length > sent), "the move is sent");
			}
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void C4_BettingTableOffersTheBetAndCallOrRaiseSendsIt(bool raise)
	{
		PlayToTheBet();
		var dialog = Find<GameUI>().betting.bettingDialog;
		// Fold is always offered, alongside either check or call.
		Assert.True(dialog.gameObject.activeSelf && dialog.betButtons.gameObject.activeSelf && dialog.foldBtn.activeSelf);
		Assert.True(dialog.checkBtn.activeSelf || dialog.callBtn.activeSelf);
		int step = Api.CurrentBoard.step_no;
		int[] amounts = Api.CurrentBetting.raise_amounts;
		if (raise)
		{
			// The dialog shows the first amount offered; the player drags its scrollbar to the second.
			Assert.True(Run(() => dialog.scrollBar.stepSizeText.text == amounts[0].ToString("N0")), "the raise amounts are offered");
			// The scrollbar picks an amount by position: with four amounts, 1/3 selects index 1,
			// the second amount.
			dialog.scrollBar.mainScrollBar.value = 1f / (amounts.Length - 1);
			Find<GameUI>().Raise();
		}
		else
			Find<GameUI>().Call();
		Assert.True(Run(() => Sent("game/make_bet").Length == 1), "the bet is sent");
		// Call sends a bet of 0; a raise sends the second offered amount.
		Assert.Equal(raise ? amounts[1].ToString() : "0", Sent("game/make_bet")[0].Fields["bet"]);
		Assert.Equal(step.ToString(), Sent("game/make_bet")[0].Fields["step_no"]);
		// After the bet every hand of the player's holds 4 cards and the next move deals the fifth
		// row.
		Assert.True(Run(() => MyMove() && Api.CurrentBoard.cards[Me].All(h => h.Length == 4)), "the fifth row is played after the bet");
	}

	[Fact]
	public void C4_FoldForfeitsTheGame()
	{
		PlayToTheBet();
		Find<GameUI>().Fold();
		Assert.True(Run(() => Sent("game/forfeit").Length == 1), "the fold is sent");
		Assert.True(Run(() => Find<Popup_Win>() != null), "the game ends");
		// A fold ends the game as a forfeit with last_action "fold" and no winning stacks.
		Assert.True(Api.EndGameState.is_forfeit);
		Assert.Equal("fold", Api.CurrentBetting.last_action);
		Assert.Empty(Api.EndGameState.winning_stacks);
	}

	[Fact]
	public void C5_TimersSyncWithTheOpponentAndTimeThePlayerOut()
	{
		EnterTable("ng01");
		int step = Api.CurrentBoard.step_no;
		// Nothing is played, so the client itself sends sync and timeout; Run gets a limit of 15.
		Assert.True(Run(() => Sent("game/sync_with_opponent").Length > 0 && Sent("game/player_timeout").Length > 0, 15),
			"sync and timeout are sent");
		Assert.Equal(step.ToString(), Sent("game/player_timeout")[0].Fields["step_no"]);
		// The server makes the timed-out player's move and the opponent answers, raising step_no
		// by 2.
		Assert.True(Run(() => MyMove() && Api.CurrentBoard.step_no == step + 2), "the server moved for the player");
	}

	[Fact]
	public void C6_WholeGameEndsWithTheEndBoardAndPopupWin()
	{
		EnterTable("ng01");
		PlayToTheEnd();
		var end = Api.EndGameState;
		// One winning stack for each hand WinningHands marks true.
		Assert.Equal(end.winning_stacks.Length, Api.WinningHands.Count(h => h.Value));
		Assert.True(Run(() => Find<Popup_Win>() != null), "Popup_Win shows");
		for (int hand = 0; hand < 5; hand++)
		{
			// Row 4 is each opponent hand's fifth card, which the scene must show as in the end
			// board and with no "b" in its type.
			var last = Card(Opponent, hand, 4);
			Assert.Equal(end.board.cards[Opponent][hand][4], last.CardType);
			Assert.DoesNotContain("b", last.CardType);
		}
		var win = Find<Popup_Win>();
		// Index 0 is the player, shown as Guest, and index 1 the opponent.
		Assert.True(Run(() => win.playersUI[1].name.text == end.opponent.first_name && win.playersUI[0].name.text == "Guest"), "the players are shown");
	}

	[Fact]
	public void C7_RematchFromTheWinPopupStartsANewGameThenNewOpponentAfterTheOpponentLeft()
	{
		EnterTable("ng01");
		// Thirty random moves finish the game so Popup_Win appears.
		DebugData.MakeRandomMoves(30);
		Assert.True(Run(() => Find<Popup_Win>() != null && Find<Popup_Win>().GetComponentsInChildren<RematchOption>().Length > 0), "rematch offered");
		int game = Api.CurrentBoard.game_id;
		Find<Popup_Win>().GetComponentsInChildren<RematchOption>().First().ButtonClicked();
		// Either the player's move, or, when the robot moves first, a dealt board with a new
		// game_id and a dealer done drawing.
		Assert.True(Run(() => MyMove() || (Api.CurrentGameOn != null && Api.CurrentBoard.game_id != game && Find<CardsDealer>() != null && !Find<CardsDealer>().StillDrawing)),
			"the rematch is dealt");
		Assert.Equal("1", Sent("game/rematch").Single().Fields["ratio"]);
		Assert.Equal(1, Api.CurrentBoard.rematch_ratio);
		Assert.Equal(Api.CurrentBoard.step_no, Api.CurrentStep_No);
		Assert.Null(Find<Popup_Win>());

		// The rematch ends, its opponent leaves, and the player asks for a new one; the robot moved
		// first in the rematch, so the player moves first in the new game.
		DebugData.MakeRandomMoves(30);
		Assert.True(Run(() => Find<Popup_Win>() != null && Api.EndGameState != null), "the rematch ends");
		Server.OpponentLeaves();
		Assert.True(Run(() => Find<Popup_Win>().GetComponentsInChildren<RectTransform>().Any(t => t.name == "OpponentLeft")), "the opponent left is shown");
		game = Api.CurrentBoard.game_id;
		Find<Popup_Win>().RequestNewOpponent();
		// A null rematch_ratio marks a fresh game rather than a rematch.
		Assert.True(Run(() => MyMove() && Api.CurrentBoard.game_id != game && Api.CurrentBoard.rematch_ratio == null), "the new opponent's board is dealt");
		// One invite from the first table pick and one from RequestNewOpponent; the rematch used
		// game/rematch instead.
		Assert.Equal(2, Sent("game/invite_random").Length);
	}

	[Fact]
	public void C8_LeavingTheTableForfeitsAndShowsTheLobby()
	{
		EnterTable("ng01");
		// The back button opens the exit popup; Exit there forfeits and returns to the lobby.
		Find<GameUI>().OnBackButtonClicked();
		Assert.True(Run(() => Find<Popup_ExitFromGame>() != null), "Popup_ExitGame shows");
		Find<Popup_ExitFromGame>().Exit();
		Assert.True(Run(() => Sent("game/forfeit_and_lobby").Length == 1), "the game is forfeited");
		Assert.True(Run(() => Api.IsNowAtLobby && Find<GameUI>() == null && Find<CardsDealer>() == null), "the table is left");
		Assert.True(Run(() => Find<GameStateLobby>() != null && Find<Popup_ExitFromGame>() == null), "the lobby is shown");
	}

	[Fact]
	public void C9_TutorialPlaysItsBoardsThenPlayNowFindsAnOpponent()
	{
		ToLobby();
		// Starts the tutorial state from the lobby; Run gets a limit of 10 for the tutorial table
		// to appear.
		StateProcessor.ShowLocalState("State_Tutorial", true, true);
		Assert.True(Run(() => Find<TutorialCardsDealer>() != null, 10), "the tutorial table");
		// The second scripted board turns the opponent's fifth row up and names each hand.
		Assert.True(Run(() => Card(Opponent, 0, 4) is { CardType: "7c", IsFacingUp: true } && Card(Me, 4, 4) is { CardType: "Kc" }), "the scripted board");
		// Hand rankings are compared with the localized strings for the straight and full house
		// keys.
		Assert.True(Run(() => ((TutorialCardHandler)Card(Opponent, 0, 4)).handRankingText.text == I2.Loc.ScriptLocalization.Get("HandRank_Straight")
			&& ((TutorialCardHandler)Card(Me, 0, 4)).handRankingText.text == I2.Loc.ScriptLocalization.Get("HandRank_FullHouse")), "hand rankings");
		// PlayNow must send a single invite and replace the tutorial dealer with
		// Popup_FindOpponent.
		Find<TutorialCardsDealer>().PlayNow();
		Assert.True(Run(() => Sent("game/invite_random").Length == 1, 5), "an opponent is asked for");
		Assert.True(Run(() => Find<Popup_FindOpponent>() != null && Find<TutorialCardsDealer>() == null), "find opponent shows");
	}
}
