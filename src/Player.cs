using System;

/// <summary>
/// A player as the server sends it: the local player, an opponent, a gift sender or a leaderboard
/// entry.
/// </summary>
[Serializable]
public class Player
{
    public int id;
    public string name;
    public string first_name;
    public string last_name;
    public string picture_url;
    public string facebook_uid;
    public int chips;
    public int games_won;
    public int games_lost;
    public int fiveo_won;
    public int fiveo_lost;
    public int? position;
    public int gifts_count;
    public int credits_paid;
    public int payments_count;
    public Level level;
    public Mission mission;

    public string SmallPictureURL
    {
        get { return picture_url; }
    }

    public int GamesPlayed()
    {
        return games_won + games_lost;
    }
}
