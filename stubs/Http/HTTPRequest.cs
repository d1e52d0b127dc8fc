// Replacement for BestHTTP: an HTTP request sent with System.Net.Http on a background task. The
// callback runs once on the engine's main thread (UnityEngine.EngineLoop.Post) with the final State.
// Form fields go out as application/x-www-form-urlencoded for methods other than GET/HEAD.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
	public class HTTPRequest
	{
		readonly int generation = EngineLoop.Generation;   // a run ended by EngineLoop.Reset gets no callback

		readonly OnRequestFinishedDelegate callback;
		readonly bool isKeepAlive;
		readonly Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		CancellationTokenSource cts;
		volatile bool aborted;
		bool done;

		public HTTPRequest(Uri uri, OnRequestFinishedDelegate callback) : this(uri, HTTPMethods.Get, true, callback) { }

		public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback) : this(uri, methodType, true, callback) { }

		public HTTPRequest(Uri uri, HTTPMethods methodType, bool isKeepAlive, OnRequestFinishedDelegate callback)
		{
			Uri = uri;
			MethodType = methodType;
			this.isKeepAlive = isKeepAlive;
			this.callback = callback;
		}

		public Uri Uri { get; }
		public HTTPMethods MethodType { get; set; }
		public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
		/// <summary>Has no effect here: there is no local response cache.</summary>
		public bool DisableCache { get; set; }
		public HTTPRequestStates State { get; private set; } = HTTPRequestStates.Initial;
		public Exception Exception { get; private set; }
		public HTTPResponse Response { get; private set; }

		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));

		public void AddHeader(string name, string value)
		{
			if (!headers.TryGetValue(name, out var values))
				headers[name] = values = new List<string>();
			values.Add(value);
		}

		public void SetHeader(string name, string value) => headers[name] = new List<string> { value };

		public void RemoveHeader(string name) => headers.Remove(name);

		public string DumpHeaders()
		{
			var sb = new StringBuilder();
			foreach (var h in headers)
				sb.Append(h.Key).Append(": ").Append(string.Join(", ", h.Value)).Append("\r\n");
			return sb.ToString();
		}

		public HTTPRequest Send()
		{
			if (State != HTTPRequestStates.Initial)
				return this;
			State = HTTPRequestStates.Queued;
			cts = new CancellationTokenSource();
			var message = BuildMessage();
			var timeout = Timeout;
			Task.Run(() => Run(message, timeout));
			return this;
		}

		public void Abort()
		{
			if (done || aborted)
				return;
			aborted = true;
			var wasSent = State != HTTPRequestStates.Initial;
			State = HTTPRequestStates.Aborted;
			cts?.Cancel();
			if (!wasSent)
				done = true;
		}

		HttpRequestMessage BuildMessage()
		{
			var method = MethodType switch
			{
				HTTPMethods.Head => HttpMethod.Head,
				HTTPMethods.Post => HttpMethod.Post,
				HTTPMethods.Put => HttpMethod.Put,
				HTTPMethods.Delete => HttpMethod.Delete,
				HTTPMethods.Patch => HttpMethod.Patch,
				_ => HttpMethod.Get,
			};
			var message = new HttpRequestMessage(method, Uri);
			if (fields.Count > 0 && method != HttpMethod.Get && method != HttpMethod.Head)
				message.Content = new FormUrlEncodedContent(fields);
			foreach (var h in headers)
			{
				// The form's own content type stays; other content headers go on the body when there is one.
				if (message.Headers.TryAddWithoutValidation(h.Key, h.Value) || message.Content == null)
					continue;
				if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
					message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			if (!isKeepAlive)
				message.Headers.ConnectionClose = true;
			return message;
		}

		async Task Run(HttpRequestMessage message, TimeSpan timeout)
		{
			if (!aborted)
				State = HTTPRequestStates.Processing;
			var state = HTTPRequestStates.Finished;
			HTTPResponse response = null;
			Exception error = null;
			try
			{
				if (timeout > TimeSpan.Zero)
					cts.CancelAfter(timeout);
				using var reply = await HTTPManager.Client.SendAsync(message, cts.Token);
				var data = await reply.Content.ReadAsByteArrayAsync(cts.Token);
				var replyHeaders = new Dictionary<string, List<string>>();
				foreach (var h in reply.Headers.Concat(reply.Content.Headers))
				{
					var name = h.Key.ToLowerInvariant();
					if (!replyHeaders.TryGetValue(name, out var values))
						replyHeaders[name] = values = new List<string>();
					values.AddRange(h.Value);
				}
				response = new HTTPResponse((int)reply.StatusCode, data, replyHeaders);
			}
			catch (Exception e)
			{
				if (aborted)
					state = HTTPRequestStates.Aborted;
				else if (cts.IsCancellationRequested)
					state = HTTPRequestStates.TimedOut;
				else if (IsConnectTimeout(e))
					state = HTTPRequestStates.ConnectionTimedOut;
				else
				{
					state = HTTPRequestStates.Error;
					error = e;
				}
			}
			finally
			{
				message.Dispose();
			}
			EngineLoop.Post(() => { if (generation == EngineLoop.Generation) Finish(state, response, error); });
		}

		/// <summary>
		/// Connection timeouts here come only from the 20-second connect limit of the shared client
		/// (HTTPManager.ConnectTimeout), so every request gets the same one; in BestHTTP each
		/// request sets its own through HTTPRequest.ConnectTimeout, which this stub does not have.
		/// </summary>
		static bool IsConnectTimeout(Exception e)
		{
			for (; e != null; e = e.InnerException)
				if (e is TimeoutException || e is SocketException s && s.SocketErrorCode == SocketError.TimedOut)
					return true;
			return false;
		}

		void Finish(HTTPRequestStates state, HTTPResponse response, Exception error)
		{
			if (done)
				return;
			done = true;
			State = aborted ? HTTPRequestStates.Aborted : state;
			Response = response;
			Exception = error;
			callback?.Invoke(this, response);
		}
	}
}
