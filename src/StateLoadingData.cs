/*
 * Serializable holder for the names of scenes to load.
 */
using System;

[Serializable]
public class StateLoadingData 
{
    public string[] scenesToLoad;
}
