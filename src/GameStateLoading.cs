///  <summary>
///  此脚本功能：游戏锁屏时(登录、载入)对应的活动管理。注：有别于loadinLevelState
///  Script function: Lock screen game (login, load) corresponding to the state of manager. Note: Unlike loadinLevelState
///  </summary>

using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs the login and loading screen as a queue of steps: fetch the configuration, preload asset
/// bundles, show a welcome screen to first-time users, offer a Facebook connect, then log in. Each
/// step moves the queue on by calling ReadyForNextAction, either directly or later from a network,
/// asset or UI callback, and a Login response ends the state. Asset preloading walks
/// PreloadingAssets one bundle at a time. Each download or load callback, whether it succeeds or
/// fails, asks for the next entry until none is left, then unsubscribes and fades the loading bar.
/// </summary>
public class GameStateLoading : GameState
{
	[Serializable]
	public class PreloadingAsset
	{
		public string assetBundleName;
		public string[] prefabsNames;
		public bool download = true;
		public bool loadToMemory;
		public bool setInGeneralNamedPrefabList;
		public bool unloadAssetBundleAfterReady;
	}

	[Serializable]
	public class PreloadingAssets
	{
		public PreloadingAsset[] assetsToLoad;
		private int _totalToLoad;
		private PreloadingAsset lastDownloaded;
		/// <summary>
		/// Index of the entry last returned by GetNextToLoad; -1 means none has been returned yet,
		/// or the list has been finished.
		/// </summary>
		private int currentLoading = -1;

		// Getters
		public int AssetsAlreadyLoaded {
			get {
				// Also counts entries skipped because download is false, since it is the index,
				// not a tally of finished downloads.
				return currentLoading;
			}
		}

		private int TotalToLoad {
			get {
				return assetsToLoad != null ? assetsToLoad.Length : 0;
			}
		}

		/// <summary>
		/// With entries [A download, B no download, C download], the first call returns A (index
		/// 0), the second skips B and returns C (index 2), and the third returns null and resets to
		/// -1, so a later call starts over from A.
		/// </summary>
		public PreloadingAsset GetNextToLoad ()
		{
			while (++currentLoading < TotalToLoad && !assetsToLoad [currentLoading].download)
				;

			if (currentLoading < TotalToLoad) {
				lastDownloaded = assetsToLoad [currentLoading];
				return lastDownloaded;
			}

			currentLoading = -1;
			return null;
		}

		public bool LoadLastToMemory ()
		{
			// False until GetNextToLoad has returned an entry.
			return (lastDownloaded != null) ? lastDownloaded.loadToMemory : false;
		}
	}

	[Header("GameStateLoading")]
	public PreloadingAssets preloadingAssets;
	public Animator loaderAnim;
	public Animator background;
	public Animator loadingBar;
	public Animator welcomeScreen;
	public Animator facebookConnectScreen;
	public SmoothScrollBar scrollBar;

	private bool isFirstTimeUser;
	SocialConnection socialConnection;

    static GameStateLoading instance;


    #region Public API

    // Called by UI (next button on welcome screen)
    public void DoneWithWelcome()
	{
		// Started by name so that ShowWelcomeScreen can stop it with StopCoroutine by name.
		StartCoroutine("LateDisableGameObjects", welcomeScreen.gameObject);
		welcomeScreen.SetBool("FadeOut", true);
		// Releases the queue that DisplayWelcome held for a first-time user.
		ReadyForNextAction();
	}

	// Called by UI
	public void LoginToSocial()
	{
		SocialConnection.LoginToFacebook(HandleFacebookConnectLoggedIn);
	}

	// Called by UI
	public void ContinueToLobby()
	{
        ULogger.Info("ContinueToLobby from GameStateLoading!");
		StartCoroutine(LateDisableGameObjects(facebookConnectScreen.gameObject));
		facebookConnectScreen.SetBool("FadeOut", true);
		ReadyForNextAction();
	}

	#endregion

	#region GameState implementation

	protected override void OnAwake()
	{
		base.OnAwake();

		// If an instance is already registered, EndState runs on this new object, and this object
		// still becomes the registered instance.
		if (instance != null)
			EndState();
		instance = this;

		if (loaderAnim != null) 
			loaderAnim.SetBool("IsDone", false);
	}

