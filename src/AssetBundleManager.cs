using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary> This class is useful for handling operations on asset bundles.
/// The bundle is downloaded, unloaded ot cashed with this class.</summary>
public class AssetBundleManager : MonoBehaviour
{
	// Delegates:
	public delegate void OnAssetBundleDownloadingDone(AssetBundleRef assetBundle);

	public delegate void OnAssetBundleDownloadingFailed(object data);

	public delegate void OnAssetBundleLoadingDone(AssetBundleRef assetBundle);

	public delegate void OnAssetBundleLoadingFailed(object data);

	public delegate void UpdateProgress(float progress);

	public delegate void OnAssetListReceived();

	public const float FAILED_DOWNLOAD = -1f;
	public const float CANCELED_DOWNLOAD = -2f;
	public const float COMPLETED_DOWNLOAD = 1f;
	public const float COMPLETED_LOADING = 2f;
	public static QualityAssetVariant ScreenVariant { get; private set; }

	/// <summary> A static container for the singleton pattern</summary>
	private static AssetBundleManager instance;

	// Holds references to existing - already downloaded asset bundles. In use too.
	private static Dictionary<string, AssetBundleRef> dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();

	/// <Summary> Holds references to active downloads</summary>
	private static List<AssetBundleRef> activeAssetBundleRefProcesses = new List<AssetBundleRef>();

	/// <Summary> Holds references to the prefab names left to be loaded from Asset bundles</summary>
	private static Dictionary<string, AssetBundlePrefabNames> dictAssetBundlePrefabNames = new Dictionary<string, AssetBundlePrefabNames>();
	public static Dictionary<string, AssetBundlePrefabNames> PrefabsByBundleListType
	{
		get { return dictAssetBundlePrefabNames; }
	}

	public static string AvatarsPath
	{
		get
		{
			// Returns null until GetAssetsFolderVersionFromAssetsJson has parsed the assets json,
			// and while the assets url is missing.
			if (_projectDefs == null)
				return null;
			APIData data = APIData.GetInstance();
			if (data == null ||
				data.configuration==null ||
				data.configuration.assets==null ||
				string.IsNullOrEmpty(data.configuration.assets.assets_url))
				return null;

			return data.configuration.assets.assets_url + _projectDefs.avatarsPath;
		}
	}

	//or else add more of these
	public const string PLATFORM_IOS = "iOS";
	public const string PLATFORM_ANDROID = "Android";
	public const string PLATFORM_WEBGL = "WebGL";

	// The currently used platform. Set this manually when switching build platform.
	public const string PLATFORM = PLATFORM_ANDROID;


	//all files should be pushed to this url, when built
	private const string ASSET_BUNDLE_FOLDER = "/Production/"; // Folder on the web server containing the AssetBundles
	private const string ASSET_BUNDLE_FOLDER_BASE_NAME = "AssetBundles_";

	private const string ASSET_BUNDLE_LIST = "AssetBundleInfo_" + PLATFORM + ".json"; // Just a text file generated with the AssetBundle build script.

	// The prefab that holds references to asset prefabs. Useful for PreloadAssets
    public AssetBundlePrefabNames[] assetBundlesPrefabNames;


	private const float TIMEOUT_GET_LIST = 10f; // If no progress on request after these seconds - we give up. 
	private const float TIMEOUT_ASSET_BUNDLE_DOWNLOAD = 120; // how many seconds to wait before cancelling asset bundle download
															 // Caching settings
	private const int SECONDS_UNTIL_EXPIRED_UNUSED = 24 * 60 * 60 * 14; 	// 2 weeks caching period for bundles.
	private const long MAX_BYTES_FOR_CACHE = 512 * 1000 * 1000; // 512 MEGAbytes maximum. This is the cap.

	private static AssetBundleList assetBundleList;

	public static OnAssetBundleDownloadingDone onAssetBundleDownloadingDone;
	public static OnAssetBundleDownloadingFailed onAssetBundleDownloadingFailed;

