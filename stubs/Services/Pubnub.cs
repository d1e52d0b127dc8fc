// Replacement for the PubNub live-message client: the subscribe key is the base URL of the game-server
// stand-in, and a background task long-polls GET {key}/subscribe?channel=..&since=.. (reply
// {"since": n, "messages": ["<payload>", ...]}); callbacks run on the main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace PubNubMessaging.Core
{
    public class LoggingMethod
    {
        public enum Level { Off, Error, Warning, Info, Verbose }
    }

    public class PubnubClientError
    {
        public int StatusCode { get; }
        public string Description { get; }

        public PubnubClientError(int statusCode, string description)
        {
            StatusCode = statusCode;
            Description = description;
        }
    }

    public interface IJsonPluggableLibrary
    {
        bool IsArrayCompatible(string jsonString);
        bool IsDictionaryCompatible(string jsonString);
        string SerializeToJsonString(object objectToSerialize);
        List<object> DeserializeToListOfObject(string jsonString);
        object DeserializeToObject(string jsonString);
        Dictionary<string, object> DeserializeToDictionaryOfObject(string jsonString);
    }

    public class PubnubCryptoBase
    {
        public static string ConvertHexToUnicodeChars(string value)
        {
            return Regex.Replace(value, @"\\u([0-9a-fA-F]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }
    }

    internal enum CurrentRequestType { Subscribe }

    internal class RequestState<T>
    {
        public string Channel;
        public PubnubChannelCallback<T> Callbacks;
        public readonly CancellationTokenSource Stop = new CancellationTokenSource();
    }

    public class Pubnub
    {
        private static readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private static readonly TimeSpan pollTimeout = TimeSpan.FromSeconds(20);
        private static readonly TimeSpan retryDelay = TimeSpan.FromSeconds(1);

        private readonly string baseUrl;
        private readonly Dictionary<string, CancellationTokenSource> running = new Dictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Set but never read in this stub, so it changes no logging, unlike the PubNub client.
        /// </summary>
        public LoggingMethod.Level PubnubLogLevel { get; set; }

        /// <summary>
        /// Only the subscribe key is used: unlike the PubNub client, no cipher key decrypts
        /// messages and the SSL flag is ignored.
        /// </summary>
        public Pubnub(string publishKey, string subscribeKey, string secretKey, string cipherKey, bool sslOn)
        {
            baseUrl = (subscribeKey ?? string.Empty).TrimEnd('/');
        }

        public void Subscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<PubnubClientError> errorCallback)
        {
            var state = new RequestState<T>
            {
                Channel = channel,
                Callbacks = new PubnubChannelCallback<T> { Callback = userCallback, ConnectCallback = connectCallback, ErrorCallback = errorCallback }
            };
            lock (running)
            {
                Stop(channel);
                running[channel] = state.Stop;
            }
            Task.Run(() => Listen(state));
        }

        public void Unsubscribe<T>(string channel, Action<T> userCallback, Action<T> connectCallback, Action<T> disconnectCallback, Action<PubnubClientError> errorCallback)
        {
            lock (running)
            {
                Stop(channel);
            }
            string message = JsonConvert.SerializeObject(new object[] { 1, "Unsubscribed", channel });
            EngineLoop.Post(() =>
            {
                if (!IsGone(disconnectCallback))
                {
                    disconnectCallback?.Invoke(As<T>(message));
                }
            });
        }

        public void EndPendingRequests()
        {
            lock (running)
            {
                foreach (var stop in running.Values)
                {
                    stop.Cancel();
                }
                running.Clear();
            }
        }

        private void Stop(string channel)
        {
            if (running.TryGetValue(channel, out var stop))
            {
                stop.Cancel();
                running.Remove(channel);
            }
        }

        private async Task Listen<T>(RequestState<T> state)
        {
            CancellationToken stopped = state.Stop.Token;
            long since = 0;
            bool connected = false;
            // A subscriber destroyed meanwhile polls no more: its next poll would tell the server it read what it dropped.
            while (!stopped.IsCancellationRequested && !IsGone(state.Callbacks.Callback))
            {
                try
                {
                    string url = baseUrl + "/subscribe?channel=" + Uri.EscapeDataString(state.Channel) + "&since=" + since;
                    using var timeout = CancellationTokenSource.CreateLinkedTokenSource(stopped);
                    timeout.CancelAfter(pollTimeout);
                    using var response = await http.GetAsync(url, timeout.Token);
                    string body = await response.Content.ReadAsStringAsync(timeout.Token);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new PollFailure((int)response.StatusCode, "Server answered " + (int)response.StatusCode + ": " + body);
                    }
                    JObject reply = JObject.Parse(body);
                    since = reply.Value<long>("since");
                    var messages = new List<string>();
                    if (reply["messages"] is JArray items)
                    {
                        foreach (var item in items)
                        {
                            messages.Add(item.Type == JTokenType.String ? (string)item : item.ToString(Formatting.None));
                        }
                    }
                    bool connecting = !connected;
                    connected = true;
                    Post(state, () =>
                    {
                        if (connecting)
                        {
                            string connect = JsonConvert.SerializeObject(new object[] { 1, "Connected", state.Channel });
                            state.Callbacks.ConnectCallback?.Invoke(As<T>(connect));
                        }
                        foreach (string payload in messages)
                        {
                            // The timetoken has 17 digits, so it is never read as the payload.
                            string timetoken = (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 10000).ToString();
                            // Each message gets the local time at delivery as its timetoken,
                            // whereas the PubNub service stamps the time it received the publish.
                            string message = JsonConvert.SerializeObject(new[] { payload, timetoken, state.Channel });
                            state.Callbacks.Callback?.Invoke(As<T>(message));
                        }
                    });
                }
                catch (OperationCanceledException) when (stopped.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception e)
                {
                    var error = e is PollFailure failure
                        ? new PubnubClientError(failure.StatusCode, failure.Message)
                        : new PubnubClientError(0, "Subscribe to " + baseUrl + " failed: " + e.Message);
                    Post(state, () => state.Callbacks.ErrorCallback?.Invoke(error));
                    try
                    {
                        await Task.Delay(retryDelay, stopped);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            }
        }

        // Runs on the main thread unless the subscription was stopped; a subscriber whose engine
        // object was destroyed (e.g. a reset between scenes) ends the subscription.
        private void Post<T>(RequestState<T> state, Action action)
        {
            EngineLoop.Post(() =>
            {
                if (state.Stop.IsCancellationRequested)
                {
                    return;
                }
                if (IsGone(state.Callbacks.Callback))
                {
                    lock (running)
                    {
                        if (running.TryGetValue(state.Channel, out var stop) && stop == state.Stop)
                        {
                            Stop(state.Channel);
                        }
                    }
                    state.Stop.Cancel();
                    return;
                }
                action();
            });
        }

        private static bool IsGone(Delegate callback)
        {
            return callback != null && callback.Target is UnityEngine.Object owner && owner == null;
        }

        private static T As<T>(string json)
        {
            return typeof(T) == typeof(string) ? (T)(object)json : JsonConvert.DeserializeObject<T>(json);
        }

        private sealed class PollFailure : Exception
        {
            public int StatusCode { get; }

            public PollFailure(int statusCode, string message) : base(message)
            {
                StatusCode = statusCode;
            }
        }
    }
}
