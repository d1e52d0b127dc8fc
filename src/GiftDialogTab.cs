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
		// The holder is hidden at zero and shown for counts above zero.
		if (giftCountHolder!=null)
			giftCountHolder.gameObject.SetActive(count > 0);
		giftCounter.text = count.ToString();
	}
	
}
