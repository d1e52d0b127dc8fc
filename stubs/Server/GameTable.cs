// Stand-in for the game's server: one two-player game (player 0 is the client's player, 1 the robot
// opponent): shuffled 52-card deck, five 5-card hands each filled row by row, turns, one betting round
// before the fifth row on betting tables, and the column-by-column showdown.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
	sealed class GameTable
	{
		static int nextId = 1000;
		const int Hands = 5, Cards = 5;

		public readonly int Id = ++nextId;
		public readonly TableDef Table;
		public readonly int Stake;
		public readonly int? Ratio;
		public readonly PlayerState[] P;
		public readonly List<string>[][] H = new List<string>[2][];
		readonly List<string> deck;
		int pos;
		public int Turn, Step = 1, Pot;
		public readonly int FirstToMove;
		public readonly int[] Bets = new int[2];
		public readonly int?[] LastHand = new int?[2];
		public (int Player, int Hand)? Last;
		public DateTime TurnStarted = DateTime.Now;
		public DateTime? BotAt;

		public bool Betting, BettingDone;
		public int ToAct, Raises, LastBet;
		public string LastAction;
		readonly int[] roundIn = new int[2];
		public JObject ClosedBets;

		public bool Finished, Forfeit;
		public int Winner = -1;
		public int[] WinningStacks = new int[0];
		public int? SuggestedRatio;
		public bool OpponentPresent = true;
		public DateTime? BotSuggestAt, BotLeaveAt;

		public GameTable(TableDef table, int stake, PlayerState player, PlayerState bot, int first, Random rng, int? ratio)
		{
			Table = table; Stake = stake; Ratio = ratio; P = new[] { player, bot };
			deck = (from s in "hdsc" from r in PokerHands.Ranks select "" + r + s).OrderBy(_ => rng.Next()).ToList();
			for (int p = 0; p < 2; p++)
			{
				H[p] = Enumerable.Range(0, Hands).Select(_ => new List<string>()).ToArray();
				P[p].Chips -= stake;
				Pot += stake;
			}
			for (int h = 0; h < Hands; h++)
				for (int p = 0; p < 2; p++) H[(first + p) % 2][h].Add(deck[pos++]);
			Turn = FirstToMove = first;
		}

		public bool BotToAct => !Finished && (Betting ? ToAct == 1 : Turn == 1);
		public bool PlayerToAct => !Finished && (Betting ? ToAct == 0 : Turn == 0);
		int Row(int p) => H[p].Min(h => h.Count);
		bool Full => Row(0) == Cards && Row(1) == Cards;

		public int[] ValidMoves(int p)
		{
			int row = Row(p);
			return row >= Cards ? new int[0] : Enumerable.Range(0, Hands).Where(h => H[p][h].Count == row).ToArray();
		}

		string Next(int k) => Full || pos + k >= deck.Count ? null : deck[pos + k];

		/// <summary>Places the dealt card in a column; false when not this player's turn or the column is not valid.</summary>
		public bool Move(int p, int hand)
		{
			if (Finished || Betting || Turn != p || !ValidMoves(p).Contains(hand)) return false;
			H[p][hand].Add(deck[pos++]);
			Last = (p, hand);
			LastHand[p] = hand;
			Turn = 1 - p;
			NewStep();
			if (Full) Finish();
			else if (Table.Betting && !BettingDone && Row(0) >= Cards - 1 && Row(1) >= Cards - 1)
			{
				Betting = true; ToAct = Turn; Raises = 0; LastAction = null; LastBet = 0;
				roundIn[0] = roundIn[1] = 0;
			}
			return true;
		}

		public int CallAmount(int p) => Math.Max(0, roundIn[1 - p] - roundIn[p]);

		public int[] RaiseAmounts(int p)
		{
			if (!Betting || Raises >= 2) return new int[0];
			int room = P[p].Chips - CallAmount(p);
			return new[] { Stake / 2, Stake, Stake * 2 }.Where(a => a > 0 && a <= room).Distinct().ToArray();
		}

		/// <summary>bet 0 checks or calls; a positive bet raises by that amount.</summary>
		public bool Bet(int p, int raise)
		{
			if (!Betting || ToAct != p) return false;
			int call = CallAmount(p);
			if (raise > 0 && (Raises >= 2 || raise > P[p].Chips - call)) raise = RaiseAmounts(p).DefaultIfEmpty(0).Max();
			int put = Math.Min(P[p].Chips, call + raise);
			P[p].Chips -= put; Pot += put; Bets[p] += put; roundIn[p] += put;
			bool close;
			if (raise > 0)
			{
				Raises++; LastAction = Raises == 1 ? "raise" : "reraise"; LastBet = raise; close = false;
			}
			else
			{
				close = call > 0 || LastAction == "check";
				LastAction = call > 0 ? "call" : "check"; LastBet = call;
			}
			ToAct = 1 - p;
			if (close)
			{
				Betting = false; BettingDone = true;
				ClosedBets = new JObject { ["is_your_bet"] = null, ["last_action"] = LastAction, ["last_bet"] = LastBet,
					["call_amount"] = 0, ["raise_amounts"] = new JArray() };
			}
			NewStep();
			return true;
		}

		void NewStep()
		{
			Step++;
			TurnStarted = DateTime.Now;
		}

		/// <summary>Ends the game: by forfeit of `forfeiter`, else by comparing the hands column by column.</summary>
		public void Finish(int forfeiter = -1)
		{
			if (Finished) return;
			Finished = true; Betting = false;
			var won = new List<int>();
			int lost = 0;
			if (forfeiter >= 0)
			{
				Forfeit = true; Winner = 1 - forfeiter;
				if (Winner == 0) won.AddRange(Enumerable.Range(0, Hands));
			}
			else
			{
				for (int h = 0; h < Hands; h++)
				{
					int playerScore = PokerHands.Score(H[0][h]), botScore = PokerHands.Score(H[1][h]);
					if (playerScore > botScore) won.Add(h); else if (botScore > playerScore) lost++;
				}
				Winner = won.Count > lost ? 0 : lost > won.Count ? 1 : -1;
			}
			WinningStacks = won.ToArray();
			if (Winner >= 0) P[Winner].Chips += Pot;
			else { P[0].Chips += Pot - Pot / 2; P[1].Chips += Pot / 2; }
			NewStep();
		}

		/// <summary>The robot's turn: a bet (raise when its four-card hands beat the player's in three columns) or the column that scores best.</summary>
		public void BotAct()
		{
			if (!BotToAct) return;
			if (Betting)
			{
				int stronger = Enumerable.Range(0, Hands).Count(h => PokerHands.Score(H[1][h]) > PokerHands.Score(H[0][h]));
				var raises = RaiseAmounts(1);
				Bet(1, CallAmount(1) == 0 && Raises == 0 && stronger >= 3 && raises.Length > 0 ? raises[0] : 0);
				return;
			}
			string card = deck[pos];
			int best = ValidMoves(1).OrderByDescending(h => PokerHands.Score(H[1][h].Append(card))).ThenBy(h => h).First();
			Move(1, best);
		}

		/// <summary>The board as the client's player sees it: deck 0 the opponent, deck 1 the player; the opponent's
		/// fifth-row cards (and a dealt card going there) carry a trailing "b" until the game ends.</summary>
		public JObject Board()
		{
			bool hideNext = !Finished && Row(1) == Cards - 1;
			string Hide(string c, bool hide) => c == null ? null : hide ? c + "b" : c;
			var opponent = H[1].Select(h => h.Select((c, i) => Hide(c, !Finished && i == Cards - 1)).ToArray()).ToArray();
			bool yourMove = !Finished && !Betting && Turn == 0;
			return JObject.FromObject(new
			{
				game_id = Id, table_no = Table.No, table_name = Table.Name, table_asset_id = Table.Asset,
				stake = Stake, pot = Pot, player_bet = Bets[0], opponent_bet = Bets[1], rematch_ratio = Ratio,
				step_no = Step, is_your_move = yourMove,
				valid_moves = yourMove ? ValidMoves(0) : new int[0],
				cards = new[] { opponent, H[0].Select(h => h.ToArray()).ToArray() },
				next_card = Hide(Next(0), hideNext && Turn == 1),
				next2_card = Hide(Next(1), hideNext && Turn == 0),
				last_move = Last?.Hand,
				your_last_hand = LastHand[0], opponent_last_hand = LastHand[1],
				is_bets_enabled = Table.Betting, opponent_type = 1, game_served = FirstToMove == 0 ? 1 : 0,
				hand_names = Finished ? new[] { H[1], H[0] }.Select(d => d.Select(h => PokerHands.Name(PokerHands.Score(h))).ToArray()).ToArray() : null
			});
		}

		/// <summary>The betting object of State_GameOn: the open round, or once the round that just closed.</summary>
		public JObject BetsJson()
		{
			if (!Betting)
			{
				var closed = ClosedBets;
				ClosedBets = null;
				return closed;
			}
			bool yours = ToAct == 0;
			return JObject.FromObject(new
			{
				is_your_bet = yours, last_action = LastAction, last_bet = LastBet,
				call_amount = yours ? CallAmount(0) : 0, raise_amounts = yours ? RaiseAmounts(0) : new int[0]
			});
		}
	}
}