	public static OnAssetBundleLoadingDone onAssetBundleLoadingDone;
	public static OnAssetBundleLoadingFailed onAssetBundleLoadingFailed;

	public static UpdateProgress onProgressUpdated;


	public static OnAssetListReceived onAssetListReceived;


	private static AssetsVersions _projectDefs; //stores the data about all assets versions

	private AssetBundleRef lastDownloadedAssetBundle;
	private bool listIsReadyAndValid;

	static Dictionary<string, int> vo;

	/// <summary> Only acts on awake. Instantiate the instance for singleton pattern.</summary>
	void Awake()
	{
		// Only the first instance survives. Later copies remove just this component, so their
		// GameObject stays alive.
		if (instance != null)
		{
			Destroy(this);
			return; //cannot instily destroy a component, so on next frame it should be garbage-collected
		}

		instance = this;
		ConfigureCaching();

		// Set up dictionary
		if (dictAssetBundlePrefabNames.Count==0)
		{
			foreach (AssetBundlePrefabNames bundle in assetBundlesPrefabNames)
			{
				dictAssetBundlePrefabNames.Add(bundle.bundleTypeName, bundle);
			}
		}

		// Decide which asset variant we should use for this screen.
		if (Screen.width < Definitions.MAX_WIDTH_OF_SD)
		{
			ScreenVariant = QualityAssetVariant.SD;
		}
		else
		{
			ScreenVariant = QualityAssetVariant.HD;
		}
	}
	
	/// <summary> Cancels all active downloads. </summary>
	public static void CancelAllActiveDownloads()
	{
		// Marks every pending download dead, so its coroutine stops waiting on the next frame. The
		// list is then replaced, not cleared, so later Remove calls from those coroutines find
		// nothing.
		foreach (AssetBundleRef abRef in activeAssetBundleRefProcesses)
		{
			abRef.KillRef();
		}
		activeAssetBundleRefProcesses = new List<AssetBundleRef>();
	}

	/// <summary> Get's the URL for the AssetBundle</summary>
	public static string AssetBundleURL()
	{
		string url = string.Empty;

		APIData data = APIData.GetInstance();
		// On missing configuration this returns an empty string. Callers still append their path
		// to it, so the maintenance popup is the only signal of the failure.
		if (data==null || data.configuration == null || data.configuration.assets == null || string.IsNullOrEmpty(data.configuration.assets.configuration2))
		{
			ULogger.Error()("Can not load asset bundles without available configuration data.");
		    StateProcessor.ShowLocalPopup("Popup_Maintenance", true);
			return url;
		}

		string assetBundlesSubFolder = GetAssetsFolderVersionFromAssetsJson(data.configuration.assets.configuration2);

		// Example: assets_url + "AssetBundles_7" + "/Production/" when the json has no
		// assetBundlesPath and maps the client version to 7.
		url = data.configuration.assets.assets_url + assetBundlesSubFolder + ASSET_BUNDLE_FOLDER;

		ULogger.Warning()("Will look for assets in url = " + url );
		return url;
	}

	
	/// <summary> Getter for the instance</summary>
	public static AssetBundleManager GetInstance() { return instance; }




	public AssetBundleList AssetsList
	{
		get
		{
			if (assetBundleList == null)
				ULogger.Error()("Requesting the assetBundleList before it was set from the server will cause critical errors!");
			
			return assetBundleList;
		}
	}
	
	/// <Summary> Gets an asset bundle object from all in memory Asset bundles</summary>
	/// <returns> Returns an asset bundle for a specific url or hash on success. null on failure.</returns>
	public static AssetBundle GetAssetBundle(string url, UnityEngine.Hash128 hash)
	{
		// Bundles are keyed by url followed by the hash text. Unload and DownloadAssetBundle build
		// the same key.
		string keyName = url + hash.ToString();
		
		AssetBundleRef abRef;
		if (dictAssetBundleRefs.TryGetValue(keyName, out abRef))
		{
			return abRef.assetBundle;
		}
		
		return null;
	}
	
