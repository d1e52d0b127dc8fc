using System;

/// <summary>
/// The chips packages of the store.
/// </summary>
[Serializable]
public class StoreProducts : IsPrintable
{
    public Package[] packages;

    /// <summary>
    /// Looks among the current store packages, then at the active offer.
    /// </summary>
    public static Package GetPackageWithID(string productID)
    {
        APIData apiData = APIData.GetInstance();
        if (apiData.CurrentStoreProducts != null && apiData.CurrentStoreProducts.packages != null)
        {
            foreach (Package package in apiData.CurrentStoreProducts.packages)
            {
                if (package != null && package.ProductID == productID)
                {
                    return package;
                }
            }
        }

        Package offerPackage = apiData.GetLatestOfferAsPackage();
        return offerPackage != null && offerPackage.ProductID == productID ? offerPackage : null;
    }
}
