/*
 * Defines a message payload and a popup that shows it. On start, loadingData is cast to
 * GeneralMessage, its text goes into the main text, and its two flags toggle the cancel button and
 * the loading indicator.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Data structure carrying message
/// </summary>
public struct GeneralMessage
{
    public string message;
    public bool showCancel;
    public bool showLoadingIndicator;

    /// <summary>
    /// With the defaults, the message shows a cancel button and no loading indicator.
    /// </summary>
    public GeneralMessage(string message, bool showCancel = true, bool showLoadingIndicator = false)
    {
        this.message = message;
        this.showCancel = showCancel;
        this.showLoadingIndicator = showLoadingIndicator;
    }
}

/// <summary>
/// Handles the 'General message' popup. Shows message from GeneralMessage structure
/// </summary>
public class Popup_GeneralMessage : PopupPainter 
{
    public GameObject cancelButton;
    public GameObject loadingIndicator;

    GeneralMessage generalMessage;
    protected override void OnStart()
    {
        base.OnStart();
        // loadingData must box a GeneralMessage; a null value or any other type throws on this
        // unboxing cast.
        generalMessage = (GeneralMessage)loadingData;
        mainText01.text = generalMessage.message;

        cancelButton.SetActive(generalMessage.showCancel);
        loadingIndicator.SetActive(generalMessage.showLoadingIndicator);
    }
}
