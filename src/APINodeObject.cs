/*
 * Serves as the base for scene objects created from registered node prefabs: it forwards Unity
 * lifecycle messages to overridable hooks and keeps a static name-to-GameObject map so other code
 * can find a live node by name. Assigning the name after instantiation registers the object, and
 * destruction removes the entry again; both paths share lockObj.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class APINodeObject : MonoBehaviour
{
    string _apiObjectName;
    public string apiObjectName{
        protected get
        {
            return _apiObjectName;
        }
        set
        {
            // Only the first object given a name is registered; a later object with the same name
            // still gets the name, but the map keeps pointing at the earlier GameObject until that
            // one is destroyed.
            lock (lockObj)
            if (!string.IsNullOrEmpty(value) && !InstantiatedNodes.ContainsKey(value))
            {
                InstantiatedNodes.Add(value, gameObject);
            }
            _apiObjectName = value;
        }
    }
    static Dictionary<string, GameObject> InstantiatedNodes = new Dictionary<string, GameObject>();
    static object lockObj = new object();

    public static bool TryToGetAPINode(string nodeName, out GameObject apiNode)
    {
        apiNode = null;
        if (string.IsNullOrEmpty(nodeName))
            return false;
        
        lock (lockObj)
            return InstantiatedNodes.TryGetValue(nodeName, out apiNode);
    }

    public abstract bool IsNodeDone();

    static AudioPlayer mainAudio;
    public void PlayMainAudioClip(string clipName)
    {
        // The player is found by GameObject name once and cached in a static field shared by all
        // nodes; while it is missing, each call searches again and logs an error instead of
        // playing.
        if (mainAudio == null)
        {
            var audio = GameObject.Find("MainAudioPlayer");
            if (audio != null)
                mainAudio = audio.GetComponent<AudioPlayer>();
            if (mainAudio == null)
            {
                ULogger.Error().Invoke("Could not find GameObject named: 'MainAudioPlayer'");
                return;
            }
        }

        mainAudio.PlayClip(clipName, true);
    }

    public void LogAnalytics(string nameOfLog)
    {
        AnalyticsLogger.AddLog(nameOfLog);
    }

    public object loadingData;
    public string[] analyticsToLogOnStart;
    protected bool isDestroyed = false;

    protected virtual void OnAwake() { }
    /// <summary>
    /// Overrides must call the base method, or the names in analyticsToLogOnStart are not logged.
    /// </summary>
    protected virtual void OnStart() {
        LogAnalyticsOnStart();
    }
    protected virtual void OnEnabledCalled(){}
    protected virtual void OnDisableCalled(){}
    protected virtual void OnDestroyedCalled(){}

    void Awake()
    {
        OnAwake();
    }

    void Start()
    {
        OnStart();
    }

    void OnEnable()
    {
        OnEnabledCalled();
    }

    void OnDisable()
    {
        OnDisableCalled();
    }

    void OnDestroy()
    {
        // Set before the hook runs so OnDestroyedCalled and any later callback can tell the object
        // is going away.
        isDestroyed = true;
        OnDestroyedCalled();
        // Removes the entry for this name only when this object registered it.
        if (InstantiatedNodes == null || string.IsNullOrEmpty(apiObjectName))
            return;

        GameObject registered;
        lock (lockObj)
            if (InstantiatedNodes.TryGetValue(apiObjectName, out registered) && registered == gameObject)
                InstantiatedNodes.Remove(apiObjectName);
    }

    private void LogAnalyticsOnStart()
    {
        if (analyticsToLogOnStart == null)
            return;

        foreach (var analName in analyticsToLogOnStart)
            LogAnalytics(analName);
    }
}
