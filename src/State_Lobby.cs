using System;
using GamecoreFriendsSTR;

[Serializable]
public class State_Lobby : StateMessage
{
    public DateTime? refill_at;
    /// <summary>
    /// Seconds between two refills.
    /// </summary>
    public int refill_wait_period;
    public Contest contest;
    public Tables tables;
}
