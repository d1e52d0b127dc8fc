// Replacement for BestHTTP: the connection type named by the delegate in src/BestHTTP/ConnectionBase.cs.
// Connections are left to System.Net.Http, so it has no members.
namespace BestHTTP
{
	internal abstract class ConnectionBase
	{
	}
}