	/// <Summary> This method will load prefabs from a AssetBundle asynchronously
	/// using the given prefab names, one at a time.</summary>
	/// <param name="nameOfPrefabs">The prefab names.</param>
	/// <param name="assetBundleRef">The downloaded asset bundle.</param>
	public static void LoadAssets(string[] nameOfPrefabs, AssetBundleRef assetBundleRef)
	{
		ULogger.Info()("LoadAssets!");

		if (nameOfPrefabs == null || assetBundleRef == null)
			return;

		
		List<NamedPrefab> namedPrefabs = new List<NamedPrefab>(nameOfPrefabs.Length);
		foreach(string name in nameOfPrefabs)
		{
			NamedPrefab namedPrefab = new NamedPrefab();
			namedPrefab.name = name;
			namedPrefabs.Add(namedPrefab);
		}

		// Needs Awake to have run first, because instance is used without a null check.
		instance.LoadAssets(namedPrefabs, assetBundleRef);
	}

	private static string GetAssetsFolderVersionFromAssetsJson(string assetsJson)
	{
		if (string.IsNullOrEmpty(assetsJson))
		{
            ULogger.Error()("This is a big deal. Without assetsJson we can not download AssetBundles.");
		    StateProcessor.ShowLocalPopup("Popup_Maintenance", true);
		    return string.Empty;
		}

		var settings = new Newtonsoft.Json.JsonSerializerSettings
		{
			TypeNameHandling = Newtonsoft.Json.TypeNameHandling.All
		};

        string assetBundlesSubFolder = string.Empty;
		_projectDefs = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetsVersions>(assetsJson);
		int assetsFolderVersion = -1;

		// The client version must appear in clientAssetsVersion. Otherwise there is no folder to
		// download from and an empty string is returned.
		if (_projectDefs == null || _projectDefs.clientAssetsVersion == null || !_projectDefs.clientAssetsVersion.TryGetValue(APIData.clientVersion, out assetsFolderVersion))
		{
			ULogger.Error()("Critical Error! AssetsVersions was empty of relevant data to fetch the assetsFolderVersion which is set to:"+ assetsFolderVersion);
			StateProcessor.ShowLocalPopup("Popup_Maintenance", true);
			return string.Empty;
		}

		if (!string.IsNullOrEmpty(_projectDefs.assetBundlesPath))
		{
			assetBundlesSubFolder = _projectDefs.assetBundlesPath;
		}
		else
		{
			assetBundlesSubFolder = ASSET_BUNDLE_FOLDER_BASE_NAME;
		}

		// The folder version is appended straight to the base name with no separator.
		assetBundlesSubFolder += assetsFolderVersion.ToString();
		return assetBundlesSubFolder;
	}

	
	private void LoadAssets(List<NamedPrefab> namedPrefabs, AssetBundleRef assetBundleRef)
	{
		if (assetBundleRef == null)
		{
			ULogger.Error()("assetBundleRef is null!");
			if (onAssetBundleLoadingFailed != null) { onAssetBundleLoadingFailed(null); }
			return;
		}

		if (namedPrefabs == null || namedPrefabs.Count < 1)
		{
			ULogger.Error()("namedPrefabs has no objects!");
			if (onAssetBundleLoadingFailed != null) { onAssetBundleLoadingFailed(assetBundleRef.data); }
			return;
		}

		StartCoroutine(WaitWhileLoadingAssets(namedPrefabs, assetBundleRef));
	}

	public static void Unload(string url, UnityEngine.Hash128 hash, bool allObjects = true)
	{
		string keyName = url + hash.ToString();
		Unload(keyName, allObjects);
	}
	
	public static void Unload(string urlWithHash, bool allObjects = true)
	{
		AssetBundleRef bundle;
		if (dictAssetBundleRefs.TryGetValue(urlWithHash, out bundle))
		{
			// Unload(true) also destroys objects already loaded from the bundle. Pass false to
			// keep prefabs that are in use.
			bundle.assetBundle.Unload(allObjects);
			bundle.assetBundle = null;
			ULogger.Warning()("Unloaded AssetBundle: " + urlWithHash);
			dictAssetBundleRefs.Remove(urlWithHash);
		}
	}

