/*
 * Keeps one Unity component that owns a Pubnub client, subscribes it to a channel taken from
 * APIData, and turns each incoming payload into text for the static onPubnubMessage handler.
 * StartPubnub goes through the static instance set in Awake, so Awake must run first. The
 * subscribed flag is set by ConnectionCallback and cleared by UnsubscribeCallback. It makes
 * StartPubnub either subscribe, or unsubscribe and then resubscribe once the unsubscribe
 * completes. Incoming messages pass through ExtractReadableMessage, which base64-decodes and
 * zlib-inflates the first suitable token. Two error codes also start a fresh subscribe.
 */
using UnityEngine;
using PubNubMessaging.Core;
using Ionic.Zlib;
using System;

public class PubnubManager : MonoBehaviour
{
    #region Configuration

    private const int subscribeTimeoutInSeconds = 310;
    private const int operationTimeoutInSeconds = 45;
    private const int networkMaxRetries = 50;
    private const int networkRetryIntervalInSeconds = 10;
    private const int heartbeatIntervalInSeconds = 10;

    #endregion

    #region Events

    /// <summary>
    /// Same signature as ResponseProcessor.ProcessResponseMessage; Pubnub pushes always pass
    /// NetworkRequest.FromPubnub and a null onResponseReceived.
    /// </summary>
    public delegate void HandlePubnubResponse(NetworkRequest requestType, string message, OnResponseReceived onResponseReceived);
    //Pass in the function that will process the network responses.
    public static HandlePubnubResponse onPubnubMessage;

    #endregion

    #region Private attributes

    /// <summary>
    /// Created once in InitializePubnub and reused by later StartPubnub calls.
    /// </summary>
    private Pubnub pubnub = null;
    /// <summary>
    /// True only between a connection callback and an unsubscribe callback; it picks the branch
    /// taken in StartInnerPubnub.
    /// </summary>
    private bool subscribed = false;

    #endregion

    #region Public attributes

    /// <summary>
    /// Copied to the client on every StartPubnub call, so a change takes effect at the next start.
    /// </summary>
    public LoggingMethod.Level logLevel = LoggingMethod.Level.Info;

    #endregion

    private APIData apiData = APIData.GetInstance();
    private static PubnubManager instance = null;

    #region Startup

    /// <summary>
    /// The newest component wins. The earlier instance's component is destroyed, and the static
    /// handler is copied out before that and put back after, so a registered onPubnubMessage
    /// survives the swap.
    /// </summary>
    void Awake()
    {
        HandlePubnubResponse localCopy = null;

        if (instance != null)
        {
            localCopy = onPubnubMessage;
            Destroy(instance);
        }

        instance = this;

        if (localCopy != null)
        {
            onPubnubMessage = localCopy;
        }
    }
    #endregion

    public static void StartPubnub()
    {
        // Throws NullReferenceException if no PubnubManager has run Awake yet.
        instance.StartInnerPubnub();
    }

    private void StartInnerPubnub()
    {
        InitializePubnub();
        pubnub.PubnubLogLevel = this.logLevel;

        // When not yet connected, this subscribes. When already connected, it unsubscribes, and
        // UnsubscribeCallback then subscribes again, which gives a reconnect cycle. The flag
        // changes only in callbacks, so two calls made before the connection callback both
        // subscribe.
        if (!subscribed)
        {
            SubscribeToPubnub();
        }
        else
        {
            UnsubscribeToPubnub();
        }
    }

    private void InitializePubnub()
    {
        if (pubnub != null)
        {
            return;
        }

        pubnub = new Pubnub("", apiData.PubnubSubscriberKey, "", "", true);
    }

    private void SubscribeToPubnub()
    {
        pubnub.Subscribe<string>(apiData.PubnubChannel, UserCallback, ConnectionCallback, ErrorCallback);
    }

    private void UnsubscribeToPubnub()
    {
        pubnub.EndPendingRequests();
        pubnub.Unsubscribe<string>(apiData.PubnubChannel, UserCallback, ConnectionCallback, UnsubscribeCallback, ErrorCallback);
    }

