using System;

/// <summary>
/// A timed chips deal; without expires_at it counts as inactive.
/// </summary>
[Serializable]
public class Offer
{
    public int? chips;
    public float price_usd;
    public DateTime? expires_at;
    public string image;
    public string product_id;
    public string hd_product_id;
}
