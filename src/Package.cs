using System;

/// <summary>
/// A chips package of the store; an active offer is sold as a package too.
/// </summary>
[Serializable]
public class Package
{
    public int? chips;
    public int? extra;
    public float price;
    public string priceWithCurrency;
    public float? reference_price_usd;
    public string product_id;
    public string hd_product_id;
    public string product_url;
    public Offer offer;

    public string ProductID
    {
        get { return product_id; }
    }

    public string AnalyticsName
    {
        get { return product_id; }
    }
}
