using System;

/// <summary>
/// Facebook friends who play the game, as the server lists them.
/// </summary>
[Serializable]
public class FunShuiFriends : IsPrintable
{
    public FunShuiFriend[] friends;
}

/// <summary>
/// A playing friend; no_gifts_until blocks gifting that friend until the given time.
/// </summary>
[Serializable]
public class FunShuiFriend : ISearchableListItem
{
    public Player player;
    public DateTime? no_gifts_until;

    public string SortKey
    {
        get { return player != null ? player.name : null; }
        set { }
    }

    public string TextKey
    {
        get { return player != null ? player.name : null; }
        set { }
    }

    public string[] Texts
    {
        get { return new string[] { TextKey }; }
        set { }
    }

    private bool[] selected = new bool[1];
    public bool[] Selected
    {
        get { return selected; }
        set
        {
            if (value == null || value.Length < 1)
            {
                return;
            }
            selected[0] = value[0];
        }
    }

    public string[] imageURLS
    {
        get { return new string[] { player != null ? player.picture_url : null }; }
        set { }
    }

    public bool[] ButtonOn { get; set; }

    public int[] InactiveItems { get; set; }
}
