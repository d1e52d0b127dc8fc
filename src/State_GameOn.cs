using System;

[Serializable]
public class State_GameOn : GameBoardMessage
{
    public Betting bets;
    public GameTimers game_timers;
    public bool? is_your_action;

    /// <summary>
    /// The last game-on of a game has no card left to deal; GameFinished follows it.
    /// </summary>
    public bool IsThisTheLastGameOn()
    {
        return board != null && board.next_card == null;
    }
}
