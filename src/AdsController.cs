/*
 * Decides when to show video ads from server-supplied settings. Each throttled OnUpdate reads
 * apiData.AdsData to set the static provider and frequency, or turns video ads off, then watches
 * IsNowAtLobby for a change from away to at the lobby. Each such return counts down a static
 * counter; when it reaches zero with a provider and a positive frequency, the counter is reset and
 * the UnityAds component shows an ad. A shown ad disables the current EventSystem until UnityAds
 * hands the result back to HandleBackFromAd. These settings and the counter are static, so every
 * instance shares them.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;

/// <summary>
/// Controls the shows of different ads in the game.
/// By managing the server data, the user will see video ads per different ad service providers (like unity ads).
/// </summary>
public class AdsController : APIController
{
    private static AdServiceProviders currentVideoAdProvider;
    private const AdServiceProviders defaultVideoAdProvider = AdServiceProviders.None;

    /// <summary>
    /// Returns to the lobby still needed before the next ad. It keeps counting down, below zero
    /// too, while video ads are off.
    /// </summary>
    private static int backToLobbyFromGameUntilNextVideoAdCountLeft = 0;
    private static int? currentFrequency;
    private static EventSystem eventSystem;
    private bool musicWasOn;
    private bool fxWasOn;
    /// <summary>
    /// Starts true, so being at the lobby on the first check does not count as a return.
    /// </summary>
    private static bool lastCheckedAtLobby = true;

    private UnityAds _unityAd;
    [SerializeField] private string iosGameId = "YOUR_IOS_GAME_ID";
    [SerializeField] private string androidGameId = "YOUR_ANDROID_GAME_ID";
    [SerializeField] private bool enableTestMode = true;

    /// <summary>
    /// Finds or adds the UnityAds component on first use, and hooks its result callback to
    /// HandleBackFromAd just once.
    /// </summary>
    private UnityAds unityAd
    {
        get
        {
            if (_unityAd == null)
            {
                _unityAd = GetComponent<UnityAds>();
                if (_unityAd == null)
                {
                    _unityAd = this.gameObject.AddComponent<UnityAds>();
                }
                _unityAd.onBackFromAd = this.HandleBackFromAd;
            }
            return this._unityAd;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        this.ManualInitialization();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        this.UpdateAdsData();
        this.CheckAdsConditions();
    }

	protected void HandlePlayerBackToLobbyFromGame()
	{
        backToLobbyFromGameUntilNextVideoAdCountLeft--;
        this.FireVideoAdIfTime();
	}

	void ManualInitialization()
    {
        string gameId = null;
        // Any platform other than iPhone uses the Android ID, the editor included.
        gameId = Application.platform == RuntimePlatform.IPhonePlayer ? this.iosGameId : this.androidGameId;

        // Initialization stops with a log on an empty ID, an unsupported platform or an SDK that
        // is already initialized.
        if (string.IsNullOrEmpty(gameId))
        {
            ULogger.Error()("Failed to initialize Unity Ads. Game ID is null or empty.");
            return;
        }

        if (!Advertisement.isSupported)
        {
            ULogger.Warning()("Unable to initialize Unity Ads. Platform not supported.");
            return;
        }

        if (Advertisement.isInitialized)
        {
            ULogger.Info()("Unity Ads is already initialized.");
            return;
        }

        Debug.Log(string.Format("Initialize Unity Ads using Game ID {0} with Test Mode {1}.", gameId, this.enableTestMode ? "enabled" : "disabled"));
        this.enableTestMode = false;
        Advertisement.Initialize(gameId, this.enableTestMode);
    }

    private void FireVideoAdIfTime()
    {
        bool adFired;

        // Without a provider and a positive frequency no ad is tried, and the counter is left as
        // it is.
        if (currentVideoAdProvider == AdServiceProviders.None || !currentFrequency.HasValue || currentFrequency.Value <= 0)
            return;

        if (backToLobbyFromGameUntilNextVideoAdCountLeft > 0)
            return;

        adFired = false;
        // The counter resets before the show is tried, so a show that fails because no ad is ready
        // waits a full cycle. With frequency 3, the third return brings the counter to 0, an ad is
        // tried and the counter goes back to 3.
        backToLobbyFromGameUntilNextVideoAdCountLeft = currentFrequency.Value;

        switch (currentVideoAdProvider)
        {
            case AdServiceProviders.Unity:
                adFired = this.unityAd.ShowAd();
                break;
        }
        

        // Input is blocked only when an ad did start, since only then will the result callback
        // enable it again.
        if (adFired)
        {
            ShutGameForAd();
        }
    }

    void UpdateAdsData()
    {
        if(this.apiData.AdsData == null)
        {
            this.TurnOffAllAds();
            return;
        }

        this.UpdateImageAds();
        this.UpdateVideoAds();
    }

    void CheckAdsConditions()
    {
        // Acts only on the change from not at the lobby to at the lobby, so a long stay at the
        // lobby counts once.
        if (!lastCheckedAtLobby && this.apiData.IsNowAtLobby)
        {
            this.HandlePlayerBackToLobbyFromGame();
        }

        lastCheckedAtLobby = this.apiData.IsNowAtLobby;
    }


    void UpdateImageAds()
    {
        return;
    }

    void UpdateVideoAds()
    {
        // Video ads stay off unless the server sends them enabled, with services and a frequency.
        if (apiData.AdsData.video == null || apiData.AdsData.video.enabled == false || apiData.AdsData.video.services == null || apiData.AdsData.video.frequency == null)
        {
            this.TurnOffVideoAds();
            return;
        }

        this.ChooseNextVideoAdProvider(apiData.AdsData.video.services);
        this.UpdateVideoFrequency(apiData.AdsData.video);
    }

    void ChooseNextVideoAdProvider(Services service)
    {
        if (service.unity > 0 || service.vungle > 0)
        {
            currentVideoAdProvider = AdServiceProviders.Unity;
        }
    }

    void UpdateVideoFrequency(Video video)
    {
        // The counter restarts only when the frequency changes. Turning video ads off nulls
        // currentFrequency, so turning them on again also restarts it.
        if (currentFrequency.HasValue && currentFrequency.Value == video.frequency.to_lobby)
            return;

        currentFrequency = video.frequency.to_lobby;
        backToLobbyFromGameUntilNextVideoAdCountLeft = currentFrequency.Value;
    }

    void TurnOffAllAds()
    {
        this.TurnOffImageAds();
        this.TurnOffVideoAds();
    }

    void TurnOffImageAds()
    {

    }

    void TurnOffVideoAds()
    {
        currentVideoAdProvider = defaultVideoAdProvider;
        currentFrequency = null;
    }

	private void ShutGameForAd()
    {
        // The EventSystem is kept in a static field so that HandleBackFromAd enables the same one
        // that was turned off.
        eventSystem = EventSystem.current;
        eventSystem.enabled = false;
    }

    private void HandleBackFromAd(ShowResult result)
    {
       
		eventSystem.enabled = true;
    }

    enum AdServiceProviders
    {
        None,
        Unity
    }
}
