/*
 * Two state messages with no logic: one carries an opponent and an optional time, the other is
 * empty.
 */
using System;

[Serializable]
public class State_Wait : StateMessage
{
    public Player opponent;
    public DateTime? recouple_at;
}

[Serializable]
public class State_WaitCancelled : StateMessage
{
}
