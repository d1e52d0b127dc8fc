/*
 * Popup that only hands its ads data to APIData, or logs an error when absent, then closes itself.
 */
using UnityEngine;

public class Info_AdsPopup : InfoPainter
{
	protected override void OnAwake ()
	{
		base.OnAwake ();
	}

	protected override void OnStart ()
	{
		base.OnStart ();

		Info_Ads ads = ((Info_Ads)loadingData);
		ULogger.Info () ("Info_AdsPopup just popped");

		if (ads == null || ads.ads == null) {
			ULogger.Error () ("There was no Info_Ads or ads object found in the loadingData");
			HideAndKill ();
			return;
		}

		APIData apiData = APIData.GetInstance();
		apiData.AdsData = ads.ads;

		HideAndKill ();
	}
}
