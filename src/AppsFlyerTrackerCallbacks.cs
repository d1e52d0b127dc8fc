/*
 * Turns attribution data and deep link URLs into promo codes and claims each code with the server
 * once the player is logged in. Conversion data, app-open attribution and ProcessDeeplinkURL all
 * end in NotifyOnPromotion, which skips codes already seen in this run. For a new code it starts a
 * coroutine that first waits for NetworkManager if needed, then for login, and finally sends a
 * ClaimPromotion action. Only the first instance is kept and it survives scene loads, so
 * promoCodes lasts the whole launch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

public class AppsFlyerTrackerCallbacks : MonoBehaviour {
    private const int PROMO_INDEX = 1;
    private const int CODE_INDEX = 2;
	private APIData apiData;
    private NetworkManager networkManager;
	/// <summary>
	/// When set at runtime, Update clears it and runs ProcessDeeplinkURL once on a fixed test URL.
	/// </summary>
	[HideInInspector]
	public bool testPromo = false;	

    /// <summary>
    /// A code is added before its claim is sent, so a repeat arriving while the first claim still
    /// waits does not start a second claim.
    /// </summary>
    private HashSet<string> promoCodes = new HashSet<string>();

    #region singleton
        static AppsFlyerTrackerCallbacks instance = null;
        void Awake()
        {
            if (instance != null)
            {
                Destroy(this.gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(this.gameObject);
            apiData = APIData.GetInstance();
            networkManager = NetworkManager.GetInstance();
    	}
    #endregion


    void Start () {
		ULogger.Info ()("AppsFlyerTrackerCallbacks on Start");
	}

	void Update(){
		if (testPromo) {
			testPromo = false;
			ProcessDeeplinkURL ("fiveopoker://promotion/_aSNmB0pAhsIG_lW7wXhiTdegHVjBd-n_7w2opnlmu9H?media_source=None&af_deeplink=true&af_sub1=_aSNmB0pAhsIG_lW7wXhiTdegHVjBd-n_7w2opnlmu9H&campaign=NONE");
		}
	}

	public void didReceiveConversionData(string conversionData) {
        ULogger.Info()("AppsFlyerTrackerCallbacks:: got conversion data = " + conversionData);
        // The JSON is mapped onto AppsFlyerConversionData; ParseData logs an error and stops if
        // the result is null.
        AppsFlyerConversionData data = Newtonsoft.Json.JsonConvert.DeserializeObject<AppsFlyerConversionData>(conversionData);
        ParseData(data);
    }
    public void didReceiveConversionDataWithError(string error) {
        ULogger.Error()("AppsFlyerTrackerCallbacks:: got conversion data error = " + error);
    }

    public void didFinishValidateReceipt(string validateResult) {
        ULogger.Info()("AppsFlyerTrackerCallbacks:: got didFinishValidateReceipt  = " + validateResult);
    }
    public void didFinishValidateReceiptWithError(string error) {
        ULogger.Error()("AppsFlyerTrackerCallbacks:: got idFinishValidateReceiptWithError error = " + error);
    }

	public void onAppOpenAttribution(string validateResult) {
		ULogger.Info ()("AppsFlyerTrackerCallbacks:: got onAppOpenAttribution  = " + validateResult);
		if (string.IsNullOrEmpty (validateResult)) {
			return;
		}
		// Only af_sub1 is used here; campaign is stored only from conversion data.
		AppsFlyerConversionData appsFlyerData = Newtonsoft.Json.JsonConvert.DeserializeObject<AppsFlyerConversionData> (validateResult);
		if (!string.IsNullOrEmpty (appsFlyerData.af_sub1)) {
            NotifyOnPromotion(appsFlyerData.af_sub1);
		}
	}
	public void onAppOpenAttributionFailure(string error) {
        ULogger.Error() ("AppsFlyerTrackerCallbacks:: got onAppOpenAttributionFailure error = " + error);
    }

	public void onInAppBillingSuccess(string res) {
        ULogger.Info()("AppsFlyerTrackerCallbacks:: got onInAppBillingSuccess succcess var = " + res);
    }
    public void onInAppBillingFailure(string error) {
        ULogger.Error()("AppsFlyerTrackerCallbacks:: got onInAppBillingFailure error = " + error);
    }

    /// <summary>
    /// Static entry point for deep links; it needs the surviving instance, which exists once Awake
    /// has run.
    /// </summary>
    public static void ProcessDeeplinkURL(string deeplinkURL)
    {
        if(instance == null)
        {
            ULogger.Error()("No instance of AppsFlyer! Aborting deeplink processing.");
            return;
        }
        instance.ProcessDeepLink(deeplinkURL);
    }

	public void ProcessDeepLink(string appURL)
	{
		ULogger.Info()("ProcessDeepLink. Url = " + appURL);
		if (string.IsNullOrEmpty (appURL)) {
			ULogger.Error()("Can not process empty appURL");
			return;
		}

        // The af_sub1 parameter is tried first, so a URL carrying both forms yields the af_sub1
        // value.
        string promoCode = GetStringByAppsFlyer(appURL);
        if (string.IsNullOrEmpty(promoCode))
        {
            promoCode = GetStringByFiveO(appURL);
        }
        if (string.IsNullOrEmpty(promoCode))
        {
            ULogger.Warning()("Nothing to do with appURL = " + appURL);
            return;
        }
		NotifyOnPromotion(promoCode);
	}

    private string GetStringByFiveO(string appURL)
    {
        if (string.IsNullOrEmpty(appURL)) {
            return null;
        }
        string promoCode = null;

        //Look for "fiveopoker://promotion(s)/code?" part of the URL
		string promoPathSegment = "/promotions/";
        int promoIndex = appURL.IndexOf(promoPathSegment);
		if (promoIndex == -1){
			promoPathSegment = "/promotion/";
			promoIndex = appURL.IndexOf(promoPathSegment);
		}
        // Position 0 is rejected, which a URL with a scheme before the segment never hits.
        if (promoIndex > 0)
        {

            promoIndex += promoPathSegment.Length;
            string subPromoCode = appURL.Substring(promoIndex);
            string[] codeFinds = subPromoCode.Split(new char[] {'?', '&'});
            if (codeFinds != null && codeFinds.Length > 0) {
                promoCode = codeFinds [0];
                ULogger.Info ()("FiveO style: The promo code is: " + promoCode);
            } else {
                ULogger.Warning ()("Deeplink has no valid promo code...");
            }
        }
        else
        {
            ULogger.Warning()("Deeplink has no valid promo code...");
        }
        return promoCode;
    }

    private string GetStringByAppsFlyer(string appURL)
    {
        if (string.IsNullOrEmpty(appURL))
        {
            return null;
        }
        DeeplinkValues values = null;
		string[] codeFinds = appURL.Split(new char[] {'?', '&'});
		if (codeFinds != null && codeFinds.Length > 0) {
			foreach (string finding in codeFinds) {
				string[] nameVal = finding.Split (new char[] {'='});
				switch (nameVal [0]) {
				case "c":
					break;
				case "media_source":
					break;
				case "af_deeplink":
					break;
				case "af_sub1":
					values = new DeeplinkValues (nameVal [1]);
					break;
				}
			}
		}
        if(values == null || string.IsNullOrEmpty(values.promoCode))
        {
            ULogger.Info()("The promo code substring was not found AppsFlyer style!");
            return null;
        }
        ULogger.Info()("AppsFlyer Style: The promo code is: " + values.promoCode);
        return values.promoCode;
    }

    private void ParseData(AppsFlyerConversionData appsFlyerData)
    {
        if(appsFlyerData == null)
        {
            ULogger.Error()("AppsFlyerConversionData is empty! (as a json object)");
            return;
        }
        ULogger.Info()("Will ParseData of AppsFlyerConversionData.");
        ULogger.Info()(string.Format("AppsFlyerConversionData campaign={0}, af_sub1={1}", 
            appsFlyerData.campaign, appsFlyerData.af_sub1));

        // The campaign is written only when present, so an empty value does not clear an earlier
        // one in APIData.
        if (!string.IsNullOrEmpty(appsFlyerData.campaign))
        {
            apiData.CampaignID = appsFlyerData.campaign;
        }
		if (!string.IsNullOrEmpty(appsFlyerData.af_sub1))
		{
            ULogger.Info()("appsFlyerData.af_sub1 = " + appsFlyerData.af_sub1);        
            NotifyOnPromotion(appsFlyerData.af_sub1);
		}
    }

    private void NotifyOnPromotion(string promotionCode)
    {
		ULogger.Info ()("NotifyOnPromotion");        
		if (string.IsNullOrEmpty(promotionCode)) {
            ULogger.Error()("promotionCode is empty so it can not be sent!");        
            return;
        }
		if (promoCodes.Contains(promotionCode)) {
			return;
		}
		promoCodes.Add (promotionCode);
        // With no NetworkManager yet, BelatedNotification polls for one before the claim can wait
        // for login.
        if (networkManager == null)
        {
            StartCoroutine(BelatedNotification(promotionCode));
            return;
        }
        StartCoroutine(ClaimPromotionOnceLoggedIn(promotionCode));
    }

    /// <summary>
    /// Polls every 0.5 s for up to 120 seconds. If that runs out, the code stays in promoCodes and
    /// is never claimed this launch.
    /// </summary>
    IEnumerator BelatedNotification(string promoCode)
	{
		//networkManager might not be available, especially if the app is just launched from deeplink.
		float timeLeftToRetry = 120;
		while(networkManager == null && timeLeftToRetry > 0)
		{
			yield return new WaitForSeconds(0.5f);
			timeLeftToRetry -= 0.5f;
            // A found manager is kept in the field, so later codes go straight to
            // ClaimPromotionOnceLoggedIn.
            networkManager = NetworkManager.GetInstance();
        }
		if (timeLeftToRetry > 0) {
            StartCoroutine(ClaimPromotionOnceLoggedIn(promoCode));
		}
	}

	/// <summary>
	/// Polls IsLoggedIn every 0.5 s with no time limit, then sends one ClaimPromotion action with
	/// no response callback. The code stays in promoCodes either way, so it is not claimed again
	/// this launch.
	/// </summary>
	IEnumerator ClaimPromotionOnceLoggedIn(string promoCode)
    {
        ULogger.Info()("ClaimPromotionOnceLoggedIn! code = " + promoCode);        
        while (!networkManager.IsLoggedIn) {
			yield return new WaitForSeconds (0.5f);
		}
        ULogger.Info()("Claime promo code = " + promoCode);
        networkManager.RequestByAction (new ApiAction (Actions.ClaimPromotion, promoCode), null);
		
	}
	#region helper
    /// <summary>
    /// Holds the af_sub1 value found by GetStringByAppsFlyer.
    /// </summary>
    public class DeeplinkValues {
        public string promoCode;
        public DeeplinkValues(string promo)
        {
            promoCode = promo;
        }
    }
	#endregion
}
