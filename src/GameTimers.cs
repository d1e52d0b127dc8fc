using System;

/// <summary>
/// Timers of a game-on state in seconds, counted from started_at.
/// </summary>
[Serializable]
public class GameTimers
{
    /// <summary>
    /// Seconds without a new game state after which the client asks for it.
    /// </summary>
    public const float PeriodicalStateCheckDuration = 30f;

    public DateTime? started_at;
    public float? alarm;
    public float player;
    public float? reload;
    public float ui;
}
