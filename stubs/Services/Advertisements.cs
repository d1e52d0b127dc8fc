// Stand-in for the Unity Ads SDK: every ad shown finishes at once, reported on the main thread, and
// is counted in AdsStandIn.ShowCount.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported => true;
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = !string.IsNullOrEmpty(gameId);
        }

        public static bool IsReady() => isInitialized;

        public static void Show(string placementId, ShowOptions showOptions)
        {
            ShowResult result = ShowResult.Failed;
            if (isInitialized)
            {
                AdsStandIn.ShowCount++;
                result = ShowResult.Finished;
            }
            EngineLoop.Post(() => showOptions?.resultCallback?.Invoke(result));
        }
    }

    public static class AdsStandIn
    {
        /// <summary>Stand-in only: how many ads have been shown in this process.</summary>
        public static int ShowCount { get; internal set; }
    }
}