	protected override void OnStart()
	{
		base.OnStart();

		var playerPrefKey = PlayerPreferences.FirstTimeUser.ToString();
		// A missing key defaults to 1, so a first launch counts as first-time; saving 0 below
		// makes later launches not count.
		isFirstTimeUser = (PlayerPrefs.GetInt(playerPrefKey, 1) == 1);

		if (isFirstTimeUser)
		{
			PlayerPrefs.SetInt(playerPrefKey, 0);
			PlayerPrefs.Save();
		}
	}

	protected override void AddActionsToState()
	{
		// The order matters: ConfigureService finds socialConnection, which DisplayFacebook uses,
		// and ConnectToService's login response ends the state.
		AddQueuedStateAction(ConfigureService);
		AddQueuedStateAction(PreDownloadAssets);
		AddQueuedStateAction(DisplayWelcome);
		AddQueuedStateAction(DisplayFacebook);
		AddQueuedStateAction(ConnectToService);
	}

	protected override void OnKilled()
	{
		if (socialConnection != null && socialConnection.onFacebookConnectInitialized != null) 
			socialConnection.onFacebookConnectInitialized = null;

		if (loaderAnim != null)
			loaderAnim.SetBool("IsDone", true);

        // Unity's overloaded equality treats a destroyed object as null, so the coroutine is not
        // started on a destroyed component.
        if (null != this)
            StartCoroutine(BelatedKill());
	}

	#endregion

	#region Some actions

	protected void ConfigureService()
	{
		// -1 (SleepTimeout.NeverSleep) keeps the screen awake during loading; ConnectToService sets
		// it back to -2 (SleepTimeout.SystemSetting).
		Screen.sleepTimeout = -1;
        ULogger.Info("ConfigureService");
		// This step ends only when HandleAPIDataWasSet receives the Configuration update.
		networkManager.Request(NetworkRequest.Config, null);
		socialConnection = FindObjectOfType<SocialConnection>();
	}

	protected void ConnectToService()
	{
		Screen.sleepTimeout = -2;
        ULogger.Info("ConnectToService");
		// Its response reaches HandleNetworkResponse, which ends the state.
		networkManager.RequestByAction(new ApiAction(Actions.Login), null);
	}

	protected void DisplayWelcome()
	{
        ULogger.Info("DisplayWelcome? isFirstTimeUser=" + isFirstTimeUser);
		// For a first-time user the queue waits until the welcome screen's button calls
		// DoneWithWelcome.
		if (isFirstTimeUser) 
			ShowWelcomeScreen();
		else
			ReadyForNextAction();
	}

	protected void DisplayFacebook()
	{
        ULogger.Info("DisplayFacebook");
		AnalyticsLogger.AddLog(AnalyticLogMessage.Login_Show, null);
		// The step completes through HandleFacebookConnectInitialized, either at once or after the
		// user acts on the connect screen.
		socialConnection.CheckIfReadyForLogin(HandleFacebookConnectInitialized);
	}

	#endregion

	#region Event Handlers

	protected override void HandleAPIDataWasSet(APIUpdateReceived updateType)
	{
        ULogger.Info("While loading - HandleAPIDataWasSet: " + updateType);
		switch (updateType)
		{
			case APIUpdateReceived.Configuration:
				// The configuration arriving completes the config step and moves the queue on.
				ReadyForNextAction();
				break;
		}
	}

	protected override void HandleAPIUpdate(APIUpdateReceived updateType)
	{
	}

	protected override void HandleNetworkResponse(NetworkRequest request, object data)
	{
		switch (request)
		{
		case NetworkRequest.Login:
			// Login is the last queued step, so its response closes the loading state.
			EndState();
			break;
		}
	}

