/*
 * Holds Facebook login state and reports token validity, user ID, access token and expiry. The
 * getters prefer the stored login response and fall back to the SDK's current access token,
 * returning null when neither exists.
 */
using Facebook.Unity;
using System;

[Serializable]
public class SocialConnectionData : IsPrintable
{
    public bool is_logged_in;
    public FacebookLoginResult response;
    // info from facebook login

    public SocialConnectionData()
    {
    }

    public bool IsTokenValid()
    {
        // An unexpired SDK token counts as valid first, unlike the getters below, which check the
        // stored response first; otherwise validity comes from the stored response, else false.
        if (AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.ExpirationTime > DateTime.Now)
            return true;
        else if (response != null)
            return response.IsTokenValid();
        else
            return false;
    }

    public string UserID
    {
        get
        {
            return response != null ? response.authResponse.userID
                                        : AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; ;
        }
    }

    public string accessToken
    {
        get
        {
            return response != null ? response.authResponse.accessToken
                                        : AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.TokenString : null;
        }
    }

    public string expirationAt
    {
        get
        {
            // Expiry comes from the response's expiresIn when present, otherwise from the token's
            // ExpirationTime, so the two strings may differ in form.
            return response != null ? response.authResponse.expiresIn.ToString()
                                        : AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.ExpirationTime.ToString() : null;                                      
        }
    }


}
