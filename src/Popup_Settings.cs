/*
 * Drives the settings popup: the player's avatar and name, sign-in or sign-out depending on
 * Facebook login, and on/off switches for music, sound effects and push notifications. Each audio
 * switch goes through a property whose setter changes the volume in AudioPlayer and shows the
 * matching on or off object. OnAwake only mirrors the current state and does not touch the volume.
 * The notification switch follows PushNotificator readiness and is refreshed when a
 * NotificationChange update arrives.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class Popup_Settings : PopupPainter
{
    /// <summary>
    /// Read once when the popup is created, not on each call.
    /// </summary>
    PushNotificator notificator = PushNotificator.Instance;

    public UnityEngine.UI.RawImage avatarImage;
    public UnityEngine.UI.Text playerName;

    public GameObject musicOn;
    public GameObject musicOff;
    public GameObject fxOn;
    public GameObject fxOff;

    public GameObject notificationsOn;
    public GameObject notificationsOff;

    /// <summary>
    /// The getter reads the live state from AudioPlayer, not from the toggle objects.
    /// </summary>
    private bool MusicOn
    {
        set
        {
            AudioPlayer.SwitchMusicVolume(value);
            musicOn.SetActive(value);
            musicOff.SetActive(!value);
        }
        get { return AudioPlayer.IsMusicOn(); }
    }

    private bool FXOn
    {
        set
        {
            AudioPlayer.SwitchFXVolume(value);
            fxOn.SetActive(value);
            fxOff.SetActive(!value);
        }

        get { return AudioPlayer.IsFXOn(); }
    }

    public void SetMusic(bool on)
    {
        MusicOn = on;
    }

    public void SetFX(bool on)
    {
        FXOn = on;
    }

    public void StopNotifications()
    {
        notificator.StopNotifications();
    }

    public void ResumeNotifications()
    {
        // When push is not ready on the device, the switch is forced back to off and nothing is
        // resumed.
        if (!notificator.IsPushReadyOnDevice)
        {
            notificationsOff.SetActive(true);
            notificationsOn.SetActive(false);
        }
        else
        {
            notificator.ResumeNotifications();
        }
    }

    public void SendSwitchAnalytics(string switchID)
    {
        if (string.IsNullOrEmpty(switchID))
        {
            ULogger.Error()("switchID is empty in SendSwitchAnalytics");
            return;
        }
        // Expects exactly two parts: "Music_on" gives Settings_Sounds with "1", and "fx-0" gives
        // Settings_SoundFX with "0". "sound_fx_on" splits into three parts and is rejected.
        var parts = switchID.Split(new char[] { '_', ' ', '-' });
        if (parts == null || parts.Length != 2)
        {
            ULogger.Error()(switchID + " switchID did not match the valid format");
            return;
        }
        AnalyticLogMessage logMessage = AnalyticLogMessage.Null;
        string analyticData = string.Empty;
        // The first part is matched case-insensitively and the second case-sensitively, so
        // "music_ON" is rejected.
        switch (parts[0].ToLower())
        {
            case "sounds":
            case "music":
                logMessage = AnalyticLogMessage.Settings_Sounds;
                break;
            case "fx":
            case "soundfx":
            case "effects":
                logMessage = AnalyticLogMessage.Settings_SoundFX;
                break;
            default:
                ULogger.Error()(switchID + " switchID did not match the valid format");
                return;
        }
        switch (parts[1])
        {
            case "on":
            case "1":
                analyticData = "1";
                break;
            case "off":
            case "0":
                analyticData = "0";
                break;
            default:
                ULogger.Error()(switchID + " switchID did not match the valid format");
                return;
        }
        AnalyticsLogger.AddLog(logMessage, new AnalyticData(analyticData));
    }

    protected override void HandleAPIUpdate(APIUpdateReceived updateType)
    {
        if(updateType == APIUpdateReceived.NotificationChange)
        {
            UpdateNotificationSwitch();
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        networkManager.GetTextureFromRuntimeOrDownloadTexture(apiData.CurrentPlayer.picture_url, avatarImage);
        playerName.text = apiData.CurrentPlayer.name;

        if(Facebook.Unity.FB.IsLoggedIn)
        {
            SwitchToItems(new string[] { "SignOut" });
        }
        else
        {
            SwitchToItems(new string[] { "SignIn" });
        }

        // Sets the objects directly instead of going through the setters, so opening the popup
        // switches no volume.
        var isMusicOn = MusicOn;
        musicOn.SetActive(isMusicOn);
        musicOff.SetActive(!isMusicOn);

        var IsFXOn = FXOn;
        fxOn.SetActive(IsFXOn);
        fxOff.SetActive(!IsFXOn);

        UpdateNotificationSwitch();
    }

    private void UpdateNotificationSwitch()
    {        
        // A missing PushNotificator instance counts as off.
        var isPushActive = PushNotificator.Instance != null && PushNotificator.Instance.IsPushReadyOnDevice;

        notificationsOff.SetActive(!isPushActive);
        notificationsOn.SetActive(isPushActive);
    }
}
