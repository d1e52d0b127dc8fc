using UnityEngine;
using TMPro;

public class GiftDialogTab : MonoBehaviour {

	public GiftingTab tabType;
	public TextMeshProUGUI giftCounter;
	public GameObject giftCountHolder;

	public void SetGiftCount(int count)
	{
		if (giftCounter == null)
			return;
		// The holder is hidden at zero but is never shown again here for counts above zero.
		if ((count == 0)&&(giftCountHolder!=null))
			giftCountHolder.gameObject.SetActive(false);
		giftCounter.text = count.ToString();
	}
	
}
