namespace BestHTTP
{
	/// <summary>
	/// Provides a basic infrastructure for all protocols.
	/// </summary>
	public interface IProtocol
	{
		/// <summary>
		/// Returns true if this protocol is closed and don't wan't to process any more requests.
		/// </summary>
		bool IsClosed { get; }

		/// <summary>
		/// Processes the protocol's pending events. The interface fixes no order relative to
		/// IsClosed.
		/// </summary>
		void HandleEvents();
	}
}
