/*
 * Keeps process-wide prefab caches in static dictionaries, one keyed by asset bundle ID and one
 * keyed by plain name. The first instance fills them from its inspector arrays in Awake. Lookups
 * through GetGameObjectAsset also unload the other table bundles. DownloadMissingTableAssetBundle
 * drives an event chain on AssetBundleManager: the download finishes, the "Tables" prefab names
 * are loaded, and the result goes to onProgressUpdated. DisposeAllAssets clears both caches,
 * refills them from the inspector arrays and unloads all bundles.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssetsLoader : MonoBehaviour 
{
	static AssetsLoader instance;

	static Dictionary<string, LoadedPrefabAssets> existingPrefab = new Dictionary<string, LoadedPrefabAssets>();
	static Dictionary<string, GameObject> existingGeneralPrefabs = new Dictionary<string, GameObject>();

	public bool usePreBuiltAssetsIfExisting;

	public LoadedPrefabAssets[] loadedPrefabs;
	public NamedPrefab[] generalNamedPrefabs;

	void Awake()
	{
		if (instance != null)
		{
			// Destroy(this) removes only the duplicate component. Its GameObject and the caches
			// filled by the first instance stay in place.
			Destroy (this);
			return;
		}

		instance = this;
		
		Init();
	}

	void Init()
	{
		if (usePreBuiltAssetsIfExisting == false)
			return;

		if (loadedPrefabs == null)
			return;

		// Each dictionary is filled only while it is empty, so the second Init run from
		// DisposeAllAssets repopulates it without hitting existing keys. Dictionary.Add still
		// throws if two inspector entries share an assetID or a name.
		if(existingPrefab.Count == 0)
		{
			foreach(LoadedPrefabAssets loadedPrefabAsset in loadedPrefabs)
			{
				existingPrefab.Add (loadedPrefabAsset.assetID, loadedPrefabAsset);
			}
		}

		if(existingGeneralPrefabs.Count == 0)
		{
			// This loop is reached only when loadedPrefabs is non-null, because the earlier return
			// also skips the general prefabs.
			foreach(NamedPrefab namedPrefab in generalNamedPrefabs)
			{
				existingGeneralPrefabs.Add (namedPrefab.name, namedPrefab.prefab);
			}
		}				
	}

	public static GameObject GetPrefabByNameAndBundleNameAndInstantiateIt(string prefabName, string assetBundleName)
	{
		// A null bundle name returns null without logging. A missing prefab returns null after
		// logging an error.
		if(assetBundleName == null)
		{
			return null;
		}
		
		GameObject source = GetGameObjectAsset (assetBundleName, prefabName);
		if(source == null)
		{
			ULogger.Error().Invoke("CRITICAL ERROR! The  prefab '" + prefabName + "' was not found. You have a serious bug in the flow. This should not happen at any situation.");
			return null;
		}
		else
		{
			return Object.Instantiate(source);
		}
	}
	
	public static void SetGameObjectsAsset(string assetBundleName, List<NamedPrefab> namedPrefabs)
	{
		if (namedPrefabs == null)
			return;

		LoadedPrefabAssets loadedPrefabObjects = null;

		// An existing entry for the bundle is kept as it is, so a new prefab list for an already
		// registered bundle has no effect.
		if (existingPrefab.TryGetValue (assetBundleName, out loadedPrefabObjects) == false)
		{
			loadedPrefabObjects = new LoadedPrefabAssets(namedPrefabs);

			existingPrefab.Add (assetBundleName, loadedPrefabObjects);
		}

		existingPrefab[assetBundleName] = loadedPrefabObjects;
	}

	public static GameObject GetGameObjectAsset(string assetBundleName, string nameOfGameObject)
	{
		LoadedPrefabAssets loadedPrefabObjects = null;

		if (existingPrefab.TryGetValue (assetBundleName, out loadedPrefabObjects))
		{
			// Reading any asset from a table bundle first evicts the other table bundles.
			DisposeAllRoomAssetsButGivenRoomAsset(assetBundleName);

			return loadedPrefabObjects.GetGameObject (nameOfGameObject);
		}
		else
			return null;
	}

	public static void DisposeAllAssets()
	{
		List<string> keysToRemove;
		if(existingPrefab != null)
		{
			keysToRemove = new List<string>(existingPrefab.Keys);
			foreach(string keyToRemove in keysToRemove)
			{
                ULogger.Info().Invoke(keyToRemove + " to be unloaded from memory");
				existingPrefab.Remove (keyToRemove);
			}

			existingPrefab = new Dictionary<string, LoadedPrefabAssets>();
		}

		if(existingGeneralPrefabs != null)
		{
			keysToRemove = new List<string>(existingGeneralPrefabs.Keys);
			foreach(string keyToRemove in keysToRemove)
			{
                ULogger.Info().Invoke(keyToRemove + " to be unloaded from memory");
				existingGeneralPrefabs.Remove (keyToRemove);
			}

			existingGeneralPrefabs = new Dictionary<string, GameObject>();
		}

        // Init refills the caches from the inspector arrays, so those prefabs survive a full
        // dispose while bundles added through SetGameObjectsAsset do not. This call needs an
        // AssetsLoader to have run Awake, so that instance is set.
        instance.Init();

		AssetBundleManager.UnloadAllAssetBundles();

		AssetBundlesTextureManager.KillObject();
	}

	static void DisposeAllRoomAssetsButGivenRoomAsset(string roomAssetBundleName)
	{
		// Eviction runs only for names that contain "table" but not "tabletutorial". For example,
		// reading from "table_red" removes and unloads "table_blue". It keeps "table_red",
		// "tabletutorial" and every bundle without "table" in its name.
		if(!roomAssetBundleName.Contains("table") || roomAssetBundleName.Contains("tabletutorial"))
			return;

		// The keys are copied first because removing entries while enumerating the dictionary
		// would throw.
		List<string> keysToRemove = new List<string>(existingPrefab.Keys);

		foreach(string keyToRemove in keysToRemove)
		{
			if(keyToRemove.Contains("table") && keyToRemove != roomAssetBundleName && !keyToRemove.Contains("tabletutorial"))
			{
                ULogger.Info().Invoke(keyToRemove + " to be unloaded from memory");
				existingPrefab.Remove (keyToRemove);
				AssetBundleManager.UnloadAssetBundleByName(keyToRemove, true);
			}
		}
	}

    public static GameObject GetPrefabAsset(string nameOfGameObject)
    {
        GameObject presetObject = null;

        if (existingGeneralPrefabs.TryGetValue(nameOfGameObject, out presetObject))
        {
            return presetObject;
        }
        else
            return null;
    }

    public static void SetGeneralNamedAsset(string nameOfGameObject, GameObject prefab)
    {
        // Only names that were registered from generalNamedPrefabs can be replaced. An unknown
        // name just logs a warning.
        if(existingGeneralPrefabs.ContainsKey(nameOfGameObject))
        {
            existingGeneralPrefabs[nameOfGameObject] = prefab;
            // The inspector array is updated as well, so the replacement survives the refill that
            // Init performs after DisposeAllAssets.
            foreach (NamedPrefab item in instance.generalNamedPrefabs)
            {
                if(string.Compare(item.name, nameOfGameObject) == 0)
                {
                    item.prefab = prefab;
                }
            }
        }
        else
        {
            ULogger.Warning().Invoke("You must define a GeneralNamedPrefab name during dev time in order to add new ones at runtime.");
        }
    }

    public static void DownloadMissingTableAssetBundle(string assetID, System.Object data = null)
    {
        // Each call subscribes once to all four events: an earlier call's subscriptions are removed first.
        AssetBundleManager.onAssetBundleDownloadingDone -= HandleAssetBundleDownloadDone;
        AssetBundleManager.onAssetBundleDownloadingFailed -= HandleAssetBundleDownloadFailed;
        AssetBundleManager.onAssetBundleLoadingDone -= OnLoadedAssetsReady;
        AssetBundleManager.onAssetBundleLoadingFailed -= HandleAssetsLoadingFailed;
        AssetBundleManager.onAssetBundleDownloadingDone += HandleAssetBundleDownloadDone;
        AssetBundleManager.onAssetBundleDownloadingFailed += HandleAssetBundleDownloadFailed;
        AssetBundleManager.onAssetBundleLoadingDone += OnLoadedAssetsReady;
        AssetBundleManager.onAssetBundleLoadingFailed += HandleAssetsLoadingFailed;
        AssetBundleManager.DownloadAssetBundle(assetID, data);
    }

    private static void HandleAssetBundleDownloadDone(System.Object data)
    {
        ULogger.Info().Invoke("HandleAssetBundleDownloadDone");

        // The download event delivers an untyped payload. Any payload that is not an
        // AssetBundleRef is handled as a loading failure.
        AssetBundleRef assetBundleRef = data as AssetBundleRef;
        if (assetBundleRef != null)
        {
            // Only the prefab names listed under "Tables" are loaded from the downloaded bundle.
            string[] names = AssetBundleManager.PrefabsByBundleListType["Tables"].names;
            AssetBundleManager.LoadAssets(names, assetBundleRef);
        }
        else
        {
            ULogger.Error().Invoke("data was not of AssetBundleRef type!");
            HandleAssetsLoadingFailed(data);
        }
    }

    private static void HandleAssetBundleDownloadFailed(System.Object data)
    {
        ULogger.Error().Invoke("HandleAssetBundleDownloadFailed!");
        // -1 reports failure to progress listeners, if any are left. A successful load reports 2.
        if (AssetBundleManager.onProgressUpdated != null)
            AssetBundleManager.onProgressUpdated(AssetBundleManager.FAILED_DOWNLOAD);
    }

    private static void HandleAssetsLoadingFailed(System.Object data)
    {
        ULogger.Error().Invoke("HandleAssetsLoadingFailed!");
        if (AssetBundleManager.onProgressUpdated != null)
            AssetBundleManager.onProgressUpdated(AssetBundleManager.FAILED_DOWNLOAD);
    }

    private static void OnLoadedAssetsReady(AssetBundleRef assetBundleRef)
    {
        ULogger.Info().Invoke("OnLoadedAssetsReady");

        if (assetBundleRef == null)
        {
            ULogger.Error().Invoke("OnLoadedAssetsReady error due to null references! assetBundleRef = " + assetBundleRef);
            AssetBundleManager.onProgressUpdated(AssetBundleManager.FAILED_DOWNLOAD);
            return;
        }

        if (AssetBundleManager.onProgressUpdated != null)
            AssetBundleManager.onProgressUpdated(AssetBundleManager.COMPLETED_LOADING);
    }
}
