using System;

namespace Gamecore
{
    /// <summary>
    /// The table as the server deals it. cards is indexed by deck (0 the opponent, 1 the local
    /// player), then hand, then card; next_card and next2_card are the dealer's two open cards.
    /// </summary>
    [Serializable]
    public class Board
    {
        /// <summary>
        /// The pot of the board received before the latest one; null until two pots were seen.
        /// </summary>
        public static int? PreviousPot { get; private set; }
        private static int? latestPot;

        public string[][][] cards;
        public string next_card;
        public string next2_card;
        public int[] valid_moves;
        public bool? is_your_move;
        /// <summary>
        /// The hand the last card went to; null before the first move of a game.
        /// </summary>
        public int? last_move;
        public int step_no;
        public int game_id;
        public int? rematch_ratio;
        public int table_no;
        public string table_asset_id;
        public int stake;
        public int? player_bet;
        public bool is_bets_enabled;
        public int opponent_type;
        public int game_served;

        private int _pot;
        public int pot
        {
            get { return _pot; }
            set
            {
                PreviousPot = latestPot;
                latestPot = _pot = value;
                if (value != 0)
                {
                    lastNoneEmptyPot = value;
                }
            }
        }

        /// <summary>
        /// Kept when the pot is emptied at the end of a game, so the chips won can still be shown.
        /// </summary>
        public int lastNoneEmptyPot { get; private set; }

        public bool IsYourMove()
        {
            return is_your_move == true;
        }

        /// <summary>
        /// After the opponent's move it is the local player's turn, so the last card went to the
        /// opponent's hand.
        /// </summary>
        public bool IsThisLastHandOpponentSelected(int hand)
        {
            return last_move == hand && is_your_move == true;
        }

        public bool IsThisLastHandLocalPlayerSelected(int hand)
        {
            return last_move == hand && is_your_move == false;
        }

        public int OpponentType()
        {
            return opponent_type;
        }

        public int GameServed()
        {
            return game_served;
        }
    }
}
