/// <summary>
/// The data sent with a Facebook invite request.
/// </summary>
public class InviteFriends
{
}
