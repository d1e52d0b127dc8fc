/*
 * Bridges the game and the page hosting it. Public methods take commands such as opening panels,
 * toggling sound, naming a state listener and setting debug mode, while static methods send JSON
 * strings out through Application.ExternalCall. The listener name and the debug flag are static,
 * so any instance's setters affect the static senders.
 */
using UnityEngine;

public class ExternalInterface : MonoBehaviour
{
    #region STATIC

    static ExternalInterface instance = null;
    static string nameOfExternalMethodToCallOnChange;
    static bool isDebug = false;

    #endregion

    void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        Destroy(this.gameObject);
    }

    public void RunGameAction(string jsonAction)
    {
    }

    public void SetStateListener(string listenerFunctionName)
    {
        nameOfExternalMethodToCallOnChange = listenerFunctionName;
    }

    /// <summary>
    /// Only 1 and 0 change the flag; any other value leaves it as it is.
    /// </summary>
    public void SetDebugMode(int isOn)
    {
        if (isOn == 1)
        {
            isDebug = true;
        }
        else if (isOn == 0)
        {
            isDebug = false;
        }
    }

    public void ShowBuyChips()
    {
        StateProcessor.ShowLocalPopup("Popup_Store");
    }

    public void ShowInviteFriends()
    {
        StateProcessor.ShowPanel("Popup_Gifts", typeof(PopupPainter));
    }

    public void ShowSendGifts()
    {
        StateProcessor.ShowPanel("Popup_Gifts", typeof(PopupPainter));
    }

    public void ToggleSound()
    {
        // If either sound is on, both turn off; only when both are off do both turn on.
        if (AudioPlayer.IsMusicOn() || AudioPlayer.IsFXOn())
        {
            AudioPlayer.SwitchMusicVolume(false);
            AudioPlayer.SwitchFXVolume(false);
        }
        else
        {
            AudioPlayer.SwitchMusicVolume(true);
            AudioPlayer.SwitchFXVolume(true);
        }
    }

    public static void GameDebugLog(string logType, string jsonResponse)
    {
		if (isDebug)
		{
			Application.ExternalCall("GameDebugLog", logType, jsonResponse);
		}
    }

    public static void OnStateChange(string jsonResponse)
    {
        // State changes go nowhere until SetStateListener names a page function.
        if (string.IsNullOrEmpty(nameOfExternalMethodToCallOnChange))
        {
            return;
        }

        Application.ExternalCall(nameOfExternalMethodToCallOnChange, jsonResponse);
    }
}
