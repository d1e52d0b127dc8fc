// Replacement for BestHTTP: the static set-up and logger settings the game touches; requests go
// through one shared System.Net.Http client.
using System;
using System.Net.Http;
using System.Threading;

namespace BestHTTP
{
	public static class HTTPManager
	{
		static HttpClient client;

		/// <summary>Has no effect here: TLS is left to the platform.</summary>
		public static bool UseAlternateSSLDefaultValue { get; set; }

		public static BestHTTP.Logger.ILogger Logger { get; set; } = new BestHTTP.Logger.DefaultLogger();

		public static void Setup()
		{
			_ = Client;
		}

		internal static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(20);

		internal static HttpClient Client
		{
			get
			{
				if (client == null)
				{
					var handler = new SocketsHttpHandler { ConnectTimeout = ConnectTimeout, UseCookies = false };
					Interlocked.CompareExchange(ref client, new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan }, null);
				}
				return client;
			}
		}
	}
}

namespace BestHTTP.Logger
{
	public enum Loglevels { All, Information, Warning, Error, Exception, None }

	public interface ILogger
	{
		Loglevels Level { get; set; }
	}

	public class DefaultLogger : ILogger
	{
		public Loglevels Level { get; set; } = Loglevels.Error;
	}
}
