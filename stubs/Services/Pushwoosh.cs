// Stand-in for the Pushwoosh push SDK: registering gives a push token and HWID made on this machine,
// delivered through the registration event on the main thread. No pushes arrive.
using System;
using UnityEngine;

public class Pushwoosh
{
    private static Pushwoosh instance;

    public static string ApplicationCode { get; set; }
    public static string GcmProjectNumber { get; set; }

    public static Pushwoosh Instance => instance ??= new Pushwoosh();

    public event Action<string> OnRegisteredForPushNotifications;
    public event Action<string> OnFailedToRegisteredForPushNotifications;
    public event Action<string> OnPushNotificationsReceived;

    public string PushToken { get; private set; } = string.Empty;
    public string HWID => LocalIds.Stable("pushwoosh-hwid").Substring(0, 32);

    public void RegisterForPushNotifications()
    {
        EngineLoop.Post(() =>
        {
            if (string.IsNullOrEmpty(ApplicationCode))
            {
                OnFailedToRegisteredForPushNotifications?.Invoke("Application code is not set");
                return;
            }
            if (string.IsNullOrEmpty(PushToken))
            {
                PushToken = LocalIds.Random(32);
            }
            OnRegisteredForPushNotifications?.Invoke(PushToken);
        });
    }
}
