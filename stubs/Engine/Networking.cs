// Stand-in for the engine's WWW: real downloads over HTTP (or file://) on a background task.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        volatile float received;
        byte[] data = new byte[0];
        string err;
        Dictionary<string, string> headers = new Dictionary<string, string>();
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, postData, headers, null) { }

        WWW(string url, byte[] postData, Dictionary<string, string> requestHeaders, string cacheKey)
        {
            this.url = url;
            if (cacheKey != null && Caching.entries.TryGetValue(cacheKey, out var cached)) { data = cached; done = true; return; }
            Task.Run(() => Download(postData, requestHeaders, cacheKey));
        }

        /// <summary>
        /// The crc argument is ignored here, so a cached or downloaded bundle is never checked;
        /// Unity compares a non-zero crc with the downloaded content and reports an error when they
        /// differ.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url, null, null, url + hash); }

        public static string EscapeURL(string s) { return WebUtility.UrlEncode(s); }

        public string url { get; }
        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        public float progress { get { return done ? 1f : received; } }
        public string error { get { return done ? err : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public string text { get { return done ? new StreamReader(new MemoryStream(data)).ReadToEnd() : ""; } }
        public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }

        /// <summary>
        /// Data that is not a PNG or JPEG leaves this a plain 8x8 texture with no image, because
        /// LoadImage returns false and the result is not checked; Unity gives a small red
        /// question-mark image instead.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (!done) return null;
                var t = new Texture2D(8, 8);
                t.LoadImage(data);
                return t;
            }
        }

        public void LoadImageIntoTexture(Texture2D tex) { if (done) tex.LoadImage(data); }

        public AssetBundle assetBundle { get { return done && err == null ? bundle ?? (bundle = AssetBundle.LoadFromMemory(data)) : null; } }

        public void Dispose() { if (!done) cancel.Cancel(); }

        async Task Download(byte[] postData, Dictionary<string, string> requestHeaders, string cacheKey)
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) data = File.ReadAllBytes(new Uri(url).LocalPath);
                else await Fetch(postData, requestHeaders);
                if (err == null && cacheKey != null) Caching.entries[cacheKey] = data;
            }
            catch (OperationCanceledException) { err = "Request aborted"; }
            catch (Exception e) { err = (e.InnerException ?? e).Message; }
            finally { done = true; }
        }

        async Task Fetch(byte[] postData, Dictionary<string, string> requestHeaders)
        {
            var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
            if (postData != null)
            {
                request.Content = new ByteArrayContent(postData);
                request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
            }
            if (requestHeaders != null)
                foreach (var h in requestHeaders)
                {
                    if (!h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    else if (request.Content != null) { request.Content.Headers.Remove(h.Key); request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                }
            using (var response = await Networking.Http.Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
            {
                var found = new Dictionary<string, string> { { "STATUS", "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase } };
                foreach (var h in response.Headers) found[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                foreach (var h in response.Content.Headers) found[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                headers = found;
                long? length = response.Content.Headers.ContentLength;
                var buffer = new MemoryStream();
                using (var stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                {
                    var chunk = new byte[81920];
                    int n;
                    while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                    {
                        buffer.Write(chunk, 0, n);
                        if (length > 0) received = Math.Min(0.99f, (float)buffer.Length / length.Value);
                    }
                }
                data = buffer.ToArray();
                if (!response.IsSuccessStatusCode) err = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
        }
    }
}

namespace UnityEngine.Networking
{
    internal static class Http
    {
        internal static readonly HttpClient Client = new HttpClient();
    }
}
