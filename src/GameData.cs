/// <summary>
/// Game timing parameters
/// </summary>
public class GameData
{
    public int request_timeout; //! timeout in seconds for requests to game status server
    public int action_retry_timeout; //! timeout in seconds to retry requesting action were rejected
    /// <summary>
    /// Ints, so timeouts are whole units only; an unset field reads as 0.
    /// </summary>
    public int auto_move_timeout; //! timeout to make a auto move after opponent move in mp game
}
