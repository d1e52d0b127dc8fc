using UnityEngine;

/// <summary>
/// The downloaded store background, if any, and the name of its image for analytics.
/// </summary>
public static class StoreDesign
{
    public static Texture2D BgImage { get; private set; }
    public static string UsedImageName { get; private set; }
}
