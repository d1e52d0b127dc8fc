using System;

/// <summary>
/// Bonuses the player can still receive.
/// </summary>
[Serializable]
public class Bonus
{
    public BonusSms sms;
}

[Serializable]
public class BonusSms
{
    public int bonus_chips;
    public int bonuses_received;
    public int bonuses_left;
}
