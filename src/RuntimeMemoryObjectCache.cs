/*
 * Stores objects by url in a dictionary guarded by one lock, so adds and lookups from different
 * threads do not interleave. When an add pushes the count past 100, the whole dictionary is
 * replaced by an empty one instead of evicting single entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class RuntimeMemoryObjectCache<T>
{
    private const int limitSavedObjects = 100;
    private Dictionary<string, T> objectsInRunTimeMemory;
    private object hashLock = new object();

    public RuntimeMemoryObjectCache()
    {
        lock (hashLock)
        {
            objectsInRunTimeMemory = new Dictionary<string, T>();
        }
    }

    //Memory Cache methods
    public T GetImageByUrlName(string url)
    {
        T loadedObject;
        lock (hashLock)
        {
            // A miss leaves loadedObject at default(T), which is null for reference types such as
            // Sprite, and logs it. A null url makes the dictionary throw.
            if (!objectsInRunTimeMemory.TryGetValue(url, out loadedObject))
            {
                ULogger.Info().Invoke("No object in memory yet for " + url);
            }
        }

        return loadedObject;
    }

    public void AddImageToMemory(string url, T obj)
    {
        lock (hashLock)
        {
            // A second add for the same url is ignored, so the first object stays.
            if (!objectsInRunTimeMemory.ContainsKey(url))
            {
                objectsInRunTimeMemory.Add(url, obj);

                // For example, the 101st distinct url is added and then discarded together with
                // the other 100 entries.
                if (objectsInRunTimeMemory.Count > limitSavedObjects)
                {
                    objectsInRunTimeMemory = new Dictionary<string, T>();
                }
            }
        }
    }
}
