/// <summary>
/// Results of a connection attempt to a social network
/// </summary>
public enum SocialConnectionResult
{
	/// <summary>
	/// Cancel is 0, so an unassigned result reads as Cancel, not Error.
	/// </summary>
	Cancel,
	Error,
	Success
}
