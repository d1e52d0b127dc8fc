/*
 * Shows a scrollable list of avatar sprites, lets the user pick one, and turns that pick into an
 * image URL and a numeric ID. Each OnEnable builds a fresh set of AvatarSelectionButton instances,
 * and their clicks call OnAvatarSelected. That method records the sprite name and moves the shared
 * selection marker onto the clicked button. OnAvatarSelectionDone or OnAvatarSelectionCanceled
 * then computes the URL, destroys the buttons and deactivates the panel. After that, callers read
 * SelectedAvatarUrl and SelectedAvatarID.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class AvatarSelection : MonoBehaviour
{
	public AvatarSelectionButton buttonPrefab;
    public RectTransform scrollContentTransform;
    public TextMeshProUGUI titleText, buttonText;

    public RectTransform selectionMarker;

    public ScrollRect scrollView;

    public Sprite[] availableAvatars;
    
    List<AvatarSelectionButton> selectionButtons;
    RectTransform currentSelectedAvatar;
    string currentSpriteNameSelected;

    string selectedAvatarURL;
    //Sprite name, file name that appears in the avatar path
    public Dictionary<string, string> avatarNames = new Dictionary<string, string>()
    {
        {"Avatars_Logo", "logo.png"},
        {"Avatars_M1", "man_glassed.png"},
        {"Avatars_M2", "man_sunglasses.png"},
        {"Avatars_M3", "man_black.png"},
        {"Avatars_M4", "man_blonde.png"},
        {"Avatars_M5", "man_hawai.png"},
        {"Avatars_M6", "man_asian.png"},
        {"Avatars_M7", "man_older.png"},
        {"Avatars_G1", "woman_asian.png"},
        {"Avatars_G2", "woman_brunette1.png"},
        {"Avatars_G3", "woman_brunette2.png"},
        {"Avatars_G4", "woman_hippy.png"},
        {"Avatars_G5", "woman_black.png"},
        {"Avatars_G6", "woman_blonde.png"},
        {"Avatars_G7", "woman_older.png"}
    };

    /// <summary>
    /// Keys must match sprite names exactly, as in avatarNames. A sprite missing from this table
    /// still yields a URL but leaves SelectedAvatarID unchanged.
    /// </summary>
    public Dictionary<string, int> avatarIDs = new Dictionary<string, int>()
    {
        {"Avatars_G1", 1},
        {"Avatars_G2", 2},
        {"Avatars_G3", 3},
        {"Avatars_G4", 4},
        {"Avatars_G5", 5},
        {"Avatars_G6", 6},
        {"Avatars_G7", 7},
        {"Avatars_Logo", 8},
        {"Avatars_M1", 9},
        {"Avatars_M2", 10},
        {"Avatars_M3", 11},
        {"Avatars_M4", 12},
        {"Avatars_M5", 13},
        {"Avatars_M6", 14},
        {"Avatars_M7", 15}
    };

    /// <summary>
    /// Stays -1 until a lookup in avatarIDs succeeds. Cancelling does not reset it, so it keeps the
    /// last ID that was found.
    /// </summary>
    int selectedAvatarID = -1;

    public Sprite SelectedSprite
    {
        get
        {
            if (currentSelectedAvatar == null)
                return null;
            return currentSelectedAvatar.GetComponent<Image>().sprite;
        }
    }

    public string SelectedAvatarUrl
    {
        get { return selectedAvatarURL; }
    }

    public int SelectedAvatarID
    {
        get { return selectedAvatarID; }
    }

    void OnEnable()
    {
        SetupFonts();
        ResetMarker();
        SetupButtons();
    }

    public void OnAvatarSelectionCanceled()
    {
        // Clearing the selection first makes BuildSelectedAvatarUrl return null, so a cancel ends
        // with SelectedAvatarUrl null.
        currentSelectedAvatar = null;
        currentSpriteNameSelected = null;
        OnAvatarSelectionDone();
    }

    public void OnAvatarSelectionDone()
    {
        selectedAvatarURL = BuildSelectedAvatarUrl();

        // The marker must be moved back before the buttons are destroyed. While it is parented
        // under the selected button, it would be destroyed along with it.
        ResetMarker();
        for (int i = 0; i < selectionButtons.Count; i++)
        {
            if (selectionButtons[i] != null)
                Destroy(selectionButtons[i].gameObject);
        }

        selectionButtons = null;

        gameObject.SetActive(false);
    }

    public void OnAvatarSelected(GameObject buttonSelected)
    {
        currentSpriteNameSelected = buttonSelected.GetComponent<Image>().sprite.name;
        currentSelectedAvatar = buttonSelected.GetComponent<RectTransform>();        
        
        // The marker becomes a child of the clicked button, so it scrolls with it. Its size,
        // position and scale are then reset relative to the new parent.
        selectionMarker.SetParent(buttonSelected.transform);
        selectionMarker.sizeDelta = Vector2.one;
        selectionMarker.anchoredPosition = Vector2.zero;
        selectionMarker.localScale = Vector3.one;
    }

    void SetupFonts()
    {
        StartCoroutine(WaitAndRefreshFont());
    }

    IEnumerator WaitAndRefreshFont()
    {
        // Both texts are disabled for one frame and re-enabled on the next, every time the panel
        // is enabled.
        titleText.enabled = false;
        buttonText.enabled = false;

        yield return null;

        titleText.enabled = true;
        buttonText.enabled = true;
    }

    void ResetMarker()
    {
        selectionMarker.SetParent(transform);
        // As the first sibling, the marker is drawn behind the panel's other children.
        selectionMarker.SetAsFirstSibling();
    }

    void SetupButtons()
    {
        currentSpriteNameSelected = null;
        currentSelectedAvatar = null;
        selectionButtons = new List<AvatarSelectionButton>();

        for (int i = 0; i < availableAvatars.Length; i++)
        {
            // One button is created per sprite, in array order, under the scroll content.
            AvatarSelectionButton button = Instantiate<AvatarSelectionButton>(buttonPrefab);
            button.SetImage(availableAvatars[i]);
            button.SetupOnClick(OnAvatarSelected);
            button.transform.SetParent(scrollContentTransform);
            button.transform.localScale = Vector3.one;
            selectionButtons.Add(button);
        }

        scrollView.velocity = new Vector2(0, -1000);
        // A vertical normalized position of 1 and a horizontal position of 0 scroll the view back
        // to its top-left start.
        scrollView.verticalNormalizedPosition = 1;
        scrollView.horizontalNormalizedPosition = 0;
    }

    //Returns the full path to the selected avatar image
    string BuildSelectedAvatarUrl()
    {
        string selectedAvatarName = null;
        int selectedAvatarID = -1;

        // Returns null when nothing is selected, when the sprite name has no file name, or when
        // AvatarsPath is empty.
        if (string.IsNullOrEmpty(currentSpriteNameSelected))
        {
            return null;
        }

        if (avatarNames.TryGetValue(currentSpriteNameSelected, out selectedAvatarName) == false)
        {
            return null;
        }

        if (avatarIDs.TryGetValue(currentSpriteNameSelected, out selectedAvatarID))
        {
            // The local variable shadows the field, so this. is needed to store the ID.
            this.selectedAvatarID = selectedAvatarID;
        }

        string qualityFolder = "HD";

        string fullAvatarPath = AssetBundleManager.AvatarsPath;
        ULogger.Info().Invoke("Server sent us fullAvatarPath = " + fullAvatarPath);

        if (string.IsNullOrEmpty(fullAvatarPath))
        {
            return null;
        }

        // AvatarsPath is used as a format string with {0} for the quality folder and {1} for the
        // file name. For a path such as "avatars/{0}/{1}", selecting "Avatars_M1" gives
        // "avatars/HD/man_glassed.png" and ID 9.
        fullAvatarPath = string.Format(fullAvatarPath, qualityFolder, selectedAvatarName);
        ULogger.Info().Invoke("Bulit fullAvatarPath into = " + fullAvatarPath);

        return fullAvatarPath;
    }

    void ValidateAvatarSprites()
    {
        for (int i = 0; i < availableAvatars.Length; i++)
        {
            // Reports each sprite that has no entry, or an empty file name, in avatarNames.
            if (!avatarNames.ContainsKey(availableAvatars[i].name)
                || string.IsNullOrEmpty(avatarNames[availableAvatars[i].name]))
            {
                ULogger.Error().Invoke(availableAvatars[i].name + " sprite is missing or has no file path name in the avatarNames! Please set it or users will not be able to use it!");
            }
        }
    }
}
