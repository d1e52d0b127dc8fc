namespace BestHTTP
{
	/// <summary>
	/// 5.2 Request Method
	/// </summary>
	public enum HTTPMethods : byte { Get, Head, Post, Put, Delete, Patch }
}
