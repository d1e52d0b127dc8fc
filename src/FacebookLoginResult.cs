using System;

/// <summary>
/// The response part of a Facebook login result.
/// </summary>
[Serializable]
public class FacebookLoginResult
{
    public FacebookAuthResponse authResponse;

    private DateTime receivedAt = DateTime.Now;

    /// <summary>
    /// expiresIn counts seconds from when the login result was received.
    /// </summary>
    public bool IsTokenValid()
    {
        return authResponse != null && !string.IsNullOrEmpty(authResponse.accessToken) && receivedAt.AddSeconds(authResponse.expiresIn) > DateTime.Now;
    }
}

[Serializable]
public class FacebookAuthResponse
{
    public string userID;
    public string accessToken;
    public long expiresIn;
}
