/*
 * Coordinates in-app purchases through one active MonoBehaviour, whose store-specific subclass
 * supplies prices, market buying and product setup. BuyItem stores the package under its product
 * ID, keeps the caller's completion and cancel callbacks, and hands the ID to the subclass. The
 * subclass later reports back through HandlePlatformPurchaseComplete or
 * HandlePlatformPurchaseCancelled, which invoke those callbacks. While enabled, it listens to
 * APIData updates: store-product data triggers InitializeProducts and lobby data triggers a store
 * request. Only one pair of callbacks is held at a time, so a new BuyItem replaces those of an
 * earlier unfinished purchase.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public abstract class ProductPaymentsBase : MonoBehaviour{
	/// <summary>
	/// Set by the first component to run Awake; any later one removes itself there.
	/// </summary>
	private static ProductPaymentsBase instance;

    protected const string RECEIPT_ERROR_NULL = "Null receipt";
    protected const string RECEIPT_ERROR_NO_SIGNATURE = "No receipt signature";
    protected const string RECEIPT_ERROR_NO_DATA = "No receipt data";
    protected const string BUY_ERROR_NO_PRODUCT = "No product ID!";
	
	private APIData _apiData;
	private NetworkManager _networkManager;

    /// <summary>
    /// Packages keyed by product ID, kept after purchases end. A repeat BuyItem for the same ID
    /// overwrites the entry, so platform callbacks that look up an ID find the most recent package
    /// object.
    /// </summary>
    protected Dictionary<string, Package> processingPackage = new Dictionary<string, Package>();
    /// <summary>
    /// Product ID of the last accepted BuyItem; the cancel path relies on it because cancel
    /// notifications here carry no product ID.
    /// </summary>
    private string latestProductIDProcessing = String.Empty;
    
    private Action<Package> onPurchaseComplete;
    private Action<Package> onPurchaseCanceled;

    #region Abstract methods
    public abstract string GetProductPrice(Package package);
    protected abstract void BuyMarketItem(string productID);
    protected abstract void InitializeProducts();
    #endregion

    #region Virtual methods
    protected virtual void OnAwakeCalled() { }
    protected virtual void OnEnabledCalled() { }
    protected virtual void OnDisableCalled() { }
    #endregion


    /// <summary>
    /// Fetched on first use and cached; if GetInstance returns null, the lookup repeats on the next
    /// access.
    /// </summary>
    protected NetworkManager networkManager{
		get{
			if (_networkManager == null){
				_networkManager = NetworkManager.GetInstance();
			}
			return _networkManager;
		}
	}

	protected APIData apiData{
		get{
			if (_apiData == null){
				_apiData = APIData.GetInstance();
			}
			return _apiData;
		}
	}


    /// <summary>
    /// Returns false without starting a purchase when the package has no product ID. Otherwise it
    /// returns true once the platform request is issued, before the outcome is known. The package
    /// itself must be non-null, since ProductID is read before any check. Clearing the callbacks
    /// first means an empty ID leaves no callbacks from an earlier purchase able to fire.
    /// </summary>
    public bool BuyItem(Package package, Action<Package> purchaseCompleted, Action<Package> purchaseCanceled){
        onPurchaseComplete = null;
        onPurchaseCanceled = null;

        string productID = package.ProductID;
        ULogger.Info()("BuyItem: " + productID);

        if (String.IsNullOrEmpty(productID)){
            ULogger.Error()("The productID is empty. Can not request purchase!");
            AnalyticsLogger.AddLog(AnalyticLogMessage.Store_Error, new AnalyticData(BUY_ERROR_NO_PRODUCT));
			return false;
		}


        latestProductIDProcessing = productID;

        if (!processingPackage.ContainsKey(productID)){
            processingPackage.Add(productID, package);
        }else{
            processingPackage[productID] = package;
        }

        onPurchaseComplete = purchaseCompleted;
        onPurchaseCanceled = purchaseCanceled;

        // Callbacks are stored before the platform call, so a result reported during BuyMarketItem
        // still reaches them. The preparing popup is shown after the call whether or not the
        // subclass went ahead.
        BuyMarketItem(productID);
        StateProcessor.ShowLocalPopup("Popup_GeneralMessage", false, new GeneralMessage(I2.Loc.ScriptLocalization.Get("Message_PurchasePreparing"), false, true));
        return true;
	}


	#region MONOBEHAVIOUR
    /// <summary>
    /// Destroy(this) removes only this component, not its GameObject, and the subclass Awake hook
    /// is skipped for it.
    /// </summary>
    private void Awake(){
    	if (instance != null){
    		Destroy(this);
    		return;
    	}else{
    		instance = this;
    	}

        OnAwakeCalled();
	}


	/// <summary>
	/// Pairing this subscription with the unsubscribe in OnDisable keeps the handler attached only
	/// while the component is enabled.
	/// </summary>
	private void OnEnable(){
		apiData.onDataWasSet += HandleAPIDataSet;

        OnEnabledCalled();
    }


	private void OnDisable(){
		apiData.onDataWasSet -= HandleAPIDataSet;

        OnDisableCalled();
    }
    #endregion


    #region REQUESTS
    protected void RequestVirtualGoods(){
        ULogger.Info()("RequestVirtualGoods");
        networkManager.Request(NetworkRequest.Store, null);
    }
    #endregion


    #region PROTECTED METHODS
    /// <summary>
    /// Passes the package straight to the completion callback; it may be null when the subclass
    /// could not match the product ID.
    /// </summary>
    protected virtual void HandlePlatformPurchaseComplete(Package purchasedPackage = null){
        ULogger.Info()("HandlePlatformPurchaseComplete, currentPackageProcessing=" +  purchasedPackage);
        if (purchasedPackage != null){
            ULogger.Info()("HandlePlatformPurchaseComplete, productID purchased=" + purchasedPackage.ProductID);
        }
        if (onPurchaseComplete != null){
            onPurchaseComplete(purchasedPackage);
        }
    }


    /// <summary>
    /// Looks up the package for the last requested product ID and passes it to the cancel callback,
    /// or null when nothing is stored. For example, after BuyItem for "gems_100", a cancel delivers
    /// the package stored under "gems_100".
    /// </summary>
    protected virtual void HandlePlatformPurchaseCancelled()
    {
        ULogger.Info()("HandlePlatformPurchaseCancelled");
        Package purchasedPackage = null;
        if (!String.IsNullOrEmpty(latestProductIDProcessing) && processingPackage != null){
            string latestProductIDProcessingCopy = latestProductIDProcessing;
            if(processingPackage.TryGetValue(latestProductIDProcessingCopy, out purchasedPackage))
            {
                ULogger.Info()("HandlePlatformPurchaseCancelled found package with productID: " + latestProductIDProcessingCopy);
            }
        }
        

        if (onPurchaseCanceled != null)
        {
            onPurchaseCanceled(purchasedPackage);
        }
    }

    protected void OnPurchaseCancelled()
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.Store_Canceled, null);
    }

    /// <summary>
    /// Logs an analytics error, then records a receipt failure with -1 as the player ID when
    /// APIData has none. The saved receipt carries no data or signature, so FilledReceipt on it
    /// returns false.
    /// </summary>
    protected void OnBadReceiptReceived(string error, string originalReceiptJson)
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.Store_Error, new AnalyticData(error));

        int playerID = apiData.PlayerID.HasValue ? apiData.PlayerID.Value : -1;
        SavedReceipt receipt = new SavedReceipt(playerID, null);
        ReceiptManager.LogReceiptFailure("Error: returned bad receipt: " + originalReceiptJson, "StoreRequest", receipt, 0, null);
    }
    #endregion


    #region PRIVATE METHODS
    /// <summary>
    /// Update types other than these two are ignored.
    /// </summary>
    private void HandleAPIDataSet(APIUpdateReceived updateType){
		if (updateType == APIUpdateReceived.StoreProducts){
            InitializeProducts();
        }else if (updateType == APIUpdateReceived.Lobby){
			RequestVirtualGoods();
		}
	}
    #endregion
}
