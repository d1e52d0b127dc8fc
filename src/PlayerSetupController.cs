/*
 * Drives a dialog where the player edits their name and avatar. Enabling it logs an analytics
 * event and fills in the fonts, the name from apiData.CurrentPlayer and the avatar texture from
 * the lobby's top panel. Each throttled update copies that texture again until the player picks a
 * new avatar. Name edits are checked before being kept in newName and avatar picks go into
 * newAvatar; OnAccept sends both in one SetPlayer request and destroys the dialog when the reply
 * arrives with data. Declining, or accepting with nothing changed, destroys it at once, and
 * disabling it returns the lobby to its main view.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.BadWord;

public class PlayerSetupController : APIController 
{
    public AvatarSelection avatarSelection; 
    public Text nameText;
    public Image avatarImage;
    public RawImage rawAvatarImage;
    public InputField inputField;
    public Text inputPlaceHolder;
    public Text inputText;
    public GameObject loadingIndicator;
    public FontUpdatableTextObjects tmpTextObjects;

    private Sprite newAvatar;
    private string newName;
    private SetPlayerData updatedPlayerData;

    /// <summary>
    /// True only when the player declined, so OnDisable logs a close event for that case alone;
    /// OnAccept clears it.
    /// </summary>
    private bool userRequestedToClose;

    GameObject avatarGO;
    GameObject rawAvatarGO;

	/// <summary>
	/// Looked up again on each read while still null, so a lobby that appears later is still found.
	/// </summary>
	private LobbyUI lobbyUI {
		get {
			if (this._lobbyUI == null)
				this._lobbyUI = LobbyHolder.ExistingLobby();
			return this._lobbyUI;
		}
	}

	private LobbyUI _lobbyUI;
    BadWordManager badWordManager;

    protected override void OnAwake()
    {
        base.OnAwake();
    }

    void OnEnable()
    {
        AnalyticsLogger.AddLog(AnalyticLogMessage.Avatar_Show);
        this.Setup();
    }

    void OnDisable()
    {

        if (userRequestedToClose)
        {
            AnalyticsLogger.AddLog(AnalyticLogMessage.Avatar_Close);
        }

        userRequestedToClose = false;

        // The dialog can exist without a lobby, in which case no lobby view change is made.
        if (lobbyUI == null)
        {
            return;
        }

		this.lobbyUI.ViewingMainLobby();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Keeps the shown avatar in step with the lobby's until a new one is picked.
        this.SetupAvatar();
    }

    public void OnNameChanged()
    {
        // A rejected name puts the server's name back in the field and clears newName, so OnAccept
        // sends no name.
        if (string.IsNullOrEmpty(inputField.text))
        {
            ULogger.Error()("May not change name to an empty name!");
            this.ResetNameToCurrentInServer();
            return;
        }

        if (BadWordManager.Contains(inputField.text))
        {
            ULogger.Error()("May not change name to a bad name!");
            this.ResetNameToCurrentInServer();
            return;
        }

        // The comparison is case-sensitive, so changing only letter case, such as 'sam' to 'Sam',
        // counts as a change.
        if(string.Compare(inputField.text, apiData.CurrentPlayer.first_name) == 0)
        {
            ULogger.Warning()("Name was not changed.");
            this.ResetNameToCurrentInServer();
            return;
        }

        newName = inputField.text;
        this.SetupName(newName);
    }

    public void OnAvatarChanged()
    {
        // newAvatar marks that a pick happened; from then on SetupAvatar stops overwriting the
        // shown image.
        this.newAvatar = this.avatarSelection.SelectedSprite;
        this.avatarImage.sprite = this.avatarSelection.SelectedSprite;
        this.SwitchToSelectedAvatar(true);
    }

    public void OnAccept()
    {
        userRequestedToClose = false;

        SetPlayerData playerData; 

        playerData = new SetPlayerData();

        var change = false;
        var changeProfile = false;

        if(!string.IsNullOrEmpty(this.newName))
        {
            playerData.firstName = this.newName;
            change = true;
            playerData.analyticsData = new AnalyticData(this.newName);
        }

        // An avatar is sent only when one was picked and the selection has a URL; otherwise the
        // picture source is set to None.
        if(this.newAvatar != null && !string.IsNullOrEmpty(avatarSelection.SelectedAvatarUrl))
        {
            playerData.pictureUrl = this.avatarSelection.SelectedAvatarUrl;
            playerData.pictureSource = PictureSourceType.General;
            changeProfile = true;

            // When the name also changed, the analytics data built from the name keeps it, with
            // amount set to the avatar ID. Name and avatar 7 together give name-based data with
            // amount 7.
            if (playerData.analyticsData == null)
            {
                playerData.analyticsData = new AnalyticData(avatarSelection.SelectedAvatarID);
            }
            else 
            {
                playerData.analyticsData.amount = avatarSelection.SelectedAvatarID;
            }
        }
        else
        {
            playerData.pictureSource = PictureSourceType.None;
        }


        // The sent data is kept so the reply handler can log the same analytics data.
        if (change || changeProfile)
        {
            this.updatedPlayerData = playerData;
            this.loadingIndicator.SetActive(true);
            // send request to server to change player name and avatar
            NetworkManager.GetInstance().RequestByAction(new ApiAction(Actions.SetPlayer, playerData), this.HandleNetworkResponse);
        }
        else 
        {
            this.CloseDialog();
        }


    }

    public void HandleNetworkResponse(NetworkRequest requestType, System.Object dataReceived, System.Object error)
    {
        // The dialog is destroyed only on a successful SetPlayer reply; a failed one leaves it open
        // with the edits, so the player can accept again or decline.
        if(requestType == NetworkRequest.SetPlayer)
        {
            if (dataReceived == null)
            {
                this.loadingIndicator.SetActive(false);
                return;
            }
		// Only this successful path logs the accept event and refreshes the lobby's profile
		// pictures before the dialog is destroyed.
		AnalyticsLogger.AddLog(AnalyticLogMessage.Avatar_Accept, this.updatedPlayerData.analyticsData);
            this.lobbyUI.UpdateProfilePictures();
            UnityEngine.Object.Destroy(this.gameObject);
        }
    }

    public void OnDecline()
    {
        userRequestedToClose = true;
        this.CloseDialog();
    }

    /// <summary>
    /// The field is cleared after the reset, while the name label keeps showing the server's name.
    /// </summary>
    public void OnClearNameChange()
    {
        this.ResetNameToCurrentInServer();
        this.inputField.text = string.Empty;
    }

    public void PlayAudioClip(string clip)
    {
        AudioPlayer.MainAudio.PlayClip(clip);
    }

    /// <summary>
    /// Destroying the object disables it first, so OnDisable still logs a decline and restores the
    /// lobby view.
    /// </summary>
    void CloseDialog()
    {
        this.newName = null;
        this.newAvatar = null;
        UnityEngine.Object.Destroy(this.gameObject);
    }

    void Setup()
    {
        this.SetupFonts();
        this.SetupAvatar();
        this.SetupName(apiData.CurrentPlayer.first_name);
    }

    void SetupFonts()
    {
        this.inputPlaceHolder.font = FontManager.MainFont;
        this.inputText.font = FontManager.MainFont;
        this.nameText.font = FontManager.MainFont;
	     this.tmpTextObjects.UpdateAllTMPTextObjects(FontManager.MainTMPFont);
    }

    void SetupAvatar()
    {
        // Once a new avatar is picked, the chosen sprite stays shown; until then, the lobby's
        // current texture is copied into the raw image.
        if (this.newAvatar != null)
            return;

		if (this.lobbyUI == null)
			return;

        this.rawAvatarImage.texture = this.lobbyUI.uiTopPanel.avatar.texture;
        this.SwitchToSelectedAvatar(false);
    }

    void ResetNameToCurrentInServer()
    {
        this.SetupName(apiData.CurrentPlayer.first_name);
        this.newName = null;
    }

    void SetupName(string nameToSet)
    {
        // An empty name leaves both the field and the label as they were.
        if (string.IsNullOrEmpty(nameToSet))
            return;

        this.inputField.text = nameToSet;
        this.nameText.text = nameToSet;
    }

    /// <summary>
    /// Shows either the picked sprite or the lobby's raw texture, never both. Both GameObjects are
    /// cached on first use.
    /// </summary>
    void SwitchToSelectedAvatar(bool isSelectedAvatar)
    {
        if (avatarGO == null)
        {
            avatarGO = avatarImage.gameObject;
        }

        if (rawAvatarGO == null)
        {
            rawAvatarGO = rawAvatarImage.gameObject;
        }

        avatarGO.SetActive(isSelectedAvatar);
        rawAvatarGO.SetActive(!isSelectedAvatar);

    }
}