	protected void PreDownloadAssets() {

		AssetBundleManager.RequestAssetBundleList ();

		loadingBar.gameObject.SetActive (true);

		// Subscribed before any bundle is requested, so progress from the first download reaches
		// the bar.
		AssetBundleManager.onProgressUpdated += OnProgressBarUpdated;

		var nextToLoad = preloadingAssets != null ?
			preloadingAssets.GetNextToLoad() : null;

		if (nextToLoad != null) {

			AssetBundleManager.onAssetBundleDownloadingDone 	+= HandleAssetBundleDownloadDone;
			AssetBundleManager.onAssetBundleDownloadingFailed 	+= HandleAssetBundleDownloadFailed;

			AssetBundleManager.onAssetBundleLoadingDone 		+= HandlePrefabLoadingDone;
			AssetBundleManager.onAssetBundleLoadingFailed 		+= HandlePrefabLoadingFailed;

			// The first bundle waits for the list requested above, while later bundles use
			// DownloadAssetBundle directly. The entry is passed as context and comes back as
			// AssetBundleRef.data in the handlers.
			AssetBundleManager.DownloadAssetBundleOnceListReady (nextToLoad.assetBundleName, nextToLoad);

		} else {
			// With nothing to preload, the bar is faded and the queue moves on.
			StartCoroutine (FadeLoadingBarAndContinue ());
		}
	}
	#endregion

	#region Raw code area

	void ShowWelcomeScreen ()
	{
        // Stops a fade-out started earlier by DoneWithWelcome, so the screen shown here is not
        // disabled by it.
        instance.StopCoroutine("LateDisableGameObjects");
		instance.welcomeScreen.gameObject.SetActive(true);
		AnalyticsLogger.AddLog(AnalyticLogMessage.Welcome_Show, null);
	}

	void HandleAssetBundleDownloadDone (object data)
	{
        ULogger.Info("HandleAssetBundleDownloadDone");

		var abRef = data as AssetBundleRef;

		if (abRef != null) 
		{
			var preLoadAssets = abRef.data as PreloadingAsset;
			if (preLoadAssets != null) 
			{
				var names = preLoadAssets.prefabsNames;
				AssetBundleManager.LoadAssets (names, abRef);
			}
			else
			{
                ULogger.Error("abRef.data as PreloadingAsset returned null! Can not load asset!");
				// A result without its PreloadingAsset context is handled like a failure, so that
				// bundle is skipped and the list moves on.
				HandlePrefabLoadingFailed (data);
			}
		} 
		else
		{
            ULogger.Error("data was not of AssetBundleRef type!");
			HandlePrefabLoadingFailed (data);
		}
	}

	void HandleAssetBundleDownloadFailed (object data)
	{
        ULogger.Error("HandleAssetBundleDownloadFailed!");
		if (data == null) 
		{
            ULogger.Error("HandleAssetBundleDownloadFailed. data is also missing");
		}
		HandlePrefabLoadingFailed (data);
	}

	void HandlePrefabLoadingFailed (object data)
	{
        ULogger.Error("HandlePrefabLoadingFailed!");
		if (data == null) 
		{
            ULogger.Error("HandlePrefabLoadingFailed. data is also missing");
		}

		// A failed bundle is skipped: the next one is downloaded, or loading goes on without it.
		var nextToLoad = preloadingAssets.GetNextToLoad();
		if (nextToLoad == null) 
		{
			AssetBundleManager.onAssetBundleDownloadingDone 	-= HandleAssetBundleDownloadDone;
			AssetBundleManager.onAssetBundleDownloadingFailed 	-= HandleAssetBundleDownloadFailed;
			AssetBundleManager.onAssetBundleLoadingDone 		-= HandlePrefabLoadingDone;
			AssetBundleManager.onAssetBundleLoadingFailed 		-= HandlePrefabLoadingFailed;
			AssetBundleManager.onProgressUpdated -= OnProgressBarUpdated;
			StartCoroutine (FadeLoadingBarAndContinue ());
		}
		else
			AssetBundleManager.DownloadAssetBundle (nextToLoad.assetBundleName, nextToLoad);
	}

	void OnProgressBarUpdated (float value)
	{
		// In case progress changed w/o the preloading context 
		// (done via other Asset Downloading methods)
		if (preloadingAssets == null || (preloadingAssets.assetsToLoad == null || preloadingAssets.assetsToLoad.Length <= 0))
			scrollBar.UpdateSize (value);

		// Otherwise blend progress value with the preloading progress
		else {
			var multiplier = 1.0f / preloadingAssets.assetsToLoad.Length;
			// Each entry gets an equal share of the bar. With 4 entries, AssetsAlreadyLoaded 1 and
			// value 0.5, this gives 0.25 * 1 + 0.25 * 0.5 = 0.375.
			var blended = (multiplier * preloadingAssets.AssetsAlreadyLoaded) + (multiplier * value);
			scrollBar.UpdateSize (blended);
		}
	}