	public static void UnloadAllAssetBundles()
	{
		if (dictAssetBundleRefs == null || dictAssetBundleRefs.Count < 1)
			return;

		CancelAllActiveDownloads();
		foreach (KeyValuePair<string, AssetBundleRef> pair in dictAssetBundleRefs)
		{
			if (pair.Value != null)
				pair.Value.assetBundle.Unload(true);
			pair.Value.assetBundle = null;
		}

		dictAssetBundleRefs = new Dictionary<string, AssetBundleRef>();
	}

	/// <Summary> Will unload all asset bundles who has the exact supplied name.</summary>
	public static void UnloadAssetBundleByName(string assetBundleName, bool allObjects=true)
	{
		// The keys are copied first because Unload removes entries from the dictionary while this
		// loop runs.
		var keys = new List<string>(dictAssetBundleRefs.Keys);

		ULogger.Info()("UnloadAssetBundleByName: " + assetBundleName);

		foreach (string keyName in keys)
		{
			// This is a substring match on the url+hash key, so a short name can also unload other
			// bundles whose url contains it.
			if (keyName.Contains(assetBundleName))
			{
				Unload(keyName, allObjects);
			}
		}
	}

	public static void DownloadAssetBundleOnceListReady(string assetID, object data)
	{
		// Polls every 0.1 s until RequestAssetBundleList has succeeded. If the list is never
		// requested, the coroutine waits for ever.
		instance.StartCoroutine(instance.ContinueOnceListIsReady(assetID, data));
	}

    /// <Summary> This method will download an asset bundle using the specified 
    /// url and hash as the asset bundle identifier.</summary>
    public static void DownloadAssetBundle(string assetID, object data)
    {
        if (assetBundleList == null || assetBundleList.bundleDefinitions == null)
        {
            ULogger.Error()("Can not download asset bundle for asset id #" + assetID + ", as the list is not ready or existing!");
            if (onAssetBundleDownloadingFailed != null) { onAssetBundleDownloadingFailed(data); }
            return;
        }

        AssetBundleDefinitions definition;
        // The lookup uses the static availableAssets table, not assetBundleList itself; the list
        // only gates the call.
        if (AssetBundleDefinitions.availableAssets.TryGetValue(assetID, out definition))
        {
            // If no variant matches ScreenVariant, nothing is downloaded and the failure callback
            // fires.
            foreach (AssetVariantData variant in definition.variantData)
            {
                if (variant.variant == ScreenVariant)
                {
                    if (string.IsNullOrEmpty(variant.crc) || string.IsNullOrEmpty(variant.hash))
                    {
                        ULogger.Error()("Missing crc or hash for variant! of table no: " + assetID + ". Can not download asset!");
                        if (onAssetBundleDownloadingFailed != null) { onAssetBundleDownloadingFailed(data); }
                        return;
                    }

                    // Convert.ToUInt32 throws on non-numeric text or values above uint.MaxValue,
                    // and Hash128.Parse expects hex text.
                    uint crcCode = System.Convert.ToUInt32(variant.crc);
                    UnityEngine.Hash128 hash128 = Hash128.Parse(variant.hash);
                    // Example: <base url>Android_Assets/table1.unity3d.sd for definition name
                    // "table1" and extension "sd".
                    string url = AssetBundleURL() +"Android_Assets/"+ definition.name + ".unity3d." + variant.extension;

                    instance.StartCoroutine(instance.DownloadAssetBundle(url, hash128, crcCode, assetID, data));
                    
                    return;
                }
            }
            if (onAssetBundleDownloadingFailed != null) { onAssetBundleDownloadingFailed(data); }
        }
        else
        {
            ULogger.Error()("Can not download asset bundle '" + assetID + "' as no asset for was found!");
            if (onAssetBundleDownloadingFailed != null) { onAssetBundleDownloadingFailed(data); }
            return;
        }
    }


    private IEnumerator ContinueOnceListIsReady(string assetID, object data)
	{
		while (!listIsReadyAndValid)
			yield return new WaitForSeconds(.1f);

		DownloadAssetBundle(assetID, data);
	}


