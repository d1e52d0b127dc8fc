/*
 * Builds the chip store popup: one line per package in apiData.CurrentStoreProducts, shown over
 * either the plain layout or a downloaded background image. OnAwake logs a show event and tries to
 * build the list. If the products are not loaded yet, it polls every 0.1 s until they are. A later
 * StoreProducts update rebuilds the list in place, while game-flow updates close the popup.
 * abDescription carries the downloaded image name into the show and close analytics events, or
 * "none" when there is no image.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public class Popup_Store : PopupPainter
{
    public TextMeshProUGUI title;
    public ProductDetails productLinePrefab;
    public RectTransform productsHolder;
    public ScrollRect scrollView;
    public RawImage downloadedBackground;

    /// <summary>
    /// Chip amounts already on screen, recreated on every rebuild so that packages sharing a chip
    /// amount produce a single line.
    /// </summary>
    HashSet<int> displayedProductsByChips;

    string abDescription = "none";

    protected override void OnAwake()
    {
        base.OnAwake();

        title.text = string.Format(ScriptLocalization.Get("Store_Title"), apiData.CurrentPlayer.level.level_no);

        if (StoreDesign.BgImage != null)
        {
            abDescription = StoreDesign.UsedImageName;
        }

        AnalyticsLogger.AddLog(AnalyticLogMessage.BuyChips_Show, new AnalyticData(abDescription));

        if (!SetupProducts())
        {
            StartCoroutine(DelaySetupProducts());
        }
    }

    public override void Cancel()
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.BuyChips_Close, new AnalyticData(abDescription));

        base.Cancel();
    }

    /// <summary>
    /// Returns false without touching the UI when products are missing, so the caller can retry
    /// later; otherwise it clears and rebuilds every line and returns true.
    /// </summary>
    public bool SetupProducts()
    {
        if (apiData.CurrentStoreProducts == null)
        {
            return false;
        }
        ClearExistingProducts();

        if (StoreDesign.BgImage == null)
        {
            SwitchToItems("Store");
        }
        else
        {
            // A full 0..1 UV rectangle shows the whole downloaded texture.
            downloadedBackground.uvRect = new Rect(0, 0, 1, 1);
            downloadedBackground.texture = StoreDesign.BgImage;
            abDescription = StoreDesign.UsedImageName;

            SwitchToItems("DownloadedStore");
        }

        var allPackages = apiData.CurrentStoreProducts.packages;

        if (allPackages != null)
        {
            // Walks the packages from last to first; with the duplicate check in
            // CreateProductLine, when two packages share a chip amount only the later one in the
            // array is shown.
            for (int i = allPackages.Length - 1; i > -1; i--)
            {
                CreateProductLine(allPackages[i]);
            }
        }

        // Deferred to the end of the frame so the new lines are laid out first; normalized
        // positions of 1 put the view at its top and right edge.
        StartCoroutine(DelayMoveScrollContent());

        return true;
    }

    public void RequestActivateOffer()
    {
        networkManager.Request(NetworkRequest.ActivateOffer);
    }

    IEnumerator DelayMoveScrollContent()
    {
        yield return new WaitForEndOfFrame();
        scrollView.verticalNormalizedPosition = 1f;
        scrollView.horizontalNormalizedPosition = 1f;
    }

    IEnumerator DelaySetupProducts()
    {
        // Once this loop exits, products are present, so the SetupProducts call below does not
        // return false.
        while (apiData.CurrentStoreProducts == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        SetupProducts();
    }

    void ClearExistingProducts()
    {
        displayedProductsByChips = new HashSet<int>();

        var existingLines = productsHolder.GetComponentsInChildren<ProductDetails>();

        if (existingLines != null)
        {
            // Detaching first empties the holder at once, because Destroy only takes effect at the
            // end of the frame; this detaches every child, not just product lines.
            productsHolder.DetachChildren();
            foreach (var line in existingLines)
            {
                Destroy(line.gameObject);
            }
        }
    }

    void CreateProductLine(Package newPackage)
    {
        // Skips the line when there is no prefab, no package, or a line with the same chip amount
        // is already shown.
        if (productLinePrefab == null || newPackage == null || displayedProductsByChips.Contains(newPackage.chips.Value))
        {
            return;
        }

        displayedProductsByChips.Add(newPackage.chips.Value);

        var line = Instantiate(productLinePrefab);
        line.gameObject.transform.SetParent(productsHolder);
        // SetParent keeps the world transform by default, so the scale is reset to one under the
        // holder.
        line.transform.localScale = Vector3.one;

        line.SetDetails(newPackage);
    }

    #region Data handling
    protected override void HandleAPIDataWasSet(APIUpdateReceived updateType)
    {
        switch (updateType)
        {
            // Fresh store data rebuilds the list while the popup stays open.
            case APIUpdateReceived.StoreProducts:
                SetupProducts();
                break;
            case APIUpdateReceived.GameOn:
            case APIUpdateReceived.Lobby:
            case APIUpdateReceived.GameFinished:
            case APIUpdateReceived.Wait:
            case APIUpdateReceived.WaitCancelled:
                HideAndKill();
                break;
        }
    }
    #endregion
}
