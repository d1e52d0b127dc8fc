/*
 * Shows or hides a notice built from the localized LevelToOpenNotice format with the level filled
 * in.
 */
using UnityEngine;
using TMPro;

public class LevelNote : MonoBehaviour {

	public TextMeshProUGUI noteText;

	public void SetLevel(int level)
	{
		string note = string.Format (I2.Loc.ScriptLocalization.Get("LevelToOpenNotice"), level);
		noteText.text = note;
	}

	public void Hide()
	{
		gameObject.SetActive (false);
	}

	public void Show()
	{
		gameObject.SetActive (true);
	}
}
