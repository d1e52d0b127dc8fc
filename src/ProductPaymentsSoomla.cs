/*
 * Implements the purchase flow on top of the Soomla store library. On enable it assigns its own
 * handlers to Soomla's store events. When server product data arrives, it builds StoreAssets from
 * the packages and the latest offer, then initializes Soomla the first time or refreshes it
 * afterwards. A refresh result fills the price cache that GetProductPrice reads. Purchases are
 * sent with a payload holding the product ID and player ID, which onMarketPurchase parses back to
 * find the package, forward the receipt data and signature for approval, and run the completion
 * path.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class ProductPaymentsSoomla : ProductPaymentsBase{
	private static ProductPaymentsBase instance;

	/// <summary>
	/// cached prices 
	/// </summary>
	private Dictionary<string, PriceObject> marketPrices = new Dictionary<string, PriceObject>();
	/// <summary>
	/// Last non-empty item list received from a market refresh.
	/// </summary>
	private List<Soomla.Store.MarketItem> currentMarketItems;



	private StoreAssets storeAssets;

    #region PUBLIC METHODS
    /// <summary>
    /// Returns the store's price text cached for the package's product ID. It returns null when the
    /// package is null or no refresh has yet supplied a price for that ID.
    /// </summary>
    public override string GetProductPrice(Package package){
		if (package == null){
			return null;
		}
		PriceObject priceObject;

		if (marketPrices.TryGetValue(package.ProductID, out priceObject)){
			return priceObject.priceWithCurrency;
		}
		return null;
	}
    #endregion


    #region OVERRIDEN METHODS
    /// <summary>
    /// With no player ID in APIData it shows a "purchase later" popup and returns, while the base
    /// class still returns true and shows its preparing popup. The payload puts the product ID as
    /// the first space-separated word and the player ID after the last '#', and onMarketPurchase
    /// relies on that layout. Example: ID "gems_100" with player 42 gives "gems_100 purchased! by
    /// playerID:#42".
    /// </summary>
    protected override void BuyMarketItem(string productID){
		//if no playerID is set, no purchase is possible!
		int playerID = apiData.PlayerID.HasValue ? apiData.PlayerID.Value : -1;
		if (playerID < 0){
			ULogger.Error()("Can not buy mareky item as a player with no playerID!");
			StateProcessor.ShowLocalPopup("Popup_GeneralMessage", true, new GeneralMessage(I2.Loc.ScriptLocalization.Get("Message_PurchaseLater"), true, false));
			return;
		}


		Soomla.Store.SoomlaStore.BuyMarketItem(productID, productID + " purchased! by playerID:#" + playerID);
	}


	/// <summary>
	/// Each assignment replaces whatever delegate that Soomla field held before, rather than adding
	/// to it.
	/// </summary>
	protected override void OnEnabledCalled(){
        Soomla.Store.StoreEvents.OnMarketItemsRefreshFinished = OnMarketItemsRefreshFinished;
		Soomla.Store.StoreEvents.OnMarketPurchase = onMarketPurchase;
		Soomla.Store.StoreEvents.OnMarketPurchaseCancelled = onMarketPurchaseCancelled;
		Soomla.Store.StoreEvents.OnSoomlaStoreInitialized = onSoomlaStoreInitialized;
		Soomla.Store.StoreEvents.OnCurrencyBalanceChanged = onCurrencyBalanceChanged;
		Soomla.Store.StoreEvents.OnUnexpectedStoreError = onUnexpectedStoreError;
		Soomla.Store.StoreEvents.OnItemPurchased = onItemPurchased;
    }


    protected override void OnDisableCalled(){
    }

    /// <summary>
    /// Returns early, leaving Soomla untouched, when the server products are missing. The same
    /// StoreAssets object is reused across calls: goods are added, the arrays rebuilt and the
    /// version bumped before the assets are handed to Soomla.
    /// </summary>
    protected override void InitializeProducts()
    {
        if (storeAssets == null)
        {
            storeAssets = new StoreAssets();
        }

        ULogger.Info()("InitializeSoomla!");

        if (apiData.CurrentStoreProducts == null || apiData.CurrentStoreProducts.packages == null)
        {
            ULogger.Warning()("The store products from server are missing!");
            return;
        }
        Package[] products = (apiData.CurrentStoreProducts != null) ? apiData.CurrentStoreProducts.packages : null;

        if (products != null)
        {
            foreach (Package package in products)
            {
                storeAssets.AddVirtualGood(package);
            }
        }

        // The latest offer is added after the regular packages, so it is sold through the same
        // store assets.
        Package latestPackage = apiData.GetLatestOfferAsPackage();
        if (latestPackage != null)
        {
            storeAssets.AddVirtualGood(latestPackage);

        }

        storeAssets.CreateVirtualGoodsArrays();
        storeAssets.BumpVersion();

        // Initialize runs only once; after that, new assets go through SetStoreAssets and an
        // inventory refresh.
        if (!Soomla.Store.SoomlaStore.Initialized)
        {
            Soomla.Store.SoomlaStore.Initialize(storeAssets);
        }
        else
        {
            RefreshMarket(storeAssets);
        }
    }

    /// <summary>
    /// Closes all panels after the base class has invoked the cancel callback.
    /// </summary>
    protected override void HandlePlatformPurchaseCancelled()
    {
        base.HandlePlatformPurchaseCancelled();
        PanelPainter.CloseAllPanels();
    }
    #endregion


    #region PRIVATE METHODS
    private void RefreshMarket(StoreAssets updatedStoreAssets){
        ULogger.Info()("RefreshMarket of Soomla");
        Soomla.Store.StoreInfo.SetStoreAssets(updatedStoreAssets);
		Soomla.Store.SoomlaStore.RefreshInventory();
	}

    /// <summary>
    /// Skips null items and items whose product ID has no matching package in StoreProducts, so
    /// only server-known products get a cached price. The numeric Price is passed along but only
    /// logged.
    /// </summary>
    private void SetupPrices(List<Soomla.Store.MarketItem> marketItems){
        ULogger.Info()("SetupPrices. marketItems = " + marketItems);
        if (marketItems == null){
            return;
        }

        foreach(Soomla.Store.MarketItem mItem in marketItems){
          
            if(mItem == null){
                ULogger.Info()("null marketItem. WHY???");
                continue;
            }
   
            Package package = StoreProducts.GetPackageWithID(mItem.ProductId);
            if (package == null){
                ULogger.Error()("null package for id = " + mItem.ProductId);
                continue;
            }
            AddPriceObject(mItem.ProductId, mItem.MarketPriceAndCurrency, mItem.Price);
        }
    }


    /// <summary>
    /// The first time an ID is seen, a PriceObject is created; later refreshes update it in place.
    /// An in-place update keeps the previous text when the new string yields no usable price.
    /// </summary>
    private void AddPriceObject(string productID, string priceAndCurrency, double price){
        ULogger.Info()("MarketPriceAndCurrency = " + productID);
        ULogger.Info()("MarketPriceAndCurrency = " + priceAndCurrency);
        ULogger.Info()("MarketPrice = " + price);

        if (!marketPrices.ContainsKey(productID)){
            marketPrices.Add(productID, new PriceObject(priceAndCurrency));
        }else{
            marketPrices[productID].UpdatePrice(priceAndCurrency);
        }
    }

    private void onSoomlaStoreInitialized(){
        ULogger.Info()("SOOMLA is initialized. storeAssets = " + storeAssets);
    }

    /// <summary>
    /// Null or empty lists return early, leaving the existing cached prices as they were.
    /// </summary>
    private void OnMarketItemsRefreshFinished(List<Soomla.Store.MarketItem> marketItems){
        ULogger.Info()("SOOMLA OnMarketItemsRefreshFinished. marketItems = " + marketItems);
        if (marketItems == null || marketItems.Count < 1){
			ULogger.Warning()("SOOMLA no marketItems were found.");
            return;
        }
        currentMarketItems = marketItems;
        SetupPrices(currentMarketItems);
	}
    #endregion


    #region SOOMLA HANDLERS
    #region UNUSED
    private void onCurrencyBalanceChanged(Soomla.Store.VirtualCurrency virtualCurrency, int balance, int amountAdded){
		ULogger.Info()("SOOMLA balance is changed.");
	}

	private void onUnexpectedStoreError(int errorCode){
		ULogger.Error()("SOOMLA error with code: " + errorCode);
    }
    #endregion


    #region PURCHASING
    /// <summary>
    /// Parses the payload built by BuyMarketItem. Example: "gems_100 purchased! by playerID:#42"
    /// gives "42" after the last '#' and "gems_100" as the text before the first space. A payload
    /// without '#' makes the index 0, so the whole payload is handed to int.Parse.
    /// </summary>
    private void onMarketPurchase(Soomla.Store.PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra){
        ULogger.Info()("SOOMLA onMarketPurchase:" + payload);
        if (!String.IsNullOrEmpty(payload)){
            int playerIDIndex = payload.LastIndexOf('#') + 1;
            string playerIDString = payload.Substring(playerIDIndex);
            if(!String.IsNullOrEmpty(playerIDString))
            {
                int playerID = int.Parse(playerIDString);

                string[] splitPayload = payload.Split(' ');
                string productID = splitPayload[0];
                if(!String.IsNullOrEmpty(productID))
                {
                    Package purchasedPackage;
                    // The package is null when this product ID was never stored through BuyItem,
                    // and completion then receives null. Receipt handling runs first, and
                    // completion is called whatever HandleReceipt reports.
                    processingPackage.TryGetValue(productID, out purchasedPackage);
                    HandleReceipt(playerID, extra);
                    HandlePlatformPurchaseComplete(purchasedPackage);
                }else{
                    InformOnReceiptError(extra, ReceiptErrorCode.BadProductID);
                }
            }else{
                InformOnReceiptError(extra, ReceiptErrorCode.BadPlayerID);
            }
        }else{
            InformOnReceiptError(extra, ReceiptErrorCode.BadPayload);
        }
    }


    /// <summary>
    /// Maps the code to a short message and reports it together with the original JSON from extra
    /// when present, or a fixed text otherwise.
    /// </summary>
    private void InformOnReceiptError(Dictionary<string, string> extra, ReceiptErrorCode errorCode){
        string receiptResponse = "Soomla retunred receipt with no extra data!";
        string receiptOriginalJson = null;
        string errorString = null;
        switch(errorCode)
        {
            case ReceiptErrorCode.BadPayload:
                errorString = "payload is null.";
                break;
            case ReceiptErrorCode.BadPlayerID:
                errorString = "missing playerID.";
                break;
            case ReceiptErrorCode.BadProductID:
                errorString = "missing productID.";
                break;
            default:
                errorString = "General Soomla Receipt Error";
                break;
        }

        if (extra != null && extra.TryGetValue("originalJson", out receiptOriginalJson)){
            receiptResponse = receiptOriginalJson;
        }

        OnBadReceiptReceived(errorString, receiptResponse);
        ULogger.Error()("Soomla receipt error: " + errorString + "! Can not complete receipt validation.");
    }

    private enum ReceiptErrorCode{
        BadPayload,
        BadPlayerID,
        BadProductID
    }


    /// <summary>
    /// Stops at the first problem: null extra, a "receipt" value starting with "fake", a missing
    /// originalJson, or a missing signature. The "fake" case closes panels and shows a popup
    /// without logging analytics or requesting approval. Only when both originalJson and signature
    /// are present does it log success and call ReceiptManager.GetReceiptApproval.
    /// </summary>
    private void HandleReceipt(int playerID, Dictionary<string, string> extra){
        string extraString = string.Empty;

        ULogger.Info()(string.Format("HandleReceipt for playerID:{0}, extra:", playerID, extra));
        if (extra == null){
            OnBadReceiptReceived(RECEIPT_ERROR_NULL, "Soomla receipt was empty!");
            return;
        }

        string receipt;
        if (extra.TryGetValue("receipt", out receipt) && receipt.StartsWith("fake")) {
            PanelPainter.CloseAllPanels();
            StateProcessor.ShowLocalPopup("Popup_GeneralMessage", false, new GeneralMessage("Fake purachse.", true, false));
            ULogger.Warning()("Fake purachse made");
            return;
        }


        // Builds "key: value; " text from every entry, used only in the error reports below.
        foreach (KeyValuePair<string, string> entry in extra){
            extraString += string.Format("{0}: {1}; ", entry.Key, entry.Value);
        }


		string receiptData = null;
		string signature = null;
        ULogger.Info()("Soomla extra:");
        foreach (KeyValuePair<string, string> kvp in extra){
            ULogger.Info()(kvp.Key + ": " + kvp.Value);
        }


        if (!extra.TryGetValue("originalJson", out receiptData)){
            ULogger.Error()("Critical Error! originalJson was missing!");
            OnBadReceiptReceived(RECEIPT_ERROR_NO_DATA, "Soomla returned: " + extraString);
            return;
        }

        if (!extra.TryGetValue("signature", out signature)){
            ULogger.Error()("Critical Error! signature was missing!");
            OnBadReceiptReceived(RECEIPT_ERROR_NO_SIGNATURE, "Soomla returned: " + extraString);
            return;
        }

        AnalyticsLogger.AddLog(AnalyticLogMessage.Store_Done, null);
        ReceiptManager.GetReceiptApproval(playerID, receiptData, signature);
	}


    /// <summary>
    /// Coroutine variant that checks every 0.2 seconds until the network manager reports a login.
    /// It then sends a ClaimReceipt action with the receipt data and signature.
    /// </summary>
    private IEnumerator SendOnceLoggedIn(Dictionary<string, string> extra){
        if (extra == null){
            OnBadReceiptReceived(RECEIPT_ERROR_NULL, "Soomla old method should not have been fired!");
            yield break;
        }

        string receiptData = null;
        string signature = null;

        ULogger.Info()("Soomla extra:");

        foreach (KeyValuePair<string, string> kvp in extra){
            ULogger.Info()(kvp.Key + ": " + kvp.Value);
        }

        if (!extra.TryGetValue("originalJson", out receiptData)){
            ULogger.Error()("Critical Error! originalJson was missing!");
            OnBadReceiptReceived(RECEIPT_ERROR_NO_DATA, null);
            yield break;
        }

        if (!extra.TryGetValue("signature", out signature)){
            ULogger.Error()("Critical Error! signature was missing!");
            OnBadReceiptReceived(RECEIPT_ERROR_NO_SIGNATURE, null);
            yield break;
        }

        AnalyticsLogger.AddLog(AnalyticLogMessage.Store_Done, null);
		while (!networkManager.IsLoggedIn){
			yield return new WaitForSeconds(0.2f);
		}

		ULogger.Info()("Will now request Actions.ClaimReceipt");
		networkManager.RequestByAction(new ApiAction(Actions.ClaimReceipt, new object[] {receiptData, signature}), null);
    }

    private void onMarketPurchaseStarted(Soomla.Store.PurchasableVirtualItem pvi){
        ULogger.Info()("SOOMLA onMarketPurchaseStarted.");
    }

    /// <summary>
    /// Records the cancel for analytics before the cancel path runs the callback and closes panels.
    /// </summary>
    private void onMarketPurchaseCancelled(Soomla.Store.PurchasableVirtualItem pvi){
		ULogger.Info()("SOOMLA onMarketPurchaseCancelled.");
        OnPurchaseCancelled();
        HandlePlatformPurchaseCancelled();
    }

    private void onItemPurchased(Soomla.Store.PurchasableVirtualItem pvi, string payload){
		ULogger.Info()("SOOMLA onItemPurchased.");
	}
    #endregion
    #endregion


    #region INNER TYPES
    /// <summary>
    /// Cached display price for one product: priceWithCurrency holds the store text and price holds
    /// the number extracted from it.
    /// </summary>
    protected class PriceObject{
        public string priceWithCurrency;
        public float price;

        /// <summary>
        /// An empty string sets price to 999.66 and uses that number's text as the display string.
        /// Otherwise the constructor calls UpdatePrice. If that found no price, the constructor
        /// still keeps the raw string and stores the returned 0 as price.
        /// </summary>
        public PriceObject(string priceAndCurrency){
            if (String.IsNullOrEmpty(priceAndCurrency)) {
                this.price = 999.66f;
                this.priceWithCurrency = price.ToString();
                return;
            }

            float newPrice = UpdatePrice(priceAndCurrency);
            if (this.priceWithCurrency == null) {
                this.price = newPrice;
                this.priceWithCurrency = priceAndCurrency;
            }
        }

		/// <summary>
		/// Updates the price.
		/// </summary>
        public float UpdatePrice(string newPriceWithCurrency){
            float? newPrice = Utils.ExtractAPriceFromString(newPriceWithCurrency);

			ULogger.Info()(newPrice == null ? "UpdatePrice. newPrice = " : "UpdatePrice. newPrice = " + newPrice.Value);

			if (newPrice != null && newPrice.Value != 999.66f) {
                this.price = newPrice.Value;
                this.priceWithCurrency = newPriceWithCurrency;
            }
                
            return (newPrice != null) ? newPrice.Value : 0;
        }
    }
    #endregion
}
