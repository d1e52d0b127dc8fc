/*
 * Closes the waiting popup as soon as a game starts or finishes, the lobby arrives, or a wait
 * begins or is cancelled; other updates are ignored.
 */
using UnityEngine;

public class Popup_PleaseWait : PopupPainter {
    protected override void HandleAPIUpdate(APIUpdateReceived updateType)
    {
        switch (updateType)
        {
            case APIUpdateReceived.GameOn:
            case APIUpdateReceived.Lobby:
            case APIUpdateReceived.GameFinished:
            case APIUpdateReceived.Wait:
            case APIUpdateReceived.WaitCancelled:
                HideAndKill();
                break;
        }     
    }  
}
