/*
 * Popup that, on awake, writes "V" followed by BuildDefs.androidBuild into the main text, and
 * leaves the text unchanged when either is missing.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Handles the 'About' popup.
/// </summary>
public class Popup_About : PopupPainter
{
    protected override void OnAwake()
    {
        base.OnAwake();
        if(mainText01 != null && apiData.BuildDefs != null)
            mainText01.text = "V" + apiData.BuildDefs.androidBuild;
    }
}
