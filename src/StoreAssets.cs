/*
 * Gives the Soomla store the game's catalogue: one chip currency plus, for each added package, a
 * single-use good and a chip pack under the package's product ID. AddVirtualGood collects packages
 * into lists and skips repeated product IDs. CreateVirtualGoodsArrays must run before the goods
 * and pack getters, which return null arrays until then. A version number kept in PlayerPrefs can
 * be read and incremented.
 */
using System;
using Soomla;
using Soomla.Store;
using System.Collections.Generic;

public class StoreAssets : IStoreAssets {

	/// <summary>
	/// Price passed to every market purchase created here.
	/// </summary>
	private const double DEFAULT_COST = 999.66;
	private const string STORE_VERSION_PREFS_KEY = "StoreAssetsVersion";
	private const string STORE_TIME_PREFS_KEY = "StoreAssetsTime";
	
	public static VirtualCurrency CHIPS_CURRENCY = new VirtualCurrency("Chips", string.Empty, "currency_chips");
	public const string CHIPS_CURRENCY_ITEM_ID = "currency_chips";

	private VirtualGood[] virtualGoods;
	/// <summary>
	/// Product IDs already added; a second AddVirtualGood for the same ID returns early.
	/// </summary>
	private HashSet<string> initializedProductIDs = new HashSet<string>();
	private List<VirtualGood> virtualGoodsList = new List<VirtualGood>();

	private VirtualCurrencyPack[] virtualCurrencyPacks;
	private List<VirtualCurrencyPack> virtualCurrencyPackList = new List<VirtualCurrencyPack>();
	private List<string> categories = new List<string>();
	/// <summary>
	/// Static and loaded from PlayerPrefs on first use, defaulting to 0, so all instances share one
	/// cached value.
	/// </summary>
	private static int? version = null;
	public static VirtualCategory GENERAL_CATEGORY;

	public int GetVersion ()
	{
		if (version == null)
		{
			version = UnityEngine.PlayerPrefs.GetInt(STORE_VERSION_PREFS_KEY, 0);
		}
		return (int)version;
	}

	/// <summary>
	/// Stores the incremented version together with the current local time; with no stored key, the
	/// first bump saves 1.
	/// </summary>
	public void BumpVersion ()
	{
		if (version == null)
		{
			version = UnityEngine.PlayerPrefs.GetInt(STORE_VERSION_PREFS_KEY, 0);
		}
		if (version != null)
		{
			version = (int)version + 1;
		}
		UnityEngine.PlayerPrefs.SetInt(STORE_VERSION_PREFS_KEY, (int)version);
		UnityEngine.PlayerPrefs.SetString(STORE_TIME_PREFS_KEY, DateTime.Now.ToString());
		UnityEngine.PlayerPrefs.Save();
	}

	public void AddVirtualGood (Package package)
	{
	    if (package == null)
	    {
	        ULogger.Error().Invoke("Package is null! Aborting addition to Soomla.");
	        return;
	    }
		if(initializedProductIDs.Contains(package.ProductID))
		{
			return;
		}
		
		// For product ID "gold1" with 500 chips, the good gets Item_gold1 and the pack gets
		// Item_gold1500.
		string nameForID = "Item_" + package.ProductID;
		VirtualGood newPackageGood = new SingleUseVG (package.ProductID, string.Empty, nameForID, new PurchaseWithMarket (package.ProductID, DEFAULT_COST));
		virtualGoodsList.Add(newPackageGood);
		VirtualCurrencyPack goldPack = new VirtualCurrencyPack(package.ProductID, string.Empty, nameForID + package.chips.Value.ToString(), package.chips.Value, CHIPS_CURRENCY_ITEM_ID, new PurchaseWithMarket(package.ProductID, DEFAULT_COST));
		virtualCurrencyPackList.Add(goldPack);
		categories.Add(nameForID);
		initializedProductIDs.Add(package.ProductID);
	}
	
	/// <summary>
	/// Copies the lists into the arrays the getters return and rebuilds GENERAL_CATEGORY from every
	/// added name; packages added after this call appear only after it is called again.
	/// </summary>
	public void CreateVirtualGoodsArrays()
	{
		virtualGoods = virtualGoodsList.ToArray();
		virtualCurrencyPacks = virtualCurrencyPackList.ToArray();
		GENERAL_CATEGORY = new VirtualCategory ("General", new List<string>(categories.ToArray()));
	}

	// see IStoreAssets

	public VirtualCurrency[] GetCurrencies() {
		return new VirtualCurrency[]{
			CHIPS_CURRENCY
		};
	}

	public VirtualGood[] GetGoods() {
		return virtualGoods;
	}

	public VirtualCurrencyPack[] GetCurrencyPacks() {
		return virtualCurrencyPacks;
	}

	public VirtualCategory[] GetCategories() {
		return new VirtualCategory[]{
			GENERAL_CATEGORY
		};
	}

}
