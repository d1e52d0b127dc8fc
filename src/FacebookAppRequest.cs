/// <summary>
/// Facebook app request texts
/// </summary>
public class FacebookAppRequest
{
    /// <summary>
    /// Stays null when the data has no gift entry.
    /// </summary>
    public FacebookAppRequestGift gift;
}
