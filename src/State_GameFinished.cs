using System;
using System.Collections.Generic;

[Serializable]
public class State_GameFinished : GameBoardMessage
{
    /// <summary>
    /// Indexes of the hands the local player won.
    /// </summary>
    public int[] winning_stacks;
    public Betting bets;
    public bool is_winner;
    public bool is_forfeit;
    public bool opponent_present;
    public int? suggested_rematch_ratio;
    public Dictionary<int, RematchData> rematch_ratios;
}