	/// <summary>Loads the prefabs listed for the bundle type of the given asset bundle. </summary>
	public void LoadAssetsFromAssetBundleRef(AssetBundleRef assetBundleRef)
	{
		ULogger.Info()("Handling HandleAssetBundleDownloadingDone of " + assetBundleRef.bundleTypeName + " with id: " + assetBundleRef.assetBundleName);

		AssetBundlePrefabNames bundlesPrefabNames = null;
		if (dictAssetBundlePrefabNames.TryGetValue(assetBundleRef.bundleTypeName, out bundlesPrefabNames))
		{
			LoadAssets(bundlesPrefabNames.names, assetBundleRef);
		}
        else
        {
            if (onAssetBundleLoadingFailed != null) { onAssetBundleLoadingFailed(assetBundleRef.data); }
        }
	}

	public void RequestListWithCoroutine()
	{
		// It is stopped by name so that repeated requests never run two list fetches at once.
		StopCoroutine("RequestList");
		StartCoroutine("RequestList");
	}
	/// <Summary> Fetches the AssetBundle list with AssetBundle informations. </summary>
	public static void RequestAssetBundleList()
	{
        // This replaces any handler set from outside, so only the ready flag is set when the list
        // arrives.
        onAssetListReceived = instance.ListOfAssetsIsReady;

        ULogger.Info()("RequestAssetBundleList called.");
		instance.RequestListWithCoroutine();
	}

	private void ConfigureCaching()
	{
		Caching.expirationDelay = SECONDS_UNTIL_EXPIRED_UNUSED ;
		Caching.maximumAvailableDiskSpace  = MAX_BYTES_FOR_CACHE ;
	}

	private void ListOfAssetsIsReady()
	{
		listIsReadyAndValid = true;
	}

	
	/// <Summary> Loads all assets from the asset bundle</summary>
	private IEnumerator WaitWhileLoadingAssets(List<NamedPrefab> namedPrefabs, AssetBundleRef assetBundleRef)
	{
		ULogger.Info()("WaitForLoadingAssets");

		bool unloadAllObjectsWhenDone = false;
		// SD prefabs are stored under their name with "_SD" appended. HD prefabs use the plain
		// name.
		string postfix = ScreenVariant == QualityAssetVariant.SD ? "_SD" : string.Empty;

		// Load each asset.
		foreach (NamedPrefab prefabLoading in namedPrefabs)
		{
			//Request data from Asset bundle
			ULogger.Info()("Loading asset named =" + prefabLoading.name + "; with postfix = "+ postfix);
			prefabLoading.assetRequest = assetBundleRef.assetBundle.LoadAssetWithSubAssetsAsync<GameObject>(prefabLoading.name + postfix);

			// Wait for Unity preloading onto the asset
			if (!prefabLoading.assetRequest.isDone)
			{
				yield return prefabLoading.assetRequest;
			}

			// Prefab with AssetBundle list received. Assign prefab to correct container
			if (prefabLoading.assetRequest.asset!=null)
			{
				// Any prefab that fails stops the loop. Already loaded entries are not registered
				// with AssetsLoader.
				prefabLoading.prefab = prefabLoading.assetRequest.asset as GameObject;;
			}
			else
			{
				ULogger.Error()("The loaded asset is empty (even though isDone==true)?!");
			}

			// Breakout of loading if not succesful
			if (prefabLoading.prefab == null)
			{
				ULogger.Error ()("The asset request returned an object which is not a GameObject");
				if (onAssetBundleLoadingFailed != null) { onAssetBundleLoadingFailed(assetBundleRef.data); }
				yield break;
			}
		}
        
		
		AssetsLoader.SetGameObjectsAsset(assetBundleRef.assetBundleName, namedPrefabs);

		if (onAssetBundleLoadingDone != null) { onAssetBundleLoadingDone(assetBundleRef); }
	}

