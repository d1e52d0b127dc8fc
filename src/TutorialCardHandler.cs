/*
 * Shows tutorial overlays, the versus icon and a hand ranking label, after a delay and with an
 * optional later fade-out. Null delays count as zero.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class TutorialCardHandler : CardHandler {

	public GameObject     handRanking;
	public GameObject     vsIcon;

    public TextMeshProUGUI handRankingText;

    public void ShowVSIcon (float? showDelay, float? hideDelay)
    {
		StartCoroutine (ShowGameObjectAfterAWhile (vsIcon, showDelay.HasValue ? showDelay.Value: 0, hideDelay.HasValue ? hideDelay.Value: 0));
    }
    
    public void HideVSIcon ()
    {
        vsIcon.SetActive(false);
    }

	public void ShowHandRanking(string text, float? showDelay, float? hideDelay) {
		handRankingText.text = text;
        handRankingText.font = FontManager.MainTMPFont;

		StartCoroutine(ShowGameObjectAfterAWhile(handRanking, showDelay.HasValue ? showDelay.Value: 0, hideDelay.HasValue ? hideDelay.Value: 0));
	}

	public void HideHandRanking() {
		handRanking.SetActive(false);
	}
		
	IEnumerator ShowGameObjectAfterAWhile(GameObject go, float showTime, float hideTime) {
		yield return new WaitForSeconds(showTime);
		if(!go.activeInHierarchy) {
			go.SetActive(true);
		}

		// A hideTime of 0 leaves the object shown until HideVSIcon or HideHandRanking is called.
		if(hideTime > 0) {
			// hideTime is measured from the call, not from when the object appears: show 1 and
			// hide 3 keep it up for 2 seconds before the fade.
			hideTime -= showTime;
			yield return new WaitForSeconds(hideTime);
			// Needs an Animator with a FadeOutGroup state on the object. The half-second wait lets
			// the fade play before deactivation.
			go.GetComponent<Animator>().Play("FadeOutGroup");
			yield return new WaitForSeconds(0.5f);
			go.SetActive(false);

		}
	}
}
