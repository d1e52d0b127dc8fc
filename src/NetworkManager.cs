/*
 * Sends the game's HTTP API calls and turns their replies and failures into response codes that
 * drive retries, popups, session resets and periodic refreshes. Callers queue a request by type;
 * the private Request overload refreshes timeouts from the server configuration, and
 * AddRequestToCollection builds an ActiveRequest with URL and headers and stores it as the only
 * live request for its type. Each frame Update calls WWWRequestor, which sends due requests
 * through DoHttpRequest; its BestHTTP callback routes the reply through ProcessResponse or
 * ProcessErrorResponse and, once the request succeeds or runs out of tries, finalises it in
 * HandleResponseCode. Update also runs two countdowns that fire KeepAlive and GameState requests,
 * and every queued or finished request restarts them. Texture helpers fill UI images from the
 * image cache or a download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// Retry counts handed to each RequestDefinition below: most endpoints get the default, logout
    /// and debug calls get none, and the two store calls get the larger count.
    /// </summary>
    private const int DEFAULT_RETRIES_ALLOWED = 1;
    private const int NO_RETRIES_ALLOWED = 0;
    private const int STORE_RETRIES = 3;
    /// <summary>
    /// Capacity passed to the queue that holds recent error responses for LatestErrorResponseLogs.
    /// </summary>
    private const int ERROR_LOGS_LIMIT = 10;
    /// <summary>
    /// Seconds the app may stay paused before resuming forces a logout and a full game reset
    /// instead of a state refresh.
    /// </summary>
    private const double TIME_UNTIL_RESET_GAME_AFTER_PAUSE = 60d; // 60 sec; 1 min

    /// <summary>
    /// Set by the first Awake; any later NetworkManager removes itself, so GetInstance and
    /// ConvertApiTimeToClientTime read this one object.
    /// </summary>
    static NetworkManager instance = null;

    // Should be in ApiData
    static bool _isLoggedIn = false;

    /// <summary>
    /// Raised by ProcessErrorResponse and ProcessAbortedResponse with the type of a request that
    /// ended in a non-Good code.
    /// </summary>
    public delegate void OnRequestFailed(NetworkRequest request);
    /// <summary>
    /// Raised by HandleResponse after each processed reply; the shown callers always pass null as
    /// data.
    /// </summary>
    public delegate void OnResponseToRequest(NetworkRequest request, object data);

    public ULogLevel logLevel = ULogLevel.ALL;
    public NetworkTestObjects testObjects;

    /// <summary>
    /// Per-request BestHTTP timeout in seconds, read when a request is sent; overwritten from the
    /// server configuration on each call to the private Request.
    /// </summary>
    public float timeout = 10;
    public string gameURL = "https://www.game-server.example/api/v1/";
    private string devURL = "https://staging.game-server.example/api/v1/";

    /// <summary>
    /// Handed to every new ActiveRequest, which uses it for its retry wait; also refreshed from the
    /// server configuration.
    /// </summary>
    private float timeoutToAutoRetry = 4;
    /// <summary>
    /// Seconds the server clock runs ahead of the local clock, taken from X-TIME headers. The large
    /// negative start value is replaced by the first parsed header, because ProcessResponseHeaders
    /// keeps the maximum.
    /// </summary>
    private float bestTimeOffset = -9999999.0F;

    public OnResponseToRequest notifyOfResponse = null;
    public OnRequestFailed notifyOfFailure = null;
    public ResponseProcessor responseProcessor = null;

    /// <summary>
    /// Bounded store of failed responses filled by ProcessErrorResponse.
    /// </summary>
    private SynchedQueue<ResponseLog> errorResponseLogs = new SynchedQueue<ResponseLog>(ERROR_LOGS_LIMIT);

    private APIData apiData;

    /// <summary>
    /// Local time of the last pause; OnApplicationPause compares it with the resume time.
    /// </summary>
    private System.DateTime pauseTime = System.DateTime.Now;

    /// <summary>
    /// Static table from request type to URL path, retry count and HTTP method. Each definition
    /// also keeps a postData that Request overwrites with the current action data, so the last body
    /// sent for a type is reused by later calls and by RetryPreviousRequest.
    /// </summary>
    private Dictionary<NetworkRequest, RequestDefinition> requests = new Dictionary<NetworkRequest, RequestDefinition>()
    {
        {NetworkRequest.Config, new RequestDefinition("configuration", DEFAULT_RETRIES_ALLOWED, HttpType.GET)},
        { NetworkRequest.PushNotifications, new RequestDefinition("configuration/push_notifications", DEFAULT_RETRIES_ALLOWED, HttpType.PUT)},
        {NetworkRequest.SetPlayer, new RequestDefinition("configuration/player", DEFAULT_RETRIES_ALLOWED, HttpType.PUT)},

        {NetworkRequest.Login, new RequestDefinition("session/login", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.Logout, new RequestDefinition("session/logout", NO_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.LogoutFromDevice, new RequestDefinition("session/logout_from_device", NO_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.Store, new RequestDefinition("stores/google/chips", STORE_RETRIES, HttpType.GET)},
        { NetworkRequest.GameClaimReceipt, new RequestDefinition("stores/google/claim_receipt", STORE_RETRIES, HttpType.POST)},

        {NetworkRequest.Leaderboard, new RequestDefinition("leaderboard", DEFAULT_RETRIES_ALLOWED, HttpType.GET)},
        {NetworkRequest.Gifts, new RequestDefinition("gifts", DEFAULT_RETRIES_ALLOWED, HttpType.GET)},
        {NetworkRequest.Friends, new RequestDefinition("friends", DEFAULT_RETRIES_ALLOWED, HttpType.GET)},

        {NetworkRequest.GiftsSent, new RequestDefinition("gifts/sent", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GiftsFetch, new RequestDefinition("gifts/fetch", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},

        {NetworkRequest.KeepAlive, new RequestDefinition("session/keepalive", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.GameInviteRandom, new RequestDefinition("game/invite_random", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.GameSyncWithOpponent, new RequestDefinition("game/sync_with_opponent", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.GameMakeMove, new RequestDefinition("game/make_move", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameForfeit, new RequestDefinition("game/forfeit", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameForfeitAndLobby, new RequestDefinition("game/forfeit_and_lobby", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.GameMakeBet, new RequestDefinition("game/make_bet", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.GamePlayerTimeout, new RequestDefinition("game/player_timeout", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameRematch, new RequestDefinition("game/rematch", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameLobby, new RequestDefinition("game/lobby", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameRefill, new RequestDefinition("game/refill", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameCollectBonus, new RequestDefinition("game/collect_bonus", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameBonus, new RequestDefinition("game/bonus", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameClaimPromotion, new RequestDefinition("game/claim_promotion", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameRecoupleRandom, new RequestDefinition("game/recouple_random", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.ActivateOffer, new RequestDefinition("game/activate_offer", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.GameState, new RequestDefinition("game/state", DEFAULT_RETRIES_ALLOWED, HttpType.POST)},

        {NetworkRequest.debug_set_chips, new RequestDefinition("game/debug_set_chips", NO_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.debug_set_robot, new RequestDefinition("game/debug_set_robot", NO_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.debug_set_refill_timer, new RequestDefinition("game/debug_set_refill_timer", NO_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.debug_make_random_moves, new RequestDefinition("game/debug_make_random_moves", NO_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.debug_set_level, new RequestDefinition("game/debug_set_level", NO_RETRIES_ALLOWED, HttpType.POST)},
        {NetworkRequest.debug_set_mission, new RequestDefinition("game/debug_set_mission", NO_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.debug_expire_offer, new RequestDefinition("game/debug_expire_offer", NO_RETRIES_ALLOWED, HttpType.POST)},
        { NetworkRequest.debug_chips_payment, new RequestDefinition("game/debug_chips_payment", NO_RETRIES_ALLOWED, HttpType.POST)},

    };

    /// <summary>
    /// Holds at most one live ActiveRequest per type; a newer request of the same type replaces the
    /// older one. Access is guarded by requestsLock, and ResetNetworking replaces the whole
    /// dictionary.
    /// </summary>
    Dictionary<NetworkRequest, ActiveRequest> activeRequestsLookup = new Dictionary<NetworkRequest, ActiveRequest>();
    /// <summary>
    /// Guards activeRequestsLookup, which both the send loop and the HTTP callbacks read and
    /// change.
    /// </summary>
    static object requestsLock = new object();

    /// <summary>
    /// Set by the HTTP callback when a live request's reply is handled, then moved into
    /// previousActiveRequest by HandleResponseCode.
    /// </summary>
    ActiveRequest currentActiveRequest = null;

    /// <summary>
    /// Request that RetryPreviousRequest resends; queueing any new request or resetting networking
    /// clears it.
    /// </summary>
    ActiveRequest previousActiveRequest = null;

    /// <summary>
    /// Local time of the latest switch to logged in; null while logged out.
    /// </summary>
    DateTime? previousLogin = null;

    #region Pubnub Time Related Variables
    /// Time until keepalive
    float? _timeUntilNextKeepAlive = null;
    /// <summary>
    /// Interval in seconds between forced KeepAlive requests; null turns KeepAlive off. Setting it
    /// to null also turns off the periodic GameState refresh, so one assignment stops both timers.
    /// </summary>
    float? timeUntilNextKeepAlive
    {
        get
        {
            return _timeUntilNextKeepAlive;
        }
        set
        {
            _timeUntilNextKeepAlive = value;
            if (value == null)
            {
                timeUntilNextGameState = null;
            }
        }
    }
    /// <summary>
    /// Seconds left before the next KeepAlive; Update counts it down by frame time and refills it
    /// from timeUntilNextKeepAlive.
    /// </summary>
    float countedTimeUntilKeepAlive = 0;
    /// Time until keepalive
    #endregion

    // Time until gamestate refreshed
    float? timeUntilNextGameState = null;
    /// <summary>
    /// Seconds left before a forced GameState request; restarted by HandlePeriodicalGameStateReset,
    /// which every queued and every finished request calls.
    /// </summary>
    float countedTimeUntilGameState = 0;
    // Time until gamestate refreshed

    ULogLevel currentLogLevel;
    public static NetworkManager GetInstance()
	{
		return instance;
	}

    #region Getters
    /// <summary>
    /// Whole seconds since the latest login, or -1 while logged out; a login 90.7 s ago gives 90
    /// because the cast truncates.
    /// </summary>
    public int SecondsSinceLoggedIn
    {
        get
        {
            if (previousLogin == null)
            {
                return -1;
            }
            return (int)(System.DateTime.Now - previousLogin.Value).TotalSeconds;
        }
    }

    public bool IsLoggedIn
    {
        get
        {
            return _isLoggedIn;
        }
        set
        {
            if (value)
            {
                // Only a change from logged out to logged in sets the login time, so setting true
                // again keeps the first time; setting false clears it.
                if (!_isLoggedIn)
                {
                    previousLogin = System.DateTime.Now;
                }
            }
            else
            {
                previousLogin = null;
            }
            _isLoggedIn = value;
        }
    }

    public List<ResponseLog> LatestErrorResponseLogs
    {
        get
        {
            // Returns null, not an empty list, when no error has been logged yet.
            if (errorResponseLogs == null || errorResponseLogs.Count < 1)
            {
                return null;
            }
            return errorResponseLogs.ExtractAllToList();
        }
    }

    public string ServerURL
    {
        get
        {
            return gameURL;
        }
    }
    #endregion

    protected string SerializeJsonData(System.Object data)
    {
        return JsonConvert.SerializeObject(data);
    }

    protected object DeserializeJson(string jsonString)
    {
        return JsonConvert.DeserializeObject(jsonString); ;
    }

    /// <summary>
    /// Data of the API action currently held by APIData, or null when there is no data object or no
    /// action.
    /// </summary>
    protected System.Collections.IDictionary actionData
    {
        get
        {
            if (apiData != null && apiData.apiAction != null)
            {
                return apiData.apiAction.Data;
            }
            return null;
        }
    }

    #region Frame Relevant Methods
    /// <summary>
    /// Queues a Login request carrying whatever postData the Login definition already holds; it
    /// does not pick up the current action data.
    /// </summary>
    public void RequestByString(string requestTypeString)
    {
        NetworkRequest type = NetworkRequest.Login;

        ULogger.Warning().Invoke("RequestByString should not be called in release version!");

        Request(type, requests[type].postData);
    }

    public void Request(NetworkRequest requestType, OnResponseReceived onResponseReceived = null)
    {
        IDictionary aData = actionData;
        // Only types whose enum value is below debug_set_chips take the current action data; debug
        // types, or any call made while no action data is set, resend the body stored from an
        // earlier call.
        if (requestType < NetworkRequest.debug_set_chips && aData != null)
        {
            // Writes into the shared definition, so this body stays as the default for later
            // requests of the same type.
            requests[requestType].postData = aData;
        }
        Request(requestType, requests[requestType].postData, onResponseReceived);
    }

    public void RequestByAction(ApiAction action, OnResponseReceived onResponseReceived = null)
    {
        Request((NetworkRequest) action.type, onResponseReceived);
    }

    /// <summary>
    /// Only works after a request has been finalised and before any other request is queued,
    /// because AddRequestToCollection clears previousActiveRequest.
    /// </summary>
    public void RetryPreviousRequest()
    {
        if (previousActiveRequest == null)
        {
            ULogger.Error().Invoke("previousActiveRequest is NULL. Can not call an empty retry.");
            return;
        }
        Request(previousActiveRequest.type, requests[previousActiveRequest.type].postData);
    }

    private void Awake()
    {
        // A second instance destroys this component only, not its GameObject, and skips all setup
        // so the first instance keeps its callbacks.
        if (instance != null)
        {
            GameObject.Destroy(this);
            return;
        }
        // BestHTTP is set up before any request can be sent; its own logging is cut to errors
        // while ULogger uses the inspector level.
        BestHTTP.HTTPManager.Setup();
        BestHTTP.HTTPManager.UseAlternateSSLDefaultValue = true;
        instance = this;
        currentLogLevel = logLevel;
        ULogger.SetLogLevel(logLevel);
        BestHTTP.HTTPManager.Logger.Level = BestHTTP.Logger.Loglevels.Error;

        ULogger.Warning().Invoke("If updating Newtonsoft.Json you must re-add a few lines of codes. See JSON_NET_readme_CRITICAL.rtf in assets folder.");

        // Pubnub messages go through the same HandleResponse path as HTTP replies.
        PubnubManager.onPubnubMessage = HandleResponse;
        responseProcessor = new ResponseProcessor(this);

        apiData = APIData.GetInstance();
        // APIData calls these to set the KeepAlive and GameState intervals, which turns the timers
        // in Update on or off.
        apiData.onKeepAliveReset = HandleKeepaliveReset;
        apiData.onGameStateRefreshReset = HandlePeriodicalGameStateReset;
    }

    /// <summary>
    /// Sends due requests first, then runs the two timers, and only while logged in.
    /// </summary>
    void Update()
    {
        WWWRequestor();
        if (IsLoggedIn)
        {
            // GameState is checked before KeepAlive. When it fires it also refills the KeepAlive
            // countdown, so a KeepAlive does not follow in the same frame unless its interval is
            // shorter than the frame time.
            if (timeUntilNextGameState != null)
            {
                countedTimeUntilGameState -= Time.deltaTime;
                if (countedTimeUntilGameState <= 0)
                {
                    ULogger.Error().Invoke("Forcing GameState request!");
                    countedTimeUntilGameState = timeUntilNextGameState.Value;
                    if (timeUntilNextKeepAlive != null)
                    {
                        countedTimeUntilKeepAlive = timeUntilNextKeepAlive.Value;
                    }
                    // Queuing this calls HandlePeriodicalGameStateReset from
                    // AddRequestToCollection, which restarts the GameState countdown again.
                    Request(NetworkRequest.GameState);
                }
            }

            // Example: with a 30 s interval and 60 fps frames, the countdown reaches zero after
            // about 1800 frames, provided no other request or reply restarts it first.
            if (timeUntilNextKeepAlive != null)
            {
                countedTimeUntilKeepAlive -= Time.deltaTime;
                if (countedTimeUntilKeepAlive <= 0)
                {
                    ULogger.Warning().Invoke("FireKeepaliveAfterWait done waiting - time to keep alive.");
                    countedTimeUntilKeepAlive = timeUntilNextKeepAlive.Value;
                    Request(NetworkRequest.KeepAlive);
                    // Each KeepAlive also asks PubnubManager to start its connection.
                    PubnubManager.StartPubnub();
                }
            }
        }
    }

    void OnApplicationQuit()
    {
        // Logout is defined with no retries, so a single attempt is made.
        Request(NetworkRequest.Logout);
        // No Update runs after quitting, so the queued logout is sent now.
        WWWRequestor();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        ULogger.Info().Invoke("OnApplicationPause = " + pauseStatus);

        // Pausing only records the time; all work happens on resume.
        if (pauseStatus)
        {
            pauseTime = System.DateTime.Now;
        }
        else
        {
            
            double timeSpan = System.DateTime.Now.Subtract(pauseTime).TotalSeconds;
            ULogger.Info().Invoke(timeSpan + " seconds passed since we pause the game!");
            // Example: a 75 s pause reaches the 60 s limit and resets the game, while a 45 s pause
            // with the player logged in leads to a GameState request or waits for a pending
            // Facebook login.
            if (timeSpan >= TIME_UNTIL_RESET_GAME_AFTER_PAUSE)
            {
                IsLoggedIn = false;
                Utils.ResetGame();
            } else if (IsLoggedIn)
            {
                if (!SocialConnection.WasFacebookLoginRequested())
                {
                    Request(NetworkRequest.GameState);
                } else
                {
                    // When a Facebook login was started before the pause, the refresh waits for
                    // its result and HandleSocialLoginResult decides.
                    SocialConnection.HandleNetworkOnceLoginResultFetched(HandleSocialLoginResult);
                }
            }
        }
    }

    /// <summary>
    /// Requests a state refresh only when the social login did not log in.
    /// </summary>
    public void HandleSocialLoginResult(bool hasLoggedIn)
    {
        ULogger.Info().Invoke("HandleSocialLoginResult, hasLoggedIn? " + hasLoggedIn);
        if (!hasLoggedIn)
        {
            Request(NetworkRequest.GameState);
        }
    }
    #endregion

    #region Usefull Methods
    public static DateTime ConvertApiTimeToClientTime(DateTime apiTime)
    {
        // Subtracting the server lead turns a server timestamp into local time; with
        // bestTimeOffset at +30, an API time of 12:00:30 becomes 12:00:00. Reads the static
        // instance, so it needs Awake to have run.
        return apiTime.AddSeconds(instance.bestTimeOffset * -1);
    }
    /// <summary>
    /// Flips the test flag and rewrites gameURL to the matching scheme. Requests already queued
    /// keep the URL built when they were added.
    /// </summary>
    public void SwitchHttps()
    {
        testObjects.httpsInOn = !testObjects.httpsInOn;
        if (testObjects.httpsInOn)
        {
            gameURL = "https://www.game-server.example/api/v1/";
            devURL = "https://staging.game-server.example/api/v1/";
        }
        else
        {
            // devURL stays on https in both branches; only gameURL changes scheme.
            gameURL = "http://www.game-server.example/api/v1/";
            devURL = "https://staging.game-server.example/api/v1/";
        }
    }
    /// <summary>
    /// Sets the interval and restarts the countdown from it, so the next KeepAlive is a full
    /// interval away.
    /// </summary>
    public void HandleKeepaliveReset(float keepAliveTime)
    {
        ULogger.Info().Invoke("HandleKeepaliveReset to: " + keepAliveTime);
        timeUntilNextKeepAlive = keepAliveTime;
        countedTimeUntilKeepAlive = keepAliveTime;
    }

    public void HandlePeriodicalGameStateReset(float countUntilGameStateRequest)
    {
        ULogger.Info().Invoke("HandlePeriodicalGameStateReset to: " + countUntilGameStateRequest);
        // An interval of zero turns the periodic GameState refresh off instead of firing it every
        // frame.
        if (countUntilGameStateRequest == 0)
        {
            timeUntilNextGameState = null;
            return;
        }
        timeUntilNextGameState = countUntilGameStateRequest;
        countedTimeUntilGameState = countUntilGameStateRequest;
    }

    /// <summary>
    /// Logs out, stops every coroutine on this component and forgets the current and previous
    /// request. Live requests are only marked dead, not cancelled: when their replies arrive, the
    /// callback still processes them but skips the finalising steps.
    /// </summary>
    public void ResetNetworking()
    {
        IsLoggedIn = false;
        StopAllCoroutines();
        previousActiveRequest = null;
        currentActiveRequest = null;
        lock (requestsLock)
        {
            foreach (ActiveRequest request in activeRequestsLookup.Values)
            {
                request.isDead = true;
            }
            // A fresh dictionary is assigned instead of clearing the old one, so a snapshot taken
            // by WWWRequestor keeps the old entries, and those are now marked dead.
            activeRequestsLookup = new Dictionary<NetworkRequest, ActiveRequest>();
        }
    }
    #endregion

    #region Make Actual Request
    private void Request(NetworkRequest requestType, IDictionary jsonData, OnResponseReceived onResponseReceived = null)
    {
        // Server configuration, once loaded, replaces the inspector timeout and the retry wait for
        // this and later requests.
        if (apiData != null && apiData.configuration != null)
        {
            timeout = apiData.configuration.game.request_timeout;
            timeoutToAutoRetry = apiData.configuration.game.action_retry_timeout;
        }
        AddRequestToCollection(requestType, jsonData, onResponseReceived);
    }

    public Dictionary<string, string> CreateHeaders()
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json; charset=UTF-8");
        // The client token header is added only while logged in. Headers are captured when a
        // request is queued, so a request queued before login carries no token even if it is sent
        // after login.
        if (IsLoggedIn)
        {
            headers.Add("X-Client-Token", apiData.ClientToken);
        }

        return headers;
    }
    #endregion

    #region Process Response
    /// <summary>
    /// Shared entry for HTTP success bodies and Pubnub messages; ResponseProcessor parses the text
    /// and calls onResponseReceived.
    /// </summary>
    public void HandleResponse(NetworkRequest requestType, string message, OnResponseReceived onResponseReceived)
    {
        responseProcessor.ProcessResponseMessage(requestType, message, onResponseReceived);
        if (notifyOfResponse != null)
        {
            notifyOfResponse(requestType, null);
        }
    }
    #endregion

    #region Texture Requestor
    public void GetTextureFromRuntimeOrDownloadTexture(string imageURL, RawImage placeHolder, bool forceDownload = false, OnRawImageWasDownloaded onImageDownloaded = null)
    {
        bool didSetImage = false;
        // The runtime cache is tried first unless forceDownload is set; a forced download is also
        // not written back to the cache.
        if (!forceDownload)
        {
            didSetImage = ImageCache.SetImageFromMemory(imageURL, placeHolder);
        }
        if (!(didSetImage))
        {
            // On a cache miss RequestManager downloads the image and calls onImageDownloaded
            // itself.
            RequestManager.RequestTexture(imageURL, placeHolder, saveToRuntimeMemory: !forceDownload, onImageDownloaded: onImageDownloaded);
            return;
        }
        else if (onImageDownloaded != null)
        {
            // On a cache hit the callback runs right away, in the same call.
            onImageDownloaded(placeHolder);
        }
    }

    /// <summary>
    /// Same flow as the RawImage overload, for a bare Texture2D.
    /// </summary>
    public void GetTextureFromRuntimeOrDownloadTexture(string imageURL, Texture2D texture, bool forceDownload = false, OnTextureWasDownloaded onTextureDownloaded = null)
    {
        bool didSetImage = false;
        if (!forceDownload)
        {
            didSetImage = ImageCache.SetImageFromMemory(imageURL, texture);
        }
        if (!(didSetImage))
        {
            RequestManager.RequestTexture(imageURL, texture, saveToRuntimeMemory: !forceDownload, onImageDownloaded: onTextureDownloaded);
            return;
        }
        else if (onTextureDownloaded != null)
        {
            onTextureDownloaded(texture);
        }
    }


    /// <summary>
    /// Coroutine that downloads an image into a UI Image as a sprite, with optional caching and
    /// saving to a file.
    /// </summary>
    IEnumerator RequestTexture(string imageURL, Image placeHolder, bool saveToRuntimeMemory = false, string imageName = null, bool saveToFile = false, OnImageWasDownloaded onImageDownloaded = null)
    {

        // The 15 s budget is counted down by frame time, so it measures frames played, not wall
        // time.
        float timeoutRequest = 15.0f;
        using (WWW www = new WWW(imageURL))
        {

            ULogger.Net().Invoke("Download texture into image URL: " + imageURL);
            while (!www.isDone && timeoutRequest > 0.0f)
            {
                yield return null;
                timeoutRequest -= Time.deltaTime;
            }

            // The download counts only if it finished within the budget, reported no error and
            // produced a texture; anything else is logged and nothing is set.
            if (timeoutRequest > 0.0f && www.error == null && www.texture != null)
            {
                ULogger.Net().Invoke("Texture '" + imageURL + "' downloaded.");
                
                Texture2D texture = null;
                if (placeHolder != null)
                {
                    // A 1 by 1 texture is created as a target; LoadImageIntoTexture resizes it to
                    // the downloaded image.
                    texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    texture.filterMode = FilterMode.Bilinear;
                    www.LoadImageIntoTexture(texture);
                    // The sprite covers the whole texture with a centred pivot.
                    Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    placeHolder.sprite = sprite;
                    if (saveToRuntimeMemory)
                    {
                        ImageCache.AddImageToMemory(imageURL, sprite);
                    }
                    if (onImageDownloaded != null)
                    {
                        onImageDownloaded(placeHolder);
                    }
                }

                if (saveToFile)
                {
                    // An empty name stops the coroutine before saving; the image has already been
                    // set and the callback has already run.
                    if (String.IsNullOrEmpty(imageName))
                    {
                        ULogger.Warning().Invoke("Can not save an image with an empty name");
                        www.Dispose();
                        yield break;
                    }
                    if (texture)
                    {
                        ImageCache.SaveImageToFile(imageName, www.bytes, texture.width, texture.height);
                    }
                    else
                    {
                        // Without a placeholder no texture is built, so the fixed 440 by 659 size
                        // is passed instead.
                        ImageCache.SaveImageToFile(imageName, www.bytes, 440, 659);
                    }
                }
            }
            else
            {
                ULogger.Error().Invoke("Unabled to complete a valid texture download. timeoutRequest = " + timeoutRequest + "; www.error = " + www.error);
            }
        }
    }

    /// <summary>
    /// Same download flow as the Image overload, but the RawImage gets the texture directly.
    /// </summary>
    IEnumerator RequestTexture(string imageURL, RawImage placeHolder, bool saveToRuntimeMemory = false, string imageName = null, bool saveToFile = false, OnRawImageWasDownloaded onImageDownloaded = null)
    {

        float timeoutRequest = 15.0f;
        using (WWW www = new WWW(imageURL))
        {

            ULogger.Net().Invoke("Download texture into image URL: " + imageURL);
            while (!www.isDone && timeoutRequest > 0.0f)
            {
                yield return null;
                timeoutRequest -= Time.deltaTime;
            }

            if (timeoutRequest > 0.0f && www.error == null && www.texture != null)
            {
                ULogger.Net().Invoke("Texture '" + imageURL + "' downloaded.");
                Texture2D texture = null;
                if (placeHolder != null)
                {
                    texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                    texture.filterMode = FilterMode.Bilinear;
                    www.LoadImageIntoTexture(texture);
                    // Resets the UV rect so the whole texture shows.
                    placeHolder.uvRect = new Rect(0, 0, 1, 1);
                    placeHolder.texture = texture;
                    if (saveToRuntimeMemory)
                    {
                        ImageCache.AddImageToMemory(imageURL, texture);
                    }
                    if (onImageDownloaded != null)
                    {
                        onImageDownloaded(placeHolder);
                    }
                }

                if (saveToFile)
                {
                    if (String.IsNullOrEmpty(imageName))
                    {
                        ULogger.Warning().Invoke("Can not save an image with an empty name");
                        www.Dispose();
                        yield break;
                    }
                    if (texture)
                    {
                        ImageCache.SaveTextureToFile(imageName, www.bytes, texture, texture.width, texture.height);
                    } else
                    {
                        ImageCache.SaveTextureToFile(imageName, www.bytes, null, 440, 659);
                    }
                }
            }
            else
            {
                ULogger.Error().Invoke("Unabled to complete a valid texture download. timeoutRequest = " + timeoutRequest + "; www.error = " + www.error);
            }
        }
    }

    /// <summary>
    /// Same download flow, writing into a new texture instead of a UI element.
    /// </summary>
    IEnumerator RequestTexture(string imageURL, Texture2D texture, bool saveToRuntimeMemory = false, string imageName = null, bool saveToFile = false, OnTextureWasDownloaded onImageDownloaded = null)
    {
        float timeoutRequest = 15.0f;
        using (WWW www = new WWW(imageURL))
        {

            ULogger.Net().Invoke("Download texture into image URL: " + imageURL);
            while (!www.isDone && timeoutRequest > 0.0f)
            {
                yield return null;
                timeoutRequest -= Time.deltaTime;
            }

            if (timeoutRequest > 0.0f && www.error == null && www.texture != null)
            {
                ULogger.Net().Invoke("Texture '" + imageURL + "' downloaded.");
                // The parameter is replaced with a new texture, so the caller's object is not
                // filled; the result reaches the caller only through the callback and the cache.
                texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
                texture.filterMode = FilterMode.Bilinear;
                www.LoadImageIntoTexture(texture);
                if (saveToRuntimeMemory)
                {
                    ImageCache.AddImageToMemory(imageURL, texture);
                }
                if (onImageDownloaded != null)
                {
                    // The callback runs before any file save, so it fires even when an empty name
                    // stops the save.
                    onImageDownloaded(texture);
                }

                if (saveToFile)
                {
                    if (String.IsNullOrEmpty(imageName))
                    {
                        ULogger.Warning().Invoke("Can not save an image with an empty name");
                        www.Dispose();
                        yield break;
                    }
                    if (texture)
                    {
                        ImageCache.SaveTextureToFile(imageName, www.bytes, texture, texture.width, texture.height);
                    }
                    else
                    {
                        ImageCache.SaveTextureToFile(imageName, www.bytes, null, 440, 659);
                    }
                }
            }
            else
            {
                ULogger.Error().Invoke("Unabled to complete a valid texture download. timeoutRequest = " + timeoutRequest + "; www.error = " + www.error);
            }
        }
    }
    #endregion

    #region HTTP Requestor
    /// <summary>
    /// Runs once per frame from Update: sends every live request whose retry timer says it is due,
    /// and lowers each one's timer by the frame time.
    /// </summary>
    void WWWRequestor()
    {
        // The emptiness check and the snapshot are taken under the lock, so the loop never
        // iterates the shared dictionary itself; callbacks and AddRequestToCollection may change
        // it meanwhile.
        bool isAllRequestsEmpty = false;
        lock (requestsLock)
        {
            isAllRequestsEmpty = activeRequestsLookup == null || activeRequestsLookup.Count < 1;
        }
        if (isAllRequestsEmpty)
        {
            return;
        }

        List<ActiveRequest> actives;

        lock (requestsLock)
        {
            actives = new List<ActiveRequest>(activeRequestsLookup.Values);
        }

        for (int i = 0; i < actives.Count; i++)
        {
            // Dead entries are skipped: replaced requests and requests left over from before a
            // reset.
            if (actives[i].isDead)
            {
                continue;
            }

            // Whether a request is due is decided inside ActiveRequest from its timer and
            // remaining tries.
            if (actives[i].TimeToNextTry)
            {
                DoHttpRequest(actives[i]);
            }

            if (actives[i] != null)
            {
                // The timer drops every frame, also in the frame a request was just sent.
                actives[i].timeLeftToNextTry -= Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Builds the ActiveRequest for a type from its definition, the current base URL and fresh
    /// headers.
    /// </summary>
    void AddRequestToCollection(NetworkRequest requestType, IDictionary jsonData, OnResponseReceived onResponseReceived = null)
    {
        // Throws for a type missing from the requests table.
        RequestDefinition requestDef = requests[requestType];
        // Example: gameURL plus the GameMakeMove path gives the base URL followed by
        // "game/make_move".
        var urlStr = ServerURL + requestDef.typeURL;
        var headers = CreateHeaders();

        ActiveRequest activeRequest = null;

        // Any new request clears the retry target, so RetryPreviousRequest only replays the latest
        // request finalised after this point.
        previousActiveRequest = null;

        activeRequest = new ActiveRequest(requestType, urlStr, jsonData, headers, requestDef, onResponseReceived, timeoutToAutoRetry);

        AddRequestToCollection(activeRequest);
    }

    /// <summary>
    /// Stores the request as the live one for its type, under the lock.
    /// </summary>
    void AddRequestToCollection(ActiveRequest request)
    {
        ActiveRequest lastExecuted = null;

        lock (requestsLock)
        {
            // Every queued request pushes the forced GameState request a full interval away.
            if (timeUntilNextGameState != null)
            {
                HandlePeriodicalGameStateReset(timeUntilNextGameState.Value);
            }
            if (!activeRequestsLookup.TryGetValue(request.type, out lastExecuted))
            {
                activeRequestsLookup.Add(request.type, request);
            } else
            {
                // The older request of the same type is marked dead. Its reply, if one arrives, is
                // still processed, but it is no longer finalised and cannot become the current
                // request.
                lastExecuted.isDead = true;
                activeRequestsLookup[request.type] = request;
            }
        }
    }

    /// <summary>
    /// Turns a final response code into UI and timer effects, then makes the finished request the
    /// retry target.
    /// </summary>
    void HandleResponseCode(ResponseCode code)
    {
        switch (code)
        {
            case ResponseCode.Retry: ///409: ///449:
                // Retry, Refresh and Reset each turn off KeepAlive and, through the property
                // setter, the GameState refresh; the timers run again only after APIData calls the
                // reset handlers.
                timeUntilNextKeepAlive = null;
                StateProcessor.ShowLocalPopup("Popup_InternetConnection_Retry");
                break;
            case ResponseCode.Refresh:
                timeUntilNextKeepAlive = null;
                StateProcessor.ShowLocalPopup("Popup_InternetConnection_Refresh");
                break;
            case ResponseCode.Reset:
                timeUntilNextKeepAlive = null;
                break;
            case ResponseCode.NeedNewVersion:
                StateProcessor.ShowLocalPopup("Popup_Update");
                break;
            case ResponseCode.NeedFacebookAuthentication:
                break;
            case ResponseCode.Good:
                break;
            default:
                ULogger.Warning().Invoke("There is no handling for in-client response code: " + code);
                break;
        }

        // Shifts the request set by the callback into previousActiveRequest for
        // RetryPreviousRequest; this happens for every code, including Good.
        previousActiveRequest = currentActiveRequest;

        currentActiveRequest = null;
    }

    /// <summary>
    /// Builds and sends one BestHTTP request for an ActiveRequest; the callback decides whether the
    /// request is finished or stays queued for another try.
    /// </summary>
    void DoHttpRequest(ActiveRequest activeRequest)
    {
        // GET sends no fields; POST and PUT set hasParameters so the data entries are attached.
        BestHTTP.HTTPMethods bestHttpType = BestHTTP.HTTPMethods.Get;
        bool hasParameters = false;

        ULogger.Warning().Invoke(activeRequest.type + " firing!; still has: " + activeRequest.triesLeft + " tries left.");
        ULogger.Net().Invoke("URL: " + activeRequest.url);
        ULogger.Net().Invoke("params= " + activeRequest.contentString);

        switch (activeRequest.httpType)
        {
            case HttpType.GET:
                bestHttpType = BestHTTP.HTTPMethods.Get;
                break;
            case HttpType.POST:
                bestHttpType = BestHTTP.HTTPMethods.Post;
                hasParameters = true;
                break;
            case HttpType.PUT:
                bestHttpType = BestHTTP.HTTPMethods.Put;
                hasParameters = true;
                break;
            default:
                ULogger.Error().Invoke("Unhandled http type: " + activeRequest.httpType);
                // An unknown method pauses the editor, then the request is still sent as GET.
                Debug.Break();
                break;
        }

        // Runs when BestHTTP completes, fails, times out or aborts the request.
        var request = new BestHTTP.HTTPRequest(new Uri(activeRequest.url), bestHttpType, (rqst, response) =>
        {
            ResponseCode responseCode;
            bool isTimedOut = false;

            if (rqst != null && response != null)
            {
                ULogger.Net().Invoke(activeRequest.type + ", HTTPRequestStates:" + rqst.State + ", response code: " + response.StatusCode);
            } else
            {
                ULogger.Net().Invoke(activeRequest.type + ", HTTPRequestStates:" + null + ", response code: " + null);
            }
            switch (rqst.State)
            {
                case BestHTTP.HTTPRequestStates.Finished:
                    // Status codes below 300 and 304 count as success; any other finished status
                    // goes through the error path.
                    if (response.StatusCode < 300 || response.StatusCode == 304)
                    {
                        responseCode = ProcessResponse(activeRequest.type, response, activeRequest.onResponseReceived);
                    }
                    else
                    {
                        responseCode = ProcessErrorResponse(activeRequest.type, response, activeRequest.onResponseReceived);
                    }
                    break;
                // A transport error may come with a null response; the error path handles that.
                case BestHTTP.HTTPRequestStates.Error:
                    responseCode = ProcessErrorResponse(activeRequest.type, response, activeRequest.onResponseReceived);
                    break;
                // Timeouts become Retry without reading a response or calling the request's
                // callback.
                case BestHTTP.HTTPRequestStates.ConnectionTimedOut:
                case BestHTTP.HTTPRequestStates.TimedOut:
                    isTimedOut = true;
                    responseCode = ResponseCode.Retry;
                    break;
                case BestHTTP.HTTPRequestStates.Aborted:
                    // An abort is reported only when the request is both dead and out of tries; in
                    // that case the failure is finalised here. Every abort returns, so none of the
                    // bookkeeping below runs.
                    if (activeRequest.isDead && activeRequest.triesLeft < 1)
                    {
                        ULogger.Error().Invoke("HTTPRequestStates aborted but has died and out of retires");
                        responseCode = ProcessAbortedResponse(activeRequest.type, response, activeRequest.onResponseReceived);
                        HandleResponseCode(responseCode);
                    }   
                    else
                    {
                        ULogger.Error().Invoke("HTTPRequestStates aborted? do nothing with it.");
                    }
                    return;
                default:
                    ULogger.Error().Invoke("HTTPRequestStates unhandled: " + rqst.State);
                    return;
            }



            // Only live requests go on. A replaced or reset request was already processed above,
            // but it does not touch current request state, timers or the lookup.
            if (!activeRequest.isDead)
            {
                currentActiveRequest = activeRequest;

                ULogger.Net().Invoke("responseCode  = " + responseCode);

                // Reset forces the request to end now, whatever tries it has left.
                if (responseCode == ResponseCode.Reset)
                {
                    activeRequest.triesLeft = 0;
                }
                // A failure with tries remaining stays in the lookup, so WWWRequestor sends it
                // again once its retry timer elapses.
                if (responseCode == ResponseCode.Good || activeRequest.triesLeft < 1)
                {
                    HandleResponseCode(responseCode);

                    if (!activeRequest.isDead)
                    {
                        // The entry is removed only if the one stored under this type is still
                        // live, so a newer live request of the same type is never dropped.
                        lock (requestsLock)
                        {
                            if (activeRequest != null && activeRequestsLookup.ContainsKey(activeRequest.type))
                            {
                                if (activeRequestsLookup[activeRequest.type].isDead == false
                                )
                                { 
                                    activeRequestsLookup.Remove(activeRequest.type);
                                }
                                
                            }
                        }
                        activeRequest.isDead = true;
                    }
                    activeRequest.responseCode = responseCode;

                    // A finished request restarts both countdowns to their full intervals, if they
                    // are on.
                    if (timeUntilNextKeepAlive != null)
                    {
                        HandleKeepaliveReset(timeUntilNextKeepAlive.Value);
                    }
                    if (timeUntilNextGameState != null)
                    {
                        HandlePeriodicalGameStateReset(timeUntilNextGameState.Value);
                    }
                }
            }
        });

        if (hasParameters)
        {
            // Each data entry is attached as a field of the request.
            foreach (var kvp in activeRequest.data)
            {
                request.AddField(kvp.Key, kvp.Value);
            }
        }

        // The headers captured when the request was queued are attached, including any client
        // token.
        foreach (var kvp in activeRequest.headers)
        {
            request.AddHeader(kvp.Key, kvp.Value);
        }

        activeRequest.request = request;
        // The timeout is read now, so a configuration change between queuing and sending still
        // applies.
        request.Timeout = TimeSpan.FromSeconds(timeout);
        request.Send();
    }

    /// <summary>
    /// Reads the headers first, so the server clock offset is updated before the body is handled,
    /// then passes the body to HandleResponse; any request that reaches here is counted as Good.
    /// </summary>
    ResponseCode ProcessResponse(NetworkRequest requestType, BestHTTP.HTTPResponse response, OnResponseReceived onResponseReceived)
    {
        ResponseCode responseCode = ResponseCode.Invalid;

        ULogger.Net().Invoke(requestType + " Response data = " + response.DataAsText);

        /// Header
        ProcessResponseHeaders(response.Headers);
        /// Header

        HandleResponse(requestType, response.DataAsText, onResponseReceived);

        responseCode = ResponseCode.Good;

        return responseCode;
    }

    /// <summary>
    /// Logs and records the failure, asks ParseHttpError for a response code, gives the caller its
    /// error object and raises notifyOfFailure unless the code is Good.
    /// </summary>
    ResponseCode ProcessErrorResponse(NetworkRequest requestType, BestHTTP.HTTPResponse response, OnResponseReceived onResponseReceived)
    {
        ResponseCode responseCode = ResponseCode.Invalid;

        // Response may be null for transport errors, so text and headers fall back to null.
        string errorText = response != null ? response.DataAsText : null;
        ULogger.Error().Invoke(requestType + " Error from http = " + errorText);
       
        string responseHeaders = response != null ? ProcessResponseHeaders(response.Headers) : null;

        RequestError errorObject = null;

        // The request's body is not kept here; the record holds the error text and the printed
        // headers.
        errorResponseLogs.Enqueue(new ResponseLog(requestType, string.Empty, errorText, responseHeaders));

        // ParseHttpError may reset networking and show popups while choosing the code.
        responseCode = ParseHttpError(requestType, response, out errorObject);

        // The caller's callback gets null data and the parsed error, which is null when the reply
        // had no body.
        if (onResponseReceived != null)
        {
            onResponseReceived(requestType, null, errorObject);
        }

        // An error body saying no gifts are available comes back as Good, so no failure is raised
        // for it.
        if (responseCode != ResponseCode.Good)
        {
            if (notifyOfFailure != null)
            {
                notifyOfFailure(requestType);
            }
        }

        return responseCode;
    }

    /// <summary>
    /// Used only for a dead request out of tries that was aborted; the result is always Retry.
    /// </summary>
    ResponseCode ProcessAbortedResponse(NetworkRequest requestType, BestHTTP.HTTPResponse response, OnResponseReceived onResponseReceived)
    {
        // Retry is never Good, so notifyOfFailure always fires below.
        ResponseCode responseCode = ResponseCode.Retry;

        RequestError errorObject = new RequestError();

        if (onResponseReceived != null)
        {
            onResponseReceived(requestType, null, errorObject);
        }

        if (responseCode != ResponseCode.Good)
        {
            if (notifyOfFailure != null)
            {
                notifyOfFailure(requestType);
            }
        }

        return responseCode;
    }

    string ConvertDictionaryToString(IDictionary jsonData)
    {
        return SerializeJsonData(jsonData);
    }

    /// <summary>
    /// Builds a printable list of the headers for logging and error records, and updates the server
    /// clock offset from X-TIME.
    /// </summary>
    string ProcessResponseHeaders(Dictionary<string, List<string>> responseHeaders)
    {
        if (responseHeaders == null)
        {
            return null;
        }
        string printText = string.Empty;
        foreach (var item in responseHeaders)
        {
            printText += "\n" + item.Key + "= " + item.Value;
            if (item.Value != null && item.Value.Count > 0)
            {
                // Only the first value of each header is used.
                var firstItem = item.Value[0];
                printText += " " + firstItem;
                // Request ids are only printed; the clock header is also parsed.
                switch (item.Key)
                {
                    case "X-Request-Id":
                    case "x-request-id":
                        break;
                    case "X-TIME":
                    case "x-time":
                        ///"2015-11-05 01:29:30 UTC"
                        var timeReturned = firstItem;
                        // Worked example: with a header value of 01:29:30 and a local clock of
                        // 01:29:00, the difference is +30 seconds. Only the largest difference
                        // seen so far is kept, so a slow response that yields a smaller offset
                        // never lowers it. The parse uses the current culture and throws if the
                        // header text is not a date; this runtime reads the zone as "GMT", not "UTC".
                        TimeSpan timeSpan = System.DateTime.Parse(timeReturned.Replace("UTC", "GMT")) - System.DateTime.Now;
                        float timeDif = (float)timeSpan.TotalSeconds;
                        bestTimeOffset = Mathf.Max(timeDif, bestTimeOffset);
                        break;
                }
            }
        }
        ULogger.Net().Invoke("Printing response headers: " + printText);
        return printText;
    }

    /// <summary>
    /// Chooses a response code from the HTTP status and the JSON error body, and fills errorObject
    /// when there is a body. It may reset networking or show popups on the way.
    /// </summary>
    ResponseCode ParseHttpError(NetworkRequest requestType, BestHTTP.HTTPResponse response, out RequestError errorObject)
    {
        errorObject = null;
        // A missing response is treated as status 0, which falls to the default case and stays
        // Retry.
        int errorCode = response != null ? response.StatusCode : 0;

        string dataAsString = response != null ? response.DataAsText : null;

        // Retry is the fallback for any status not handled below, 449 included.
        ResponseCode responseCode = ResponseCode.Retry;

        ULogger.Error().Invoke("Error code = " + errorCode);

        // With an empty body errorObject stays null, so the 401 branch checks it before reading
        // the Facebook error.
        if (!string.IsNullOrEmpty(dataAsString))
        {
            try
            {
                errorObject = JsonConvert.DeserializeObject<RequestError>(dataAsString);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
            finally
            {
                // A missing or unparsable error body, or one without an error section, still
                // yields an error object with a generic message, so the checks below can read
                // errorObject.error.message.
                if (errorObject == null)
                {
                    errorObject = new RequestError();
                }
                if (errorObject.error == null)
                {
                    errorObject.error = new RequestErrorData();
                    errorObject.error.message = "Unknown error!";
                }
                errorObject.requestType = requestType;
            }
        }

        switch (errorCode)
        {
            case 409:
                responseCode = ResponseCode.Retry;
                ULogger.Error().Invoke("409 conflict - please retry");
                break;
            // Keeps the Retry fallback; only logs.
            case 449:
                ULogger.Error().Invoke("Server suggests a retry.");
                break;
            // Bad requests and server errors become Refresh, which shows the refresh popup once
            // the request is final.
            case 400: /// AKA: Probally forgot parameters ... which is the client's fault
                ULogger.Error().Invoke("Did you send correct parameters and headers?");
                responseCode = ResponseCode.Refresh;
                break;
            case 500: /// AKA: Backend threw an exception
                ULogger.Error().Invoke("Internal server error!");
                responseCode = ResponseCode.Refresh;
                break;
            // Maintenance resets networking at once; because ResetNetworking marks the request
            // dead, the callback never finalises it.
            case 503: /// AKA: Backend is purposely shut down
                responseCode = ResponseCode.Reset;
                ResetNetworking();
                StateProcessor.ShowLocalPopup("Popup_Maintenance");
                break;
            case 401: /// AKA: Session Token Expired
                ULogger.Error().Invoke("The client access token is invalid (or has expired).");

                // A token error returns before the body checks. A Facebook error code of 190 only
                // refreshes the Facebook token; any other 401 logs out and shows the inactivity
                // popup.
                responseCode = ResponseCode.Reset;
                if (errorObject != null && errorObject.facebook_error != null && errorObject.facebook_error.code == 190)
                {
                    SocialConnection.RefreshFacebookToken();
                }
                else
                {
                    ResetNetworking();
                    StateProcessor.ShowLocalPopup("Popup_Inactivity");
                }
                
                return responseCode;
            case 404: /// AKA: Some URL didn't go through
                responseCode = ResponseCode.Retry;
                ULogger.Error().Invoke("404 page not found error!");
                break;
            default:
                ULogger.Error().Invoke("Unhandled www error #" + errorCode);
                break;
        }

        // Bodies are only inspected for non-Reset codes with text. Past this point errorObject and
        // its error message are non-null, because the parse block above filled them.
        if (string.IsNullOrEmpty(dataAsString) ||
            responseCode == ResponseCode.Invalid ||
            responseCode == ResponseCode.Reset)
        {

            ULogger.Error().Invoke("No readable text available in http response.");
            return responseCode;
        }
        /// Error has some dataText
        ULogger.Error().Invoke("In error: response.DataAsText = " + dataAsString);

        // A client_version field overrides the status code with NeedNewVersion, which shows the
        // update popup when the request is final.
        if (errorObject.client_version != null)
        {
            responseCode = ResponseCode.NeedNewVersion;

            float minimumClientVersionRequested = 0;

            string stringedVersion = errorObject.client_version; // "Client version 1.2.0 does not meet requirement>= 1.2.4";

            // Takes the text after the first space; with no space IndexOf gives -1 and the whole
            // string is kept.
            int portionToTest = stringedVersion.IndexOf(" ");
            stringedVersion = stringedVersion.Substring(portionToTest + 1, stringedVersion.Length - portionToTest - 1);
            ULogger.Info().Invoke("stringed version found = " + stringedVersion);

            // The parsed number is only logged; the code stays NeedNewVersion whether or not
            // parsing succeeds.
            if (float.TryParse(stringedVersion, out minimumClientVersionRequested))
            {
                ULogger.Info().Invoke("Minimum version request by service: " + minimumClientVersionRequested);
            }
            else
            {
                ULogger.Error().Invoke("Failed to parse a version number!!!");
            }
        }
        else if (errorObject.facebook_permissions != null)
        {
            // HandleResponseCode takes no action for this code.
            responseCode = ResponseCode.NeedFacebookAuthentication;
        }
        else
        {
            ULogger.Error().Invoke("Error message: " + errorObject.error.message);

            // Matching is case-insensitive and looks for the phrase anywhere in the message.
            bool isTokenRequired = errorObject.error.message.IndexOf("token required", StringComparison.OrdinalIgnoreCase) >= 0;
            
            /// Could've been in the 401
            if (isTokenRequired)
            {
                // Same outcome as an expired session: log out, reset networking and show the
                // inactivity popup.
                responseCode = ResponseCode.Reset;
                ResetNetworking();
                StateProcessor.ShowLocalPopup("Popup_Inactivity");
            }
            else
            {
                bool isGiftError = errorObject.error.message.IndexOf("No gifts available", StringComparison.OrdinalIgnoreCase) >= 0;
                if (isGiftError)
                {
                    // An empty gift list is treated as success: the cached gifts are cleared and
                    // Good ends the request without a failure.
                    apiData.CurrentGifts = null;
                    responseCode = ResponseCode.Good;
                }
                else
                {

                    // A receipt verification message keeps the code chosen from the status and
                    // skips the unhandled-error log.
                    bool requiredReceiptVerification200 = errorObject.error.message.IndexOf("Receipt verification failed", StringComparison.OrdinalIgnoreCase) >= 0;
                    if (requiredReceiptVerification200)
                    {
                    } else
                    { 
                        ULogger.Error().Invoke("No handling for this jsonErrorData!");
                    }
                }
            }
        }

        return responseCode;
    }
    #endregion
}
