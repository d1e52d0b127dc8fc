/*
 * Shows a personal message whose content appears only after its background image has been
 * downloaded. An error view appears instead if that has not happened within five seconds.
 * SetPopupItemsFromMessage starts the download, and OnBackgroundReceived marks the image as
 * received and switches to the content once.
 */
using System;
using System.Collections;
using UnityEngine;

public class Popup_Personal : PopupPainter
{
    public UnityEngine.UI.RawImage bgImage;
    public UnityEngine.UI.RawImage buttonImage;
    bool bgReceived = false;
    bool contentShown = false;

    Popup_PersonalMessage personalMessage;

    public override void SetPopupItemsFromMessage(PopupMessage popupMessage)
    {
        // A message of another type makes this cast throw; a null message is logged and closes the
        // popup.
        personalMessage = (Popup_PersonalMessage)popupMessage;
        if (personalMessage == null)
        {
            ULogger.Error()("Popup_PersonalMessage data is missing!");
            HideAndKill();
            return;
        }

        StartCoroutine(DownloadImagesAndShow());
    }

    public void OnBackgroundReceived(UnityEngine.UI.RawImage rawImage)
    {
        bgImage = rawImage;
        bgReceived = true;
        ShowContent();
    }

    public void OnPersonalButtonClicked()
    {
        // Clicks before the content is shown are ignored. A URL starting with "http" (so also
        // "https") is opened before closing; otherwise the popup just closes.
        if (!contentShown) { return; }
        AnalyticsLogger.AddLog(AnalyticLogMessage.PersonalMessage_Click);

        if (!string.IsNullOrEmpty(personalMessage.personal_message.button_url) && personalMessage.personal_message.button_url.StartsWith("http"))
            OpenURL(personalMessage.personal_message.button_url);

        HideAndKill();
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        SwitchToItems(new string[] { "LoadingIndicator" });
    }

    private void ShowContent()
    {
        if (!contentShown && bgReceived)
        {
            contentShown = true;
            SwitchToItems(new string[] { "Content" });
        }
    }

    IEnumerator DownloadImagesAndShow()
    {
        var timeout = 5f;
        bgReceived = false;

        //We should not use FetchAndSetTextureFromUrl, since our personalized messages are informing the player both with image and text.
        networkManager.GetTextureFromRuntimeOrDownloadTexture(this.personalMessage.personal_message.image, this.bgImage, onImageDownloaded: OnBackgroundReceived);
        // Always waits the full timeout, so the show analytic is logged five seconds after the
        // start even when the image arrived sooner; chips default to 0.
        yield return new WaitForSeconds(timeout);

        if (!contentShown)
        {
            SwitchToItems(new string[] { "Error" });
        }
        else
        {
            AnalyticsLogger.AddLog(AnalyticLogMessage.PersonalMessage_Show, new AnalyticData(personalMessage.personal_message.chips != null ? personalMessage.personal_message.chips.Value : 0, personalMessage.personal_message.name));
        }
    }
}
