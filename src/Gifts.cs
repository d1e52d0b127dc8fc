using System;

/// <summary>
/// Gifts waiting for the player: from friends and from the game's admins.
/// </summary>
[Serializable]
public class Gifts : IsPrintable
{
    public Gift[] gifts;
    public AdminGift[] admin_gifts;
}

/// <summary>
/// A gift of chips from another player. A list row shows the sender and the chips, with a collect
/// button and a gift-back button.
/// </summary>
[Serializable]
public class Gift : ISearchableListItem
{
    public int bonus_id;
    public int chips;
    public Player from;
    public DateTime? no_gifts_until;
    public bool isCollected;
    public bool wasGiftedBack;

    public string SortKey
    {
        get { return from != null ? from.name : null; }
        set { }
    }

    public string TextKey
    {
        get { return from != null ? from.name : null; }
        set { }
    }

    public string[] Texts
    {
        get { return new string[] { TextKey, chips.ToString("N0") }; }
        set { }
    }

    public bool[] Selected { get; set; }

    public virtual string[] imageURLS
    {
        get { return new string[] { from != null ? from.picture_url : null }; }
        set { }
    }

    public virtual bool[] ButtonOn
    {
        get { return new bool[] { !isCollected, !wasGiftedBack }; }
        set { }
    }

    public int[] InactiveItems { get; set; }
}

/// <summary>
/// A gift from the game itself: shown with the bundled admin image and never gifted back.
/// </summary>
[Serializable]
public class AdminGift : Gift
{
    public override string[] imageURLS
    {
        get { return new string[] { "Local://AdminImage" }; }
        set { }
    }

    public override bool[] ButtonOn
    {
        get { return new bool[] { !isCollected, false }; }
        set { }
    }
}
