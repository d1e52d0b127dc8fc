// Stand-in for the AppsFlyer attribution SDK: conversion data is sent, on the main thread, to the
// named callback object's method as a JSON string; it names no campaign unless a test sets
// AppsFlyerStandIn.Campaign / AfSub1.
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

public static class AppsFlyer
{
    private static string devKey;
    private static string appId;

    public static void setAppsFlyerKey(string key) { devKey = key; }
    public static void setAppID(string id) { appId = id; }
    public static void setIsDebug(bool isDebug) { }

    public static string getAppsFlyerId()
    {
        return LocalIds.StableDigits("appsflyer-time", 13) + "-" + LocalIds.StableDigits("appsflyer-id", 19);
    }

    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
    {
        EngineLoop.Post(() =>
        {
            GameObject target = GameObject.Find(callbackObject);
            if (target == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(devKey) || string.IsNullOrEmpty(appId))
            {
                Send(target, callbackFailedMethod, "AppsFlyer dev key or app id is not set");
                return;
            }
            Send(target, callbackMethod, ConversionJson());
        });
    }

    // Calls the method on every behaviour of the object that has it, as a sent message would.
    private static void Send(GameObject target, string method, string value)
    {
        foreach (MonoBehaviour behaviour in target.GetComponentsInChildren<MonoBehaviour>())
        {
            if (behaviour.gameObject != target)
            {
                continue;
            }
            var m = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            m?.Invoke(behaviour, new object[] { value });
        }
    }

    private static string ConversionJson()
    {
        var data = new Dictionary<string, object>();
        bool campaign = !string.IsNullOrEmpty(AppsFlyerStandIn.Campaign) || !string.IsNullOrEmpty(AppsFlyerStandIn.AfSub1);
        data["af_status"] = campaign ? "Non-organic" : "Organic";
        data["is_first_launch"] = true;
        if (!string.IsNullOrEmpty(AppsFlyerStandIn.Campaign))
        {
            data["campaign"] = AppsFlyerStandIn.Campaign;
        }
        if (!string.IsNullOrEmpty(AppsFlyerStandIn.AfSub1))
        {
            data["af_sub1"] = AppsFlyerStandIn.AfSub1;
        }
        return JsonConvert.SerializeObject(data);
    }
}

public static class AppsFlyerStandIn
{
    /// <summary>Stand-in only: campaign name put in the conversion data (none by default).</summary>
    public static string Campaign;
    /// <summary>Stand-in only: af_sub1 (promo code) put in the conversion data (none by default).</summary>
    public static string AfSub1;
}
