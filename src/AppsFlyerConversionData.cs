using System;

/// <summary>
/// Attribution data from AppsFlyer; af_sub1 carries a promotion code.
/// </summary>
[Serializable]
public class AppsFlyerConversionData
{
    public string campaign;
    public string af_sub1;
}
