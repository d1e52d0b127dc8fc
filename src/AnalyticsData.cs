/// <summary>
/// Analytics server parameters
/// </summary>
public class AnalyticsData
{
    /// <summary>
    /// Null until assigned; nothing here supplies a default address.
    /// </summary>
    public string url;
}
