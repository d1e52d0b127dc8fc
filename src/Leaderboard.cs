using System;

/// <summary>
/// One page of the leaderboard.
/// </summary>
[Serializable]
public class Leaderboard : IsPrintable
{
    public LeaderboardPlayer[] players;
}

[Serializable]
public class LeaderboardPlayer
{
    /// <summary>
    /// 1-based rank on the page.
    /// </summary>
    public int position;
    public int chips;
    public Player player;
}
