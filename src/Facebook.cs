/*
 * Two plain classes with public fields carry picture data and a friends total.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookPictureData
{
    public bool is_silhouette;

    public string url;
}

public class FacebookFriendsSummary
{
    public int total_count;
}
