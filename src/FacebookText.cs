/// <summary>
/// Social text to be shared in social
/// </summary>
public class FacebookText
{
    /// <summary>
    /// Both members stay null when the data omits them.
    /// </summary>
    public FacebookAppRequest app_requests;
    public FacebookAppRequestShare share;
}
