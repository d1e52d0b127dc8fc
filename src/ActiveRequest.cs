/*
 * Describes an outgoing HTTP call and tracks its retry and lifetime state. A RequestDefinition
 * supplies the verb and retry count, and the ActiveRequest constructor copies them and prepares
 * the payload. GET parameters are folded into the URL query, while other verbs keep them as a
 * string dictionary. Callers poll TimeToNextTry to spend a try and WasNotYetAnswered to see
 * whether the request is still alive with no response code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;


public class RequestDefinition {
    public string                        typeURL;
    public HttpType                      httpType;
    public IDictionary                   postData;

    //----------------------------------------------//
    public RequestDefinition(string typeUrl, int retriesAllowed, HttpType httpType = HttpType.GET) {
        this.typeURL = typeUrl;

        this.httpType = httpType;

        // POST and PUT start with a one-entry dictionary; every other verb leaves postData null.
        if (httpType == HttpType.POST || httpType == HttpType.PUT) {
            this.postData = new Dictionary<string, string>() { { "null", "null" } };
        }
        else {
            this.postData = null;
        }

        this.RetriesAllowed = retriesAllowed;
    }

    public int RetriesAllowed { get; private set; }
}

public class ActiveRequest {
    const string METHOD_KEY = "_method";
    const string PUT_VALUE = "put";
    public NetworkRequest type;
    public string url;
    public string contentString;
    public byte[] postData;
    public Dictionary<string,string> data;
    public HttpType httpType;
    public Dictionary<string, string> headers;
    public int triesLeft;
    public float timeLeftToNextTry;
    public float maxTimeToTry;

    public HTTPRequest request;

    public OnResponseReceived onResponseReceived;

    public ResponseCode responseCode = ResponseCode.Invalid;

    private bool _isDead = false;
    public bool isDead {
        get {
            return _isDead;
        }
        // Any assignment, true or false, marks the request dead. Only the first assignment has an
        // effect, and it aborts the request unless it is already in the Aborted state.
        set {
            if (_isDead) {
                return;
            }
            _isDead = true;
            if (request != null && request.State != HTTPRequestStates.Aborted) {
                request.Abort();
            }
        }
    }

    static Type intType = typeof(int);
    public ActiveRequest(
        NetworkRequest type,
        string url,
        IDictionary data,
        Dictionary<string,string> headers,
        RequestDefinition requestDefinitions,
        OnResponseReceived onResponseReceived = null,
        float waitTimeToTry = 0
    ) {
        this.type = type;
        this.url = url;
        this.headers = headers;
        // Tries include the first attempt, so 2 retries allowed gives triesLeft 3.
        this.triesLeft = requestDefinitions.RetriesAllowed + 1;
        this.maxTimeToTry = waitTimeToTry;

        this.httpType = requestDefinitions.httpType;

        this.onResponseReceived = onResponseReceived;

        this.InitializeRequestData(data);
    }

    public bool TimeToNextTry {
        get {
            // Reading this property spends a try. When tries remain and the wait has run out, it
            // decrements triesLeft and restarts the wait at maxTimeToTry, so each true read counts
            // as one attempt. With maxTimeToTry 0, every read returns true until triesLeft reaches
            // 0.
            var timeToTry = triesLeft > 0 && timeLeftToNextTry <= 0;

            if (timeToTry) {
                triesLeft--;
                timeLeftToNextTry = maxTimeToTry;
            }

            return timeToTry;
        }
    }

    /// <summary>
    /// True only while the request is not dead and responseCode still holds its initial Invalid.
    /// </summary>
    public bool WasNotYetAnswered() {
        return !isDead && responseCode == ResponseCode.Invalid;
    }


    private void InitializeRequestData(IDictionary rawDataItems) {
        if (httpType == HttpType.GET) {

            // With pairs a=1 and b=2 the query becomes ?a=1&b=2; prefix is null on the first pair
            // and concatenates as nothing. With null data the URL is unchanged, but contentString
            // stays "?" for the log line.
            contentString = "?";
            string prefix =  null;
            if(rawDataItems!=null){
                foreach (var key in rawDataItems.Keys) {
                    contentString += prefix + key + "=" + rawDataItems[key];
                    prefix = "&";
                }
                url += contentString;
            }


            ULogger.Net().Invoke("Creating '" + type + "' , HTTP " + httpType + " with params query out: " + contentString);

        } else {
            // Non-GET data must be a Dictionary<string,string> or null; any other dictionary type
            // makes this cast throw InvalidCastException.
            data = (Dictionary<string, string>)rawDataItems;
        }
    }

    public enum ActionOnFail {
        None = 0,
        DialogRetry = 1,
        DialogRefresh = 2,
    }
}