	void HandlePrefabLoadingDone (AssetBundleRef assetBundleRef)
	{
        ULogger.Info("HandlePrefabLoadingDone");

		if (assetBundleRef == null) 
		{
            ULogger.Error("OnPrefabLoadingDone error due to null references! Can not start game!");
            return;
		}

		var preload = assetBundleRef.data as PreloadingAsset;

		// Instantiates each named prefab from the bundle and only logs the ones that fail.
		if (preload.loadToMemory) 
		{
			foreach(string prefabName in preload.prefabsNames)
			{
				// try Load the bundle asset
				var loadedGO = AssetsLoader.GetPrefabByNameAndBundleNameAndInstantiateIt(prefabName, preload.assetBundleName);

				if (loadedGO == null)
                    ULogger.Error("Could not load the '" + prefabName +"' prefab!");
				else
                    ULogger.Info (prefabName + " GameObject is loaded and ready for use.");
			}
		}

		// Store under a new name
		if (preload.setInGeneralNamedPrefabList) 
		{
			foreach(string prefabName in preload.prefabsNames)
			{
				// Registers each prefab that is found under its plain prefab name.
				var asset = AssetsLoader.GetGameObjectAsset(preload.assetBundleName,prefabName);
				
				if (asset != null)
					AssetsLoader.SetGeneralNamedAsset (prefabName, asset);
			}
		}

		if (preload.unloadAssetBundleAfterReady) 
		{
			// Runs after the instantiate and register steps above, which read from the bundle.
			AssetBundleManager.UnloadAssetBundleByName(preload.assetBundleName, false);
		}

		// Advancing here keeps the downloads sequential: each bundle is requested only after the
		// previous one has been loaded.
		var nextToLoad = preloadingAssets.GetNextToLoad();

		// on done 
		if (nextToLoad == null) 
		{
			AssetBundleManager.onAssetBundleDownloadingDone 	-= HandleAssetBundleDownloadDone;
			AssetBundleManager.onAssetBundleDownloadingFailed 	-= HandleAssetBundleDownloadFailed;

			AssetBundleManager.onAssetBundleLoadingDone 		-= HandlePrefabLoadingDone;
			AssetBundleManager.onAssetBundleLoadingFailed 		-= HandlePrefabLoadingFailed;


			// The progress handler is attached on every PreDownloadAssets call but removed only
			// once the list is done (here or after a failed bundle); with nothing to load it stays
			// attached.
			AssetBundleManager.onProgressUpdated -= OnProgressBarUpdated;

			StartCoroutine (FadeLoadingBarAndContinue ());

		} else {
			AssetBundleManager.DownloadAssetBundle (nextToLoad.assetBundleName, nextToLoad);

		}
	}

	IEnumerator FadeLoadingBarAndContinue ()
	{
		// The one-second wait lets the bar be seen full before it fades.
		yield return new WaitForSeconds(1);		
		
		loadingBar.SetBool("FadeOut", true);
		
		// Moves the queue from preloading on to DisplayWelcome.
		ReadyForNextAction ();
	}


	void HandleFacebookConnectInitialized()
	{
        ULogger.Info("HandleFacebookConnectInitialize, SocialConnection.IsLoggedIn() = " + SocialConnection.IsLoggedIn());
		// A user who is not logged in sees the connect screen, and the queue waits for
		// LoginToSocial or ContinueToLobby from the UI.
		if (!SocialConnection.IsLoggedIn())
			facebookConnectScreen.gameObject.SetActive(true);
		else
			ContinueToLobby();
	}

	bool HandleFacebookConnectLoggedIn(bool hasLoggedIn)
	{
        ULogger.Info("HandleFacebookConnectLoggedIn");
		// ContinueToLobby runs only if the login actually went through; otherwise the connect
		// screen stays up.
		if(SocialConnection.IsLoggedIn())
			ContinueToLobby();
		
		// Always returns false, whatever the login outcome.
		return false;
	}

		#endregion

}
