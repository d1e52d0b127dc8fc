using System;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

/// <summary>
/// Frequency settings for ad display events
/// </summary>
public class Frequency
{
    /// <summary>
    /// Plain int fields, so any event left unset in the data reads as 0.
    /// </summary>
    public int game_finished;
    public int table_selected;
    public int purchase_cancelled;
    public int to_lobby;
}
