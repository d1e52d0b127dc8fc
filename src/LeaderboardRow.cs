/*
 * Row of a leaderboard whose write-only properties push rank, avatar, name, level and XP into its
 * widgets.
 */
using UnityEngine;

using I2.Loc;

using TMPro;
using UnityEngine.UI;  

public class LeaderboardRow : MonoBehaviour {
	
	public delegate void OnAvatarImageSet(RawImage avatarImage, int index);
	/// <summary>
	/// Called with the downloaded image and this row's rank, passed as the index.
	/// </summary>
	public OnAvatarImageSet onAvatarImageSet;
	
	public Texture defaultAvatar;
	
	private NetworkManager networkManager;
	
	[SerializeField]
	protected Image background;
	[SerializeField]
	protected RawImage avatarImage;
	[SerializeField]
	protected TextMeshProUGUI rankText;
	[SerializeField]
	protected Text nameText;
	[SerializeField]
	protected TextMeshProUGUI levelText;
	[SerializeField]
	protected TextMeshProUGUI xpText;
	private int rank;
	
	public Sprite highlightedBGsprite;
	public Sprite normalBGsprite;


	void Awake(){
		// PictureURL depends on this manager, so it must be set only after Awake.
		networkManager = NetworkManager.GetInstance ();
	}

	public int Rank
	{
		set {
			rank = value;
			// Odd ranks get the highlighted background, e.g. 3 is highlighted and 4 normal.
			background.sprite = rank % 2 != 0 ? highlightedBGsprite : normalBGsprite;
			rankText.text = value.ToString ("N0");
		}
	}
	
	public string PictureURL
	{
		set {
			// The default avatar shows until the download callback fires.
			avatarImage.texture = defaultAvatar;
			networkManager.GetTextureFromRuntimeOrDownloadTexture (value, avatarImage, false, new OnRawImageWasDownloaded (HandleDownloadedImage));
		}
	}
	
	public string Name
	{
		set {
			nameText.text = value.ToString ();
		}
	}
	
	public int Level
	{
		set {
			levelText.text = value.ToString ("N0");
		}
	}
	
	public int Xp
	{
		set {
			xpText.text = value.ToString ("N0");
		}
	}
	
	public void HandleDownloadedImage(RawImage downloadedImage)
	{
		if (onAvatarImageSet != null) {
			onAvatarImageSet (downloadedImage, rank);
		}
	}
}
