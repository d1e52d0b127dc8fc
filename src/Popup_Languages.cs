/*
 * Language picker. On awake it reapplies the current I2 language. Each pick sets the language,
 * switches on the item group named by the language key and has the existing lobby update its font.
 */
using UnityEngine;
using TMPro;

// derived from I2
public class Popup_Languages : PopupPainter
{
    protected override void OnAwake()
    {
        base.OnAwake();

        SwitchToLanguage(I2.Loc.LocalizationManager.CurrentLanguage);
    }

    public void SwitchToLanguage(string languageKey)
    {
        I2.Loc.LocalizationManager.CurrentLanguage = languageKey;
        SwitchToItems(languageKey);

        LobbyUI lobby = LobbyHolder.ExistingLobby();
        lobby.UpdateFontForCurrentLanguage();
    }
}
