/*
 * Holds fixed constants shared by the client: screen, texture, platform, store and audio settings,
 * plus the string codes for card suits and ranks.
 */
using UnityEngine;

public class Definitions
{
    public const int SCREEN_SLEEP_TIMEOUT = 1;
    public const TextureFormat DOWNLOADED_TEXTURE_FORMAT = TextureFormat.RGBA32;
    public const int PLATFORM_ID = 2;
    public const string STORE_URL = "https://chrome.google.com/webstore/detail/five-o-poker/YOUR_EXTENSION_ID?hl=en";
    public const string REVIEW_URL = "market://details?id=com.prilanex.FiveOPoker";
    public const string ANDROID_PACKAGE_NAME = "com.prilanex.FiveOPoker";
    public const string IOS_APP_ID = "YOUR_IOS_APP_ID";
    public const string IOS_HD_APP_ID = "YOUR_IOS_APP_ID";
    public const int MAX_WIDTH_OF_SD = 1440;
    public const float VOLUME_FX = 0.95f;
    public const float VOLUME_MUSIC = 0.95f;
    public const float VOLUME_OFF = 0f;
    public const string LOCAL_ADMIN_PROFILE_IMAGE = "Local://AdminImage";
    public const string ADMIN_NAME = "Dana";
    public const double DEFAULT_UNLOADED_PRODUCT_COST = 999.66;

    public static string[] stringedSuits = new string[] { "h", "d", "s", "c" };
    /// <summary>
    /// Ranks are in ascending order from two to ace, so index 0 is "2", 8 is "T" and 12 is "A".
    /// </summary>
    public static string[] stringedRanks = new string[] { "2", "3", "4", "5", "6", "7", "8", "9", "T", "J", "Q", "K", "A" };
}
