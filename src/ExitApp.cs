/*
 * Handles Escape, which is also how Unity reports the Android back button. It acts on the first
 * match in a fixed priority: an open exit-game dialog gets DontExit, the game UI gets the back
 * press, the win popup asks to leave, opponent search is cancelled, open panels are closed, and
 * otherwise the exit-app popup is shown.
 */
using UnityEngine;

public class ExitApp : MonoBehaviour
{
    void Awake()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonClicked();
        }
    }

    private void BackButtonClicked()
    {
        Popup_ExitFromGame exitFromGame = GetExitGameDialog();
        // Checked first, so a press while this dialog is open calls DontExit instead of reaching
        // the later cases.
        if (exitFromGame != null)
        {
            exitFromGame.DontExit();
            return;
        }

        GameUI gameUI = GetGameUI();
        if (gameUI != null)
        {
            gameUI.OnBackButtonClicked();
            return;
        }

        Popup_Win win = GetWinPopup();
        if (win != null)
        {
            StateProcessor.ShowLocalPopup("Popup_ExitGame", false, null);
            return;
        }

        Popup_FindOpponent findOpponentDialog = GetFindAnOpponent();
        if (findOpponentDialog != null)
        {
            findOpponentDialog.MarkCancelSelected();
            return;
        }

        if (PanelPainter.HasOpenedPanels())
        {
            PanelPainter.CloseAllPanels();
            return;
        }

        StateProcessor.ShowLocalPopup("Popup_ExitApp", false, null);
    }

    private Popup_ExitFromGame GetExitGameDialog()
    {
        // FindObjectOfType returns only active objects, so an inactive dialog counts as absent.
        return FindObjectOfType<Popup_ExitFromGame>();
    }

    private GameUI GetGameUI()
    {
        return FindObjectOfType<GameUI>();
    }

    private Popup_FindOpponent GetFindAnOpponent()
    {
        return FindObjectOfType<Popup_FindOpponent>();
    }

    private Popup_Win GetWinPopup()
    {
        return FindObjectOfType<Popup_Win>();
    }
}
