/// <summary>
/// Holds three public fields, typed Offerwall, Interstitials and Video, with no behaviour of its
/// own.
/// </summary>
public class Ads {
    public Offerwall offerwall;
    public Interstitials interstitials;
    public Video video;
}
