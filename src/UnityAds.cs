/*
 * Shows a Unity Ads ad when ads are supported and ready, returning false otherwise. When the ad
 * ends, its result goes to the onBackFromAd delegate set by the owner.
 */
using UnityEngine.Advertisements;

public class UnityAds : UnityEngine.MonoBehaviour 
{
	public delegate void OnBackFromAd(ShowResult result);

	public OnBackFromAd onBackFromAd;

    public bool ShowAd()
    {
        if (Advertisement.isSupported && Advertisement.IsReady())
        {
            ShowOptions options = new ShowOptions { resultCallback = this.HandleShowResult};
            Advertisement.Show(null, options);
            return true;
        }

        return false;
    }

    void HandleShowResult (ShowResult result)
    {
        this.onBackFromAd(result);
    }
}
