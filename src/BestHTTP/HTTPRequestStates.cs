namespace BestHTTP
{
	/// <summary>
	/// States of the request.
	/// </summary>
	public enum HTTPRequestStates
	{
		/// <summary>
		/// The request is in its initial state.
		/// </summary>
		Initial,

		/// <summary>
		/// The request is queued for processing.
		/// </summary>
		Queued,

		/// <summary>
		/// The connection is being processed.
		/// </summary>
		Processing,

		/// <summary>
		/// Finished processing the request.
		/// </summary>
		Finished,

		/// <summary>
		/// An error occurred while processing the request. The Error property will be set with the details. Or an exception is caught and can be read from the Exception property.
		/// </summary>
		Error,

		/// <summary>
		/// The request aborted. The Response property may contain partial or complete response sent by the server.
		/// </summary>
		Aborted,

		/// <summary>
		/// The request did not reach the end in time.
		/// </summary>
		ConnectionTimedOut,

		/// <summary>
		/// The request did not finish in the given time.
		/// </summary>
		TimedOut
	}
}
