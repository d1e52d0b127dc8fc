namespace BestHTTP.Authentication
{
	/// <summary>
	/// Enumeration of all Authentication types.
	/// </summary>
	public enum AuthenticationTypes
	{
		/// <summary>
		/// Unknown is 0, so an unset type is neither Basic nor Digest.
		/// </summary>
		Unknown,
		Basic,
		Digest
	}
}