	/// <Summary> This method serves to download the AssetBundles and to cache them. It also reports the download progress.</summary>
	private IEnumerator DownloadAssetBundle(string url, UnityEngine.Hash128 hash, uint crc, string assetID, object data)
	{
		var keyName = url + hash.ToString();
		var isVersionCached = Caching.IsVersionCached (url, hash);

        ULogger.Info ()("Looking for asset bundle: " + keyName);
		ULogger.Info ()("Is asset - " + url + " - cached? " + isVersionCached.ToString ());



		//Looking in active downloads if we already have this asset
		AssetBundleRef abRef=null;
		// A bundle already in memory is reported as done right away, without touching the cache or
		// the network.
		if (dictAssetBundleRefs.TryGetValue(keyName,out abRef))
		{
			lastDownloadedAssetBundle = abRef;
			if (onProgressUpdated != null) { onProgressUpdated(COMPLETED_DOWNLOAD); }
			if (onAssetBundleDownloadingDone != null) { onAssetBundleDownloadingDone(abRef); }
		}
		else
		{
			// There are two clocks. The 120 s total budget spans all retries. The 10 s stall timer
			// is reset whenever progress changes.
			float timeoutRequest = TIMEOUT_ASSET_BUNDLE_DOWNLOAD;
			float autoRetryTimeOut = TIMEOUT_GET_LIST;

			bool assetBundleDownloadingDone = false;
			// Up to 3 restarts after a stall, so 4 attempts at most, all within the 120 s budget.
			int retriesAllowed = 3;

			abRef = new AssetBundleRef(assetID, url, hash);
			activeAssetBundleRefProcesses.Add(abRef);

			while (!assetBundleDownloadingDone)
			{
				float limitTimeUntilRetry = autoRetryTimeOut;
				float previousProgress = 0f;

				using (WWW www = WWW.LoadFromCacheOrDownload (url, hash, crc))
				{
					while (!www.isDone && timeoutRequest > 0 && limitTimeUntilRetry > 0 && !abRef.IsDeadRef)
					{
						yield return null;
						timeoutRequest -= Time.deltaTime;
						limitTimeUntilRetry -= Time.deltaTime;
						if (previousProgress != www.progress) // felt new progress - reset retry timer
						{
							limitTimeUntilRetry = autoRetryTimeOut;
						}
						previousProgress = www.progress;
						if (onProgressUpdated != null && !(www.progress == COMPLETED_DOWNLOAD)) { onProgressUpdated(www.progress); }
					}

					// A dead ref stops the outer loop. The failure and done callbacks are not
					// called for it.
					if (abRef.IsDeadRef)	// in this case we have already used a better asset bundle. This is no longer required
					{
						assetBundleDownloadingDone = abRef.IsDeadRef;
					}

					// The post-decrement means a check made with 0 retries left fails and still
					// lowers the count below zero.
					if (abRef.IsDeadRef || (limitTimeUntilRetry <= 0 && retriesAllowed-- > 0))
					{
						// no longer required, or we hit auto retry timer but still have retries left. Will redo for loop
						if (onProgressUpdated != null && www.progress==COMPLETED_DOWNLOAD) { onProgressUpdated(CANCELED_DOWNLOAD); }
					}
					else // timed out without progress fill or some other serious error. Exit
					{
						assetBundleDownloadingDone = true;
						activeAssetBundleRefProcesses.Remove(abRef);

						// A download with no bundle (a file that does not load as one, or one given
						// up after its last stall) fails too, unless the same key is stored already.
						if (www.error != null || timeoutRequest <= 0 || (!dictAssetBundleRefs.ContainsKey(keyName) && www.assetBundle == null))
						{
							ULogger.Error()("Error downloading assetBundle " + url);
							if (timeoutRequest <= 0) { ULogger.Error()("Due to timeout! (of 60 seconds!)"); }
							else { ULogger.Error()("WWW error:" + www.error); }
							if (onProgressUpdated != null) { onProgressUpdated(FAILED_DOWNLOAD); }
							if (onAssetBundleDownloadingFailed != null) { onAssetBundleDownloadingFailed(data); }
						}
						else
						{
							// Only a successful download is stored. A second download of the same
							// key that finished later reports the stored bundle, as one already in
							// memory is reported above.
							AssetBundleRef storedRef;
							if (dictAssetBundleRefs.TryGetValue(keyName, out storedRef))
							{
								abRef = storedRef;
							}
							else
							{
								abRef.data = data;
								abRef.assetBundle = www.assetBundle;
								dictAssetBundleRefs.Add(keyName, abRef);
							}
							lastDownloadedAssetBundle = abRef;

							if (onProgressUpdated != null) { onProgressUpdated(COMPLETED_DOWNLOAD); }
							if (onAssetBundleDownloadingDone != null) { onAssetBundleDownloadingDone(abRef); }
						}
					}
				}
			}
		}
	}

