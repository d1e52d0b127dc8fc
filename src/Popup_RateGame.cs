using UnityEngine;
using System.Collections;

public class Popup_RateGame : PopupPainter
{
    private bool wentAwayToReview = false;

    public void GoToReview()
    {
        wentAwayToReview = true;
        Utils.OpenURL("market://details?id=com.prilanex.FiveOPoker"); //Note: Bundle identifier and package names are different, so we need to use the package name to open it at the store
    }

    /// <summary>
    /// Runs when the app regains focus after the store was opened, so the review bonus is requested
    /// only after a trip to the store.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if (!pause && wentAwayToReview)
        {
            wentAwayToReview = false;
            networkManager.RequestByAction(new ApiAction(Actions.Bonus, "review"), null); //that will cause a response error for the rate dialog. It will send PopupUpdate. 
            // Lobby is requested 2 s later on the coroutine manager, because this popup is
            // destroyed right away.
            CoroutineManage.StartCoroutine(DelayRequest(networkManager));            
            HideAndKill();
        }
    }

    public static IEnumerator DelayRequest(NetworkManager netManager)
    {
        yield return new WaitForSeconds(2f);
        netManager.Request(NetworkRequest.GameLobby);
    }
}
