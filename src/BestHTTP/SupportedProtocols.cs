namespace BestHTTP
{
	/// <summary>
	/// Supported protocols.
	/// </summary>
	public enum SupportedProtocols
	{
		/// <summary>
		/// Unknown is 0, so a default value names no protocol. HTTP follows as 1.
		/// </summary>
		Unknown = 0,
		HTTP,
	};
}
