namespace BestHTTP
{
	/// <summary>
	/// Connection States
	/// </summary>
	internal enum HTTPConnectionStates
	{
		/// <summary>
	    /// The connection is initialized, but not connected.
		/// </summary>
		Initial,

		/// <summary>
		/// Working on a request.
		/// </summary>
		Processing,

		/// <summary>
		/// We are redirected to another location. The responsibility of this Connection is done.
		/// </summary>
		Redirected,

		/// <summary>
		/// The protocol has been switched, there is a new owner of the connection.
		/// </summary>
		Upgraded,

		/// <summary>
		/// The request processing happened on a protocol that supports pipelining, and we are waiting to the underlying protocol to shutdown.
		/// </summary>
		WaitForProtocolShutdown,

		/// <summary>
		/// The connection will be closed after recycling.
		/// </summary>
		WaitForRecycle,

		/// <summary>
		/// This connection is free to use.
		/// </summary>
		Free,

		/// <summary>
		/// A request is aborted, and the OnConnectionClosed will clean up this instance.
		/// </summary>
		AbortRequested,

		/// <summary>
		/// The HTTPConnection is kept alive too much, and we are closing it.
		/// </summary>
		TimedOut,

		/// <summary>
		/// The Connection closed mannualy
		/// </summary>
		Closed
	}
	/// <summary>
	/// Called after a HTTPConnection recycled.
	/// </summary>
	internal delegate void HTTPConnectionRecycledDelegate(ConnectionBase conn);
}
