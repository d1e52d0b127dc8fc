// Stand-in for the Facebook sign-in SDK: logging in gives a local user whose token is made on this
// machine; every callback runs later on the main thread. Friends come from FacebookStandIn.Friends.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IAccessTokenRefreshResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppLinkResult : IResult { string Url { get; } }

    public interface IAppRequestResult : IResult
    {
        string RequestID { get; }
        IEnumerable<string> To { get; }
    }

    internal sealed class Result : ILoginResult, IAccessTokenRefreshResult, IGraphResult, IAppLinkResult, IAppRequestResult
    {
        public string Error { get; init; }
        public bool Cancelled { get; init; }
        public string RawResult { get; init; }
        public string Url { get; init; }
        public string RequestID { get; init; }
        public IEnumerable<string> To { get; init; }

        public static Result NotLoggedIn() => new Result { Error = "Not logged in" };
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; }
        public string UserId { get; }
        public DateTime ExpirationTime { get; }

        internal AccessToken(string userId)
        {
            UserId = userId;
            // The token names its user before the dot, so the game-server stand-in knows who it is.
            TokenString = userId + "." + LocalIds.Random(32);
            ExpirationTime = DateTime.Now.AddDays(60);
        }
    }

    public static class FacebookSettings
    {
        public static string AppId => "YOUR_FACEBOOK_APP_ID";
    }

    public static class FacebookStandIn
    {
        /// <summary>Stand-in only: the friends the Graph friends call answers with (empty by default).</summary>
        public static readonly List<(string Id, string Name)> Friends = new List<(string Id, string Name)>();
    }

    public static class Utilities
    {
        public static string ToCommaSeparateList(IEnumerable<string> list)
        {
            return list == null ? string.Empty : string.Join(",", list);
        }
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn => AccessToken.CurrentAccessToken != null;

        /// <summary>
        /// onHideUnity is never called in this stub, whereas the Facebook SDK calls it when its UI
        /// covers or uncovers the game.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            EngineLoop.Post(() =>
            {
                IsInitialized = true;
                onInitComplete?.Invoke();
            });
        }

        /// <summary>
        /// Empty here; the Facebook SDK logs an app-activation event.
        /// </summary>
        public static void ActivateApp() { }

        public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback)
        {
            EngineLoop.Post(() => callback?.Invoke(new Result { RawResult = "{\"url\":\"\"}", Url = string.Empty }));
        }

        /// <summary>
        /// No login dialog appears and nothing can be cancelled: each login succeeds with every
        /// asked permission granted, unlike the Facebook SDK.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            string[] granted = permissions?.ToArray() ?? new string[0];
            EngineLoop.Post(() =>
            {
                var token = new AccessToken(LocalIds.StableDigits("facebook-user", 15));
                AccessToken.CurrentAccessToken = token;
                callback?.Invoke(new Result { RawResult = TokenJson(token, granted) });
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        /// <summary>
        /// Unlike the Facebook SDK, which sends any Graph request, this stub answers only the two
        /// friends paths and ignores the method.
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            EngineLoop.Post(() =>
            {
                if (!IsLoggedIn)
                {
                    callback?.Invoke(Result.NotLoggedIn());
                    return;
                }
                string path = query.Split('?')[0].Trim('/');
                if (path != "me/invitable_friends" && path != "me/friends")
                {
                    callback?.Invoke(new Result { Error = "Unsupported Graph path: " + path });
                    return;
                }
                var data = FacebookStandIn.Friends.Select(f => new { id = f.Id, name = f.Name }).ToArray();
                string raw = JsonConvert.SerializeObject(new { data, summary = new { total_count = data.Length } });
                callback?.Invoke(new Result { RawResult = raw });
            });
        }

        /// <summary>
        /// Unlike the Facebook SDK, no request dialog appears: message, filters and limits are
        /// ignored and every given id counts as a recipient.
        /// </summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            var ids = to != null ? new List<string>(to) : new List<string>();
            EngineLoop.Post(() =>
            {
                if (!IsLoggedIn)
                {
                    callback?.Invoke(Result.NotLoggedIn());
                    return;
                }
                string requestId = LocalIds.RandomDigits(15);
                string raw = JsonConvert.SerializeObject(new { request = requestId, to = ids });
                callback?.Invoke(new Result { RawResult = raw, RequestID = requestId, To = ids });
            });
        }

        /// <summary>
        /// Empty here; the Facebook SDK logs a purchase event.
        /// </summary>
        public static void LogPurchase(float logPurchase, string currency = null, Dictionary<string, object> parameters = null) { }

        public static class Mobile
        {
            public static void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
            {
                EngineLoop.Post(() =>
                {
                    var current = AccessToken.CurrentAccessToken;
                    if (current == null)
                    {
                        callback?.Invoke(Result.NotLoggedIn());
                        return;
                    }
                    var token = new AccessToken(current.UserId);
                    AccessToken.CurrentAccessToken = token;
                    callback?.Invoke(new Result { RawResult = TokenJson(token, null) });
                });
            }
        }

        private static string TokenJson(AccessToken token, string[] permissions)
        {
            return JsonConvert.SerializeObject(new
            {
                access_token = token.TokenString,
                user_id = token.UserId,
                expiration_timestamp = new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds(),
                granted_permissions = permissions
            });
        }
    }
}