	private IEnumerator RequestList()
	{
		// The random query value defeats HTTP caching so that the newest list is always fetched.
		string url = AssetBundleURL() + ASSET_BUNDLE_LIST + "?t=" + UnityEngine.Random.value.ToString();

		Dictionary<string,string> headers = CreateHeaders ();
		byte[] postData = null;

		// Repeat trying until a list is fetched.
		bool listFetched = false;
		bool isFirstTry = true;

		// There is no retry limit. It retries every second until the list parses, including while
		// the url is empty.
		do
		{
			if (!isFirstTry) { yield return new WaitForSeconds(1f); }
			isFirstTry = false;

			using (WWW www = new  WWW (url, postData, headers)) 
			{
				float timeoutRequest = TIMEOUT_GET_LIST;

				ULogger.Net()( "Requesting AssetBundle list from URL: " + url );

				while (!www.isDone && timeoutRequest > 0)
				{
					yield return null;
					timeoutRequest -= Time.deltaTime;
				}

				// A timed-out request is dropped without reading its response and then retried.
				if (timeoutRequest > 0)
				{
					listFetched = ProcessResponse(www);
				}
			}
		}
		while (!listFetched);


		if (listFetched && onAssetListReceived != null) { onAssetListReceived(); }
	}

	private static Dictionary<string, string> CreateHeaders()
	{
		return new Dictionary<string, string>()
		{
			{"Content-Type", "application/json"}
		};
	}

	private bool ProcessResponse(WWW www)
	{
		bool listFetched = false;
		if (www == null)
			return false;

		if (!string.IsNullOrEmpty(www.error))
		{
			ULogger.Error()("Error requesting AssetBundle list! www = " + www.error);
			ULogger.Error()("Error data = " + www.text);
			ParseWWWerror (www);
		}
		else
		{
			
			ULogger.Net()( "AssetBundle list Response data = " + www.text);
			listFetched = ParseAssetBundleListResponse (www.text);;
		}

		return listFetched;
	}

	private bool ParseAssetBundleListResponse(string jsonList)
	{
		bool listFetched=false;
		if (string.IsNullOrEmpty(jsonList))
		{
			return false;
		}

		try
		{
			assetBundleList = Newtonsoft.Json.JsonConvert.DeserializeObject<AssetBundleList>(jsonList);

			if (assetBundleList != null)
			{
				assetBundleList.PrintAllProperties();
				listFetched = true;
			}
		}
		catch (Exception e)
		{
			ULogger.Error()("Could not deserialize jsonList to TablesAssets. jsonList=" + jsonList+"; exception=" +e.ToString());
		}

		return listFetched;
	}

	private void ParseWWWerror(WWW www)
	{
		// The error code is the text before the first space, or the whole error when it has no
		// space.
		int firstSpace = www.error.IndexOf (" ");
		string errorCode = firstSpace < 0 ? www.error : www.error.Substring (0, firstSpace);
		ULogger.Error() ("Error code = " + errorCode);
		switch (errorCode)
		{
			default:
				ULogger.Error()("Unhandled www error #" + errorCode);
				break;
		}


		if (www.text == null)
		{
			ULogger.Error()("No text available in WWW.");
		}
		else
		{
			ULogger.Error()("No WWW text error: " + www.text);
		}
	}

}
