/*
 * Fills a leaderboard row with a name, localized XP text and an avatar. Reading or writing Picture
 * also activates the row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TopPlayerView : MonoBehaviour {

	[SerializeField] protected RawImage     picture;
	public Text                    nameText;
	public TextMeshProUGUI         xp;

	public Texture defaultAvatar;

	public void SetView(string playerName, int exPoints) {
		nameText.text = playerName;
		xp.text = string.Format(I2.Loc.ScriptLocalization.Get("Leaderboard_xp_msg"), exPoints.ToString("N0"));
	}

	public RawImage Picture {
		get { gameObject.SetActive(true); return picture; }
		set {  gameObject.SetActive(true);
            // Copies the texture from the given image; a missing image or texture falls back to
            // defaultAvatar.
            if(picture != null && value != null && value.texture != null)
                picture.texture = value.texture;
            else
                picture.texture = defaultAvatar;
		}
	}

	/// <summary>
	/// Clears the view
	/// </summary>
	public void InActivate() {
		// Unity's overloaded null check is false for a destroyed object, so calls on a destroyed
		// row are ignored.
		if (this != null && gameObject != null) {
			gameObject.SetActive (false);
		}
	}
}