    /// <summary>
    /// Returns the base64-decoded, zlib-inflated text of the first non-empty piece whose length
    /// divides by 4. Returns an empty string when no piece qualifies.
    /// </summary>
    private string ExtractReadableMessage(string message)
    {
        string decompressedMessage = string.Empty;

        // Maps URL-safe base64 characters back to the standard alphabet before
        // Convert.FromBase64String sees them.
        message = message.Replace('-', '+');
        message = message.Replace('_', '/');

        // Splitting on quotes, brackets and commas separates array elements. For ["abcd","x1"] the
        // pieces are "", "", "abcd", "", "", "x1", "", "", and abcd, with length 4, is the one
        // decoded.
        string[] messages = message.Split(new char[] { '"', '[', ']', ',' });

        foreach (string msg in messages)
        {
            ULogger.Info().Invoke("msg length = " + msg.Length);

            if (msg.Length > 0)
            {
                // Padded base64 always has a length that is a multiple of 4, so other pieces are
                // passed over. A multiple-of-4 piece with invalid characters still makes
                // FromBase64String throw.
                if (msg.Length % 4 != 0)
                {
                    continue;
                }

                byte[] base64Bytes = Convert.FromBase64String(msg);
                decompressedMessage = ZlibStream.UncompressString(base64Bytes);
                // Only the first qualifying piece is used; later pieces are ignored.
                break;
            }
        }

        ULogger.Net().Invoke("PUBNUB message: " + decompressedMessage);

        return decompressedMessage;
    }

    private void UserCallback(string message)
    {
        string readableMessage = this.ExtractReadableMessage(message);

        // Empty results, including the case where no piece qualified, are logged and dropped. A
        // non-empty result is dropped silently when no handler is registered.
        if (!string.IsNullOrEmpty(readableMessage))
        {
            if (onPubnubMessage != null)
            {
                ULogger.Net().Invoke("Pubnub message will be processed.");
                onPubnubMessage(NetworkRequest.FromPubnub, readableMessage, null);
            }
        }
        else
        {
            ULogger.Warning().Invoke("The parsed pubnub message was empty!");
        }
    }

    private void ConnectionCallback(string message)
    {
        ULogger.Net().Invoke("PUBNUB connection: " + message);
        // Marks the client as subscribed, so the next StartPubnub takes the unsubscribe path.
        this.subscribed = true;
    }

    private void UnsubscribeCallback(string message)
    {
        ULogger.Net().Invoke("PUBNUB unsubscribe: " + message);
        // Clears the flag and subscribes again straight away, so an unsubscribe started from
        // StartInnerPubnub ends in a fresh subscription.
        this.subscribed = false;

        SubscribeToPubnub();
    }

    private void ErrorCallback(PubnubClientError error)
    {
        ULogger.Error().Invoke("PUBNUB error: #" + error.StatusCode);
        ULogger.Error().Invoke("PUBNUB error: " + error.Description);

        // Only codes 110 and 118 act, by subscribing again; every other code is only logged above.
        switch (error.StatusCode)
        {
            case 103:
                {
                }
                break;
            case 104:
                {

                }
                break;
            case 106:
                {

                }
                break;
            case 108:
                {

                }
                break;
            case 109:
                {

                }
                break;
            case 110:
                SubscribeToPubnub();
                break;
            case 111:
                {

                }
                break;
            case 112:
                {

                }
                break;
            case 113:
                {

                }
                break;
            case 114:
                {

                }
                break;
            case 115:
                {

                }
                break;
            case 116:
                {

                }
                break;
            case 117:
                {

                }
                break;
            case 118:
                SubscribeToPubnub();
                break;
            case 119:
                {

                }
                break;
            case 120:
                {

                }
                break;
            case 121:
                {

                }
                break;
            case 122:
                {

                }
                break;
            case 123:
                {

                }
                break;
            case 124:
                {

                }
                break;
            case 125:
                {

                }
                break;
            case 126:
                {

                }
                break;
            case 127:
                {

                }
                break;
            case 128:
                {

                }
                break;
            case 4000:
                {

                }
                break;
            case 4001:
                {

                }
                break;
            case 4002:
                {

                }
                break;
            case 4010:
                {

                }
                break;
            case 4020:
                {

                }
                break;
            case 4030:
                {

                }
                break;
            case 4031:
                {

                }
                break;
            case 4140:
                {

                }
                break;
            case 5000:
                {

                }
                break;
            case 5020:
                {

                }
                break;
            case 5030:
                {

                }
                break;
            case 5040:
                {

                }
                break;
            case 0:
                {

                }
                break;
            default:
                {

                }
                break;
        }
    }
}
