/*
 * Configures the AppsFlyer SDK at startup. Once per installation it also asks the SDK for
 * conversion data, which the SDK delivers by method name to AppsFlyerTrackerCallbacks.
 */
using UnityEngine;

public class AppsFlyerManager : MonoBehaviour
{
	private const string APPSFLYER_DEV_KEY = "YOUR_APPSFLYER_DEV_KEY";
	private const bool IS_DEV = false;
	private bool isConversionDataClaimed = false;

	#region singleton
	static AppsFlyerManager instance = null;
	void Awake()
	{
		// A duplicate removes only this component, and its GameObject stays.
		if (instance != null) {
			Destroy (this);
			return;
		} 
		instance = this;
	}
	#endregion

	void Start () {
		Setup();
	}
	void Setup()
	{
		AppsFlyer.setAppsFlyerKey (APPSFLYER_DEV_KEY);
		AppsFlyer.setAppID("com.prilanex.FiveOPoker");
		AppsFlyer.setIsDebug (IS_DEV);

        if (ShouldGetConversionData())
        {
            // The strings name the receiving object and its callback methods, so they must match
            // AppsFlyerTrackerCallbacks' object name and public method names.
            AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");
        }
		ULogger.Net()("AppsFlyerId = " + AppsFlyer.getAppsFlyerId());
	}

    /// <summary>
    /// The PlayerPrefs flag is saved when the request is made, not when data arrives, so later
    /// launches skip the request even if this launch's callback reports an error.
    /// </summary>
    private bool ShouldGetConversionData()
    {
        if (isConversionDataClaimed)
        {
            return false;
        }
        var key = PlayerPreferences.ConversionDataClaimed.ToString();
        isConversionDataClaimed = UnityEngine.PlayerPrefs.GetInt(key, 0) == 1;
        if (!isConversionDataClaimed)
        {
            ULogger.Info()("We need the AppsFlyer conversion data.");
            isConversionDataClaimed = true;
            UnityEngine.PlayerPrefs.SetInt(key, 1 );
            UnityEngine.PlayerPrefs.Save();
            return true;
        }
        ULogger.Info()("We already used the AppsFlyer conversion data.");
        return false;
    }
}
