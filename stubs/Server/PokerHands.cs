// Stand-in for the game's server: standard poker hand ranking of one hand (up to five cards, "Ah", "Td"...).
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	public static class PokerHands
	{
		public const string Ranks = "23456789TJQKA";
		public static readonly string[] Names = { "HighCard", "Pair", "TwoPairs", "ThreeOfAKind", "Straight", "Flush", "FullHouse", "FourOfAKind", "StraightFlush" };

		/// <summary>Higher is better: category (0 high card .. 8 straight flush) * 16^5 + ranks that break ties.</summary>
		public static int Score(IEnumerable<string> hand)
		{
			var cards = hand.Select(c => c.Substring(0, 2)).ToList();
			var counts = new int[13];
			foreach (var c in cards) counts[Ranks.IndexOf(c[0])]++;
			var order = Enumerable.Range(0, 13).Where(r => counts[r] > 0)
				.OrderByDescending(r => counts[r]).ThenByDescending(r => r).ToList();
			bool flush = cards.Count == 5 && cards.All(c => c[1] == cards[0][1]);
			int straightHigh = -1;
			if (cards.Count == 5 && order.Count == 5)
			{
				if (order[0] - order[4] == 4) straightHigh = order[0];
				else if (order[0] == 12 && order[1] == 3) straightHigh = 3;
			}
			int top = counts[order[0]], second = order.Count > 1 ? counts[order[1]] : 0;
			int category = straightHigh >= 0 && flush ? 8 : top == 4 ? 7 : top == 3 && second == 2 ? 6 : flush ? 5
				: straightHigh >= 0 ? 4 : top == 3 ? 3 : top == 2 && second == 2 ? 2 : top == 2 ? 1 : 0;
			int tieBreak = 0;
			if (straightHigh >= 0) tieBreak = straightHigh << 16;
			else for (int i = 0; i < 5; i++) tieBreak = tieBreak * 16 + (i < order.Count ? order[i] + 1 : 0);
			return category * 0x100000 + tieBreak;
		}

		public static string Name(int score) => Names[score / 0x100000];
	}
}
