/*
 * Shows the latest active offer once its image has downloaded, with its chips, price and a
 * per-second countdown to expiry, and buys it through ProductManager. OnAwake stores the offer and
 * starts a download with a seven-second timeout. The image callback fills the texts, starts the
 * countdown and switches to the offer view; a timeout shows the error view instead. BuyOffer
 * checks again that an offer is still live and hands its package to the store with purchase and
 * cancel callbacks. GetAnalyticDataFromPackage builds the show, submit, cancel and purchase
 * analytics from the package.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using TMPro;
using I2.Loc;

public class Popup_SpecialOffer : PopupPainter
{
    public TextMeshProUGUI timeLeftForDeal;
    public RawImage offerImage;

    private Offer offer;
    private Package offerAsPackage;
    bool imageReceived;

    public void OnOfferImageReceived(RawImage rawImage)
    {
        imageReceived = true;

        SetChipsAndPrice();
        SetExpirationText();

        SwitchToItems(new string[] { "Offer" });
    }

    public void BuyOffer()
    {
        Offer offer = null;
        bool endFlow = false;
        //check if there is still a live offer
        var hasLiveOffer = apiData.GetLatestActiveOffer(out offer);
        // The offer may have expired while the popup was open; in that case a general message is
        // shown and this popup is cancelled.
        if (!hasLiveOffer)
        {
            StateProcessor.ShowLocalPopup("Popup_GeneralMessage", true, new GeneralMessage(ScriptLocalization.Get("Message_OfferExpired"), showCancel: true));
            Cancel();
            return;
        }
        PanelPainter.CloseAllPanels();        
        offerAsPackage = GetOfferPackage();

        if (offerAsPackage != null)
        {
            var purchaseCall = ProductManager.BuyItem(offerAsPackage, OnOfferPurchased, OnOfferCancelled);

            // The submit analytic below is logged even when the purchase call failed.
            if (purchaseCall == PurchaseCall.Failed)
            {
                ULogger.Error()("No product ID for this offer - aborting purchase request!");

                SwitchToItems(new string[] { "Error" });
                endFlow = true;
            }
            var analyticData = GetAnalyticDataFromPackage(offerAsPackage);
            if (analyticData != null)
            {
                AnalyticsLogger.AddLog(AnalyticLogMessage.Offer_Submit, analyticData);
            }
            else
            {
                AnalyticsLogger.AddLog(AnalyticLogMessage.Offer_Submit, new AnalyticData("offer missing values!"));
            }

        }
        else
        {
            ULogger.Error()("Package of offer is missing!");

            SwitchToItems(new string[] { "Error" });
            endFlow = true;
        }
    }

    public void OnOfferCancelled(Package package)
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.Offer_Cancel, GetAnalyticDataFromPackage(package));
        HideAndKill();
    }

    public void OnOfferPurchased(Package package)
    {
        // The purchase analytic is handed to LogOnResponse together with the Lobby update kind and
        // a converter that turns the received data into a Package.
        LogOnResponse.LogAnalyticsOnResponse(new LogOnResponse.AnalyticToSend(AnalyticLogMessage.Offer_Done, HandleFetchedDataForAnalytics, package), APIUpdateReceived.Lobby);
        HideAndKill();
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        SwitchToItems( new string[]{"LoadingIndicator"} );

        // The offer stored here is the one drawn by SetChipsAndPrice and SetExpirationText.
        if (apiData.GetLatestActiveOffer(out offer))
        {
            StartCoroutine(DownloadOfferImageAndShowIt());            
        }
        else
        {
            Cancel();
        }
    }

    private static AnalyticData HandleFetchedDataForAnalytics(object data)
    {
        return GetAnalyticDataFromPackage(data as Package);        
    }

    private static AnalyticData GetAnalyticDataFromPackage(Package package)
    {
        if (package == null)
        { return null;}

        // The USD price is truncated when cast to int for the analytic, so 4.99 gives 4. Each call
        // also passes the price to SocialConnection.LogPurchase.
        var price = package.reference_price_usd.Value;
        SocialConnection.LogPurchase(price);
        if(package.extra != null)
        {
            return new AnalyticData((int)price, package.chips.Value, package.extra.Value, package.AnalyticsName);
        }
        return new AnalyticData((int)price, package.chips.Value, package.AnalyticsName);
    }

    Package GetOfferPackage()
    {
        return apiData.GetLatestOfferAsPackage();
    }

    void SetChipsAndPrice()
    {
        if (mainText01 == null) { return; }
        // "N0" writes the chips with group separators and no decimals, e.g. 1500000 as "1,500,000"
        // under an English culture.
        mainText01.text = string.Format(ScriptLocalization.Get("DealChipsAndPrice"), offer.chips.Value.ToString("N0"), offer.price_usd.ToString());
    }

    void SetExpirationText()
    {
        //calculate seconds left for expiration
        var secondsLeft = (int)(offer.expires_at - DateTime.Now).Value.TotalSeconds;
        // Uses local time and truncates, so 90.7 s left gives 90.
        StartCoroutine(CountSecondsLeft(secondsLeft));
    }    

    IEnumerator CountSecondsLeft(int secondsLeft)
    {
        // Draws 90, 89, … 1 one second apart, then 0 after the loop; an already expired offer
        // draws its non-positive value once.
        while(secondsLeft > 0)
        {
            DrawSecondsLeft(secondsLeft--);
            yield return new WaitForSeconds(1);
        }

        DrawSecondsLeft(secondsLeft); //One more time for 0 :)
    }

    IEnumerator DownloadOfferImageAndShowIt()
    {
        var timeout = 7f;        
        imageReceived = false;
        networkManager.GetTextureFromRuntimeOrDownloadTexture(offer.image, offerImage, false, OnOfferImageReceived);
        // Counts the timeout down by each frame's delta time; the image callback ends the wait
        // early.
        while (!imageReceived && timeout > 0)
        {
            yield return null;
            timeout -= Time.deltaTime;
        }

        if (!imageReceived)
        {
            SwitchToItems(new string[] { "Error" });
        }
        else
        {
            offerAsPackage = GetOfferPackage();
            AnalyticsLogger.AddLog(AnalyticLogMessage.Offer_Show, GetAnalyticDataFromPackage(offerAsPackage));
        }
    }

    void DrawSecondsLeft(int secondsLeft)
    {
        timeLeftForDeal.text = string.Format(ScriptLocalization.Get("DealExpiresInMessage"), Utils.SecondsToFormattedTimeString(secondsLeft));
    }   
}
