using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// If you need to add a new one time tip, add a new key into oneTimeTip list 
/// and use index for it.
/// 
/// If you need to add always showing tip, add integer constant for it and put it into 
/// allTimeTip list.
/// 
/// </summary>
public class TipManager : MonoBehaviour {
    
	/// <summary>
	/// key is the PlayerPrefs name that persists whether the tip was shown.
	/// </summary>
	[Serializable]
	public class OneTimeTip{
		public string key;
		public bool wasShowed = false;
	}

	public OneTimeTip[] oneTimeTips;
    public int[] allTimeTipsIndex;

    GameUI gameUI;
	
	public bool clear = false;
	
	void Awake ()
	{
		CheckTips ();
	}

	void Update ()
	{
		// Inspector flag; ticking it clears saved tips once on the next frame.
		if (clear)
		{
			clear = false;
			ClearTips ();
		}
	}
	
    /// <summary>
    /// Shows the tip for provided tip Index.
    /// </summary>
    /// <param name="tipIndex">Tip index.</param>
    public void ShowTip(int tipIndex) {
        if(tipIndex < 0 || tipIndex >= allTimeTipsIndex.Length) {
            ULogger.Error().Invoke("Out of bounds tipIndex! = " + tipIndex);
            return;
        }

        StartCoroutine("ShowTipWhenReady", tipIndex);
    }

    /// <summary>
    /// Shows the one time tip for provided tip Index.
    /// This method searches oneTimeTips for key and checks if given tip was shown recently.
    /// </summary>
    /// <param name="tipIndex">Tip index.</param>
    public void ShowOneTimeTip(int tipIndex) {
        if(tipIndex < 0 || tipIndex >= oneTimeTips.Length) {
            ULogger.Error().Invoke("Out of bounds one time tipIndex! = " + tipIndex);
            return;
        }

		// Tips already shown are skipped; StopAllCoroutines also cancels any pending show or hide.
		if (!oneTimeTips[tipIndex].wasShowed) {
            StopAllCoroutines();
            StartCoroutine("ShowOneTimeTipWhenReady", tipIndex);
		}
    }

    public void HideTips() {
        StopAllCoroutines();
        StartCoroutine("HideTipsWhenReady");
        
    }

    /// <summary>
    /// Clears all saved value of one time tip.
    /// Because of this all one time tips will be showed again
    /// after game restart.
    /// </summary>
	public void ClearTips ()
	{
		foreach (OneTimeTip ott in oneTimeTips) {
			PlayerPrefs.DeleteKey (ott.key);
			ott.wasShowed = false;
		}
		PlayerPrefs.Save ();
	}
	
    /// <summary>
    /// Checks if given tip was shown and sets the wasShown property.
    /// Called on Awake.
    /// </summary>
	void CheckTips ()
	{
		foreach (OneTimeTip ott in oneTimeTips) {
			// Any non-zero stored value counts as shown.
			ott.wasShowed = PlayerPrefs.GetInt (ott.key, 0) != 0;
		}
	}

    /// <summary>
    /// Waits for GameUI to be instantiated and than shows provided tip index.
    /// </summary>
    /// <returns>The tip when ready.</returns>
    /// <param name="tipIndex">Tip index.</param>
    IEnumerator ShowTipWhenReady(int tipIndex) {
        yield return StartCoroutine("WaitToFindGameUI");

        gameUI.ShowTip(tipIndex);
    }

    /// <summary>
    /// Waits for GameUI to be instantiated and than shows one time tip index.
    /// </summary>
    /// <returns>The one time tip when ready.</returns>
    /// <param name="tipIndex">Tip index.</param>
    IEnumerator ShowOneTimeTipWhenReady(int tipIndex) {
        yield return StartCoroutine("WaitToFindGameUI");

        APIData apiData = APIData.GetInstance();
        // The tip shows only to players with no games played or unknown player data, but is marked
        // shown either way.
        if(apiData == null || apiData.CurrentPlayer == null || apiData.CurrentPlayer.GamesPlayed() < 1) {
            gameUI.ShowTip(tipIndex);
        }

        PlayerPrefs.SetInt(oneTimeTips[tipIndex].key, 1);
        PlayerPrefs.Save();
        oneTimeTips[tipIndex].wasShowed = true;
    }

    /// <summary>
    /// Waits for GameUI to be instantiated and than hides all of the tips.
    /// </summary>
    /// <returns>The tips when ready.</returns>
    IEnumerator HideTipsWhenReady() {
        yield return StartCoroutine("WaitToFindGameUI");

        gameUI.HideTips();
    }

    /// <summary>
    /// Coroutine for waiting for GameUI to be instantiated.
    /// </summary>
    /// <returns>The to find game UI.</returns>
    IEnumerator WaitToFindGameUI() {
        // Polls twice a second and never times out if GameUI never appears.
        while(gameUI == null) {
            yield return new WaitForSeconds(0.5f);
            gameUI = FindObjectOfType<GameUI>();
        }
    }
}
