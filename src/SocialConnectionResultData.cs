/*
 * Holds the outcome of a social connection request and the list of IDs it was sent to; the
 * defaults are Error and null.
 */
using UnityEngine;
using System.Collections.Generic;

public class SocialConnectionResultData
{
    public SocialConnectionResult result;
    public List<string> sentToListOfIDS;

    public SocialConnectionResultData(SocialConnectionResult result = SocialConnectionResult.Error, List<string> idsList = null)
    {
        this.result = result;
        sentToListOfIDS = idsList;
    }
}
