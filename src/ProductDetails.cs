/*
 * Drives one store line for a chip package: it shows the chip amount and price, starts a purchase,
 * and logs submit, done and cancel analytics. When ProductManager has no real price yet (null or
 * equal to the placeholder string), the line shows a fallback text. It then polls every 0.3 s
 * until a price arrives. AB_Description adds the downloaded store image name to every purchase
 * event.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProductDetails : MonoBehaviour
{
    public const string NO_AB_USED = "none";
    private const string UNLOADED_PRICE = "see price";

    /// <summary>
    /// Placeholder price that counts as "not loaded"; float ToString formats it with the current
    /// culture.
    /// </summary>
    static string dummyPrice = 999.66f.ToString();
    static string abDescription = NO_AB_USED;

    /// <summary>
    /// Static and shared by all lines; once an image name is stored it stays even if BgImage later
    /// becomes null.
    /// </summary>
    static string AB_Description
    {
        get
        {
            if (StoreDesign.BgImage != null)
            {
                abDescription = StoreDesign.UsedImageName;
            }
            return abDescription;
        }
    }

    public TextMeshProUGUI chipsAmount;
    public Text price;

    Package myPackage;

    public void SetDetails(Package package)
    {
        // A package without a chip value is ignored, leaving the line blank and myPackage unset.
        if (package == null || package.chips.HasValue == false)
        {
            return;
        }

        myPackage = package;
        chipsAmount.text = myPackage.chips.Value.ToString("N0");

        string productPrice = ProductManager.GetProductPrice(package);

        if (productPrice != null && productPrice != dummyPrice)
        {
            price.text = productPrice.ToString();
        }
        else
        {
            // Stopping before starting keeps a single polling coroutine when SetDetails runs
            // again; both calls use the string name so they match.
            StopCoroutine("SetPriceWhenAvailable");
            StartCoroutine("SetPriceWhenAvailable");
        }
    }

    public void BuyChips()
    {
        PanelPainter.CloseAllPanels();

        AnalyticsLogger.AddLog(AnalyticLogMessage.BuyChips_Submit, new AnalyticData((int)myPackage.reference_price_usd.Value, myPackage.chips.Value, AB_Description));

        var result = ProductManager.BuyItem(myPackage, OnProductPurchased, OnProductCancelled);
        // Failed or Busy results show a try-later message; other results depend on the purchase
        // callbacks.
        if (result == PurchaseCall.Failed || result == PurchaseCall.Busy)
        {
            StateProcessor.ShowLocalPopup("Popup_GeneralMessage", false, new GeneralMessage(I2.Loc.ScriptLocalization.Get("Message_PurchaseLater"), true, false));
        }
    }

    public void OnProductPurchased(Package package)
    {
        // The done event is handed to LogOnResponse with HandleFetchedDataForLog, the package and
        // the Lobby update type, rather than logged here.
        LogOnResponse.LogAnalyticsOnResponse(new LogOnResponse.AnalyticToSend(AnalyticLogMessage.BuyChips_Done, HandleFetchedDataForLog, package), APIUpdateReceived.Lobby);
    }

    /// <summary>
    /// Anything other than a Package gives null; otherwise it reports the USD value and builds the
    /// event with the price truncated to an int, so 4.99 becomes 4.
    /// </summary>
    static AnalyticData HandleFetchedDataForLog(object data)
    {
        Package package = data as Package;
        if (package != null)
        {
            float valueInUSD = package.reference_price_usd.Value;
            SocialConnection.LogPurchase(valueInUSD);
            return new AnalyticData((int)valueInUSD, package.chips.Value, AB_Description);
        }
        return null;
    }

    public void OnProductCancelled(Package package)
    {
        if (package != null)
        {
            AnalyticsLogger.AddLog(AnalyticLogMessage.BuyChips_Cancel, new AnalyticData((int)package.reference_price_usd, package.chips.Value, AB_Description));
        }
        else
        {
            // -1 for both price and chips marks a cancel without package details.
            AnalyticsLogger.AddLog(AnalyticLogMessage.BuyChips_Cancel, new AnalyticData(-1, -1, AB_Description));
        }
    }

    /// <summary>
    /// The loop body runs before its first check, so the first poll comes after 0.3 s, and polling
    /// continues for as long as no real price arrives. The final text is priceWithCurrency, not the
    /// polled string.
    /// </summary>
    IEnumerator SetPriceWhenAvailable()
    {
        if (price != null)
        {
            price.text = UNLOADED_PRICE;
        }

        string productPrice = null;
        do
        {
            yield return new WaitForSeconds(0.3f);
            productPrice = ProductManager.GetProductPrice(myPackage);

        } while (productPrice == null || productPrice == dummyPrice);

        if (myPackage != null && price != null)
        {
            price.text = myPackage.priceWithCurrency;
        }
    }
}
