/*
 * Keeps a process-wide registry from node names to their configured entries, so a name from local
 * configuration or a server message can be turned into a prefab to instantiate. Each entry
 * registers itself through AddNameToLookup, lookups go through GetApiNodeDataByName, and
 * LoadNewInstance creates the scene object and hands it the name and payload. Access to the shared
 * dictionary takes lockObject, and ResetNodeData drops the whole registry, so entries must
 * register again before a lookup can succeed.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class APINodeData {

    public string nodeName;
    public APINodeObject prefab;
    public bool isLocalNode;
    public bool isDisabled;
    public bool isStartUpNode;

    private APINodeObject _currentInstance = null;

    /// <summary>
    /// Null until the first AddNameToLookup call; lookups made before that, or after ResetNodeData,
    /// log an error and return null.
    /// </summary>
    private static Dictionary<string, APINodeData> nodesByName = null;

    private static object lockObject = new object();
    public static void ResetNodeData()
    {
        lock (lockObject)
            nodesByName = null;
    }

    public static APINodeData GetApiNodeDataByName(string name)
    {
        if (string.IsNullOrEmpty(name) || nodesByName == null)
        {
            ULogger.Error().Invoke("GetApiNodeDataByName failed: name = " + name + "; nodesByName = " + nodesByName);
            return null;
        }
        APINodeData returnValue = null;

            lock (lockObject)
                if (!nodesByName.TryGetValue(name, out returnValue))
                    switch (name)
                    {
                        case "Popup_AskFriends":
                        case "Popup_InviteReminder": //This popup is no longer in use
                            ULogger.Warning().Invoke(name + " is obsolete and will not be handled in this client.");
                            return null;
                
                        default:
                            ULogger.Error().Invoke(name + " was not found in lookup table!");
                            return null;
                    }

        return returnValue;
    }

    public bool IsNodeDone
    {
        get
        {
            // True when there is nothing to wait for: a disabled entry, no instance loaded yet, or
            // an instance that reports itself done.
            return isDisabled || _currentInstance == null || _currentInstance.IsNodeDone();
        }
    }

    public APINodeObject LoadedInstance
    {
        get
        {
            return _currentInstance;
        }
    }

    public bool LoadNewInstance(object data = null)
    {
        if (isDisabled)
        {
            return false;
        }

        // A node without a prefab gets no instance; the error below is logged and false returned.
        _currentInstance = prefab != null ? UnityEngine.Object.Instantiate<APINodeObject>(prefab) : null;
        // apiObjectName is set after Instantiate returns, and its setter adds the new GameObject
        // to the instance registry under nodeName; an active prefab's OnAwake runs before these
        // two fields are set, so it cannot read them.
        if (_currentInstance != null)
        {
            _currentInstance.apiObjectName = nodeName;
            _currentInstance.loadingData = data;
        }

        if (_currentInstance != null)
            ULogger.Warning().Invoke("ApiNode: '" + nodeName + "' instantiated!");
        else
            ULogger.Error().Invoke("ApiNode: '" + nodeName + "' could not be instantiated!");

        return _currentInstance != null;
    }

    public void AddNameToLookup()
    {
        if (string.IsNullOrEmpty(nodeName))
        {
            ULogger.Error().Invoke("ApiNodeData can not be initialized properly without a unique node name! Please set one in the inspector.");
            return;
        }
            lock (lockObject)
            {
                if (nodesByName == null)
                    nodesByName = new Dictionary<string, APINodeData>();

                APINodeData tempNodeData = null;
                // A second entry with the same name replaces the first, so the last one registered
                // wins every later lookup.
                if (nodesByName.TryGetValue(nodeName, out tempNodeData))
                {
                    ULogger.Warning().Invoke("Duplicated ApiNodeData: '" + nodeName + "'. ApiNodeData must be uniquely named! Replacing previous with new.");
                    nodesByName[nodeName] = this;
                }
                else
                    nodesByName.Add(nodeName, this);
            }
    }
}
