using System;

/// <summary>
/// The betting round of a game; the raise amounts are the choices offered to the player.
/// </summary>
[Serializable]
public class Betting
{
    public bool? is_your_bet;
    /// <summary>
    /// The last move made, e.g. "call", "raise" or "fold".
    /// </summary>
    public string last_action;
    public int? last_bet;
    public int? call_amount;
    public int[] raise_amounts;
}
