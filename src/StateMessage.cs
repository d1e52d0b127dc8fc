using System;
using Gamecore;

/// <summary>
/// A server message that moves the client to a new state; state_no orders the states.
/// </summary>
[Serializable]
public class StateMessage : ServiceClientMessage
{
    public int state_no;
    public bool consecutiveDuplicateStateAllowed;
}

/// <summary>
/// A state that carries the table's board and the opponent.
/// </summary>
[Serializable]
public class GameBoardMessage : StateMessage
{
    public Board board;
    public Player opponent;
}
