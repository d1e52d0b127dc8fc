using System;

/// <summary>
/// The weekly contest shown in the lobby, with the winner of the last one.
/// </summary>
[Serializable]
public class Contest
{
    public DateTime ends_at;
    public Player last_winner;
    public int last_winner_chips;
}
