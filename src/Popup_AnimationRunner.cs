/*
 * Short-lived popup that starts the lobby's chips or gifts animation, chosen by an integer passed
 * in loadingData, and then destroys itself. If no lobby exists at start, it polls for one every
 * half second for about four seconds, animates if one appears, and is destroyed either way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Popup_AnimationRunner : PopupPainter
{
    public RefillAnimations refillAnimationType = RefillAnimations.NotSet;

    protected override void OnStart()
    {
        base.OnStart();

        if(loadingData != null) {
            // loadingData is unboxed as an int before the cast to RefillAnimations.
            refillAnimationType = (RefillAnimations)(int)loadingData;
        }

        if(AnimateChips())
        {
            Destroy(gameObject);
        }
        else
        {
            StartCoroutine(WaitAWhileAndRetryAnimate());
        }
    }

    bool AnimateChips()
    {
        LobbyUI objLobby = LobbyHolder.ExistingLobby();
        if(objLobby != null)
        {
            if(refillAnimationType == RefillAnimations.ChipsCollected) {
                objLobby.chipsAnimator.StartAnimation();
            } else if(refillAnimationType == RefillAnimations.GiftsCollected) {
                objLobby.giftAnimator.StartAnimation();
            }
            // Returns true whenever a lobby exists, even for NotSet or any other value where
            // nothing animates.
            return true;
        }
        return false;
    }

    IEnumerator WaitAWhileAndRetryAnimate()
    {
        LobbyUI objLobby = null;

        // Allows eight half-second waits: after the eighth, timeoutTry reaches 0 and the loop
        // stops if no lobby has appeared.
        float timeoutTry = 4;

        do
        {
            yield return new WaitForSeconds(0.5f);
            timeoutTry -= 0.5f;
            objLobby = LobbyHolder.ExistingLobby();
        }
        while(objLobby == null && timeoutTry > 0);

        if(objLobby != null)
        {
            AnimateChips();
        }

        Destroy(gameObject);
    }
}
