/*
 * Assigns one TextMeshPro font asset to every entry in tmpText; a null or empty array changes
 * nothing.
 */
using UnityEngine;
using I2.Loc;
using TMPro;

[System.Serializable]
public class FontUpdatableTextObjects
{
	public TextMeshProUGUI[] tmpText;

	public void UpdateAllTMPTextObjects(TMP_FontAsset fontAsset)
	{
		if (tmpText == null || tmpText.Length < 1)
			return;

		for (int i = 0; i < tmpText.Length; i++) {
			tmpText [i].font = fontAsset;
		}
	}
}
