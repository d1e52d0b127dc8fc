/*
 * NamedPrefab pairs a name with a prefab, and LoadedPrefabAssets indexes an array of them by name.
 * The index is built once, either in the list constructor or lazily by Init on the first
 * GetGameObject. That lazy path also indexes arrays that serialization fills in after
 * construction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


[Serializable]
public class NamedPrefab
{
    public string name;
    public GameObject prefab;
    public AssetBundleRequest assetRequest;

    public NamedPrefab ()
    {
    }
}


[Serializable]
public class LoadedPrefabAssets
{
	public string assetID;
	public NamedPrefab[] namedPrefabs;

	Dictionary<string, GameObject> gameObjects = new Dictionary<string, GameObject>();

	bool initWasCalled;

	public LoadedPrefabAssets()
	{
		Init();
	}

	public LoadedPrefabAssets(List<NamedPrefab> namedPrefabs)
	{
		// A null list leaves namedPrefabs null, so every lookup returns null.
		if (namedPrefabs == null)
			return;
		
		initWasCalled = true;	

		this.namedPrefabs = namedPrefabs.ToArray ();

		foreach (NamedPrefab namedPrefab in namedPrefabs)
		{
			// Duplicate names throw from Dictionary.Add.
			gameObjects.Add (namedPrefab.name, namedPrefab.prefab);
		}
	}

	public GameObject GetGameObject(string prefabName)
	{
		GameObject go = null;
		Init();
		if (gameObjects.TryGetValue (prefabName, out go))
			return go;
		else
			return null;
	}

	void Init()
	{
		if (initWasCalled == true || namedPrefabs == null)
			return;

		initWasCalled = true;

		foreach (NamedPrefab namedPrefab in namedPrefabs)
		{
			gameObjects.Add (namedPrefab.name, namedPrefab.prefab);
		}
	}
}
