using System;
using System.Collections.Generic;
using PubNubMessaging.Core;
#if !SILVERLIGHT
#endif
#if(UNITY_ANDROID || UNITY_IOS || UNITY_WEBPLAYER || UNITY_WII || UNITY_XBOX360)
using UnityEngine;
#endif
#if(UNITY_ANDROID || UNITY_IOS || UNITY_WEBPLAYER || UNITY_WII || UNITY_XBOX360 || UNITY_STANDALONE_WIN)   
using Hashtable = System.Collections.Generic.Dictionary<string, object>;

#endif

namespace PubNubMessaging.Core
{
#if(UNITY_ANDROID || UNITY_IOS || UNITY_WEBPLAYER || UNITY_WII || UNITY_XBOX360 || UNITY_STANDALONE_WIN)  
    // CoRoutine for Unity
    internal class CoroutineParams<T>
    {
        public string url;
        public int timeout;
        public int pause;
        public CurrentRequestType crt;
        public Type typeParameterType;
        public RequestState<T> requestState;

        public CoroutineParams(string url, int timeout, int pause, CurrentRequestType crt, Type typeParameterType, RequestState<T> requestState)
        {
            this.url = url;
            this.timeout = timeout;
            this.pause = pause;
            this.crt = crt;
            this.typeParameterType = typeParameterType;
            this.requestState = requestState;
        }

    }
#endif
}
