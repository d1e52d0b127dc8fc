using System;
using PubNubMessaging.Core;

#if NETFX_CORE
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Windows.Networking;
using Windows.System.Threading;
#endif
#if SILVERLIGHT
using System.Net.Sockets;
#endif

namespace PubNubMessaging.Core
{
    internal static class EventExtensions
    {
		public static void Raise<T>(this EventHandler<T> handler, object sender, T args)
			where T : EventArgs
		{
			if (handler != null)
			{
				handler(sender, args);
			}
		}
    }

	internal class CustomEventArgs<T>:EventArgs
	{
		internal string Message;
		internal RequestState<T> PubnubRequestState;
		internal bool IsError = false;
		internal bool IsTimeout = false;
		internal CurrentRequestType CurrRequestType;
	}
}
