using System;

/// <summary>
/// A server message for the info queue; info names which one.
/// </summary>
[Serializable]
public class InfoMessage : ServiceClientMessage
{
    public string info;
}

[Serializable]
public class Info_Disconnect : InfoMessage
{
    public string client_id;
    /// <summary>
    /// "other_client" or "maintenance".
    /// </summary>
    public string reason;
}

[Serializable]
public class Info_Ads : InfoMessage
{
    public Ads ads;
}
