using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


/// <summary>
/// This component enables the main menu room card to handle basic events and to display
/// information about the table it will link to.
/// </summary>
public class RoomSelector : MonoBehaviour {

    /// <summary>
    /// Signature of the callback UpdateRoom stores and OnRoomSelected invokes with the chosen table
    /// and this card.
    /// </summary>
    public delegate void EventRoomSelected(TableNG table, RoomSelector room);

	/// <summary>
	/// Every awakened card registers here so ClearAllRoomCards can destroy them all at once; stays
	/// null until the first Awake.
	/// </summary>
	static List<GameObject> roomCards;

    public Image    mainImage;
    public RectTransform chipsLabel;
    public TextMeshProUGUI chipsView;

    public RectTransform  installProgress;
    public TextMeshProUGUI installPercetnage;
    public Image    lockImage;
    public RectTransform commingSoonLabel;
    public LevelNote levelNote;

    public float	durationOfUpdate = 0.3f;

    public Image	proIcon;
    public Image	turboIcon;

    public GameObject startHereIndicator;

    public FontUpdatableTextObjects tmpTextObjectsToLocalize;

    public string tableType;

    private TableNG _tableInfo;
    public TableNG tableInfo {

        get { return _tableInfo; }
        // Setting a non-null table also copies its name into tableType; setting null leaves
        // tableType unchanged.
        set {
            _tableInfo = value;
            if( value != null )
                tableType = value.name;
        }
    }

    private int currentChipCount;
    private TableStatus status;
    EventRoomSelected onRoomSelected;
    RectTransform _rectTransform;
    AnimatorClipPlayer animator;
    APIData apiData = APIData.GetInstance();

    public AnimatorClipPlayer Animator {
        get {
            if( animator == null )
                animator = this.GetComponent<AnimatorClipPlayer>();
            return animator;
        }
    }

    public RectTransform MyRectTransform { 
        get { 
            if( _rectTransform == null ) 
                _rectTransform = this.GetComponent<RectTransform> (); 
            return _rectTransform;
        }
    }

    public bool AssetDownloadingInProgress {
        get;
        set;
    }

    /// <summary>
    /// Guards the shared roomCards list; it is static, so one lock covers every card instance.
    /// </summary>
    static object syncLock = new System.Object();
    void Awake()
    {
        // Lazily creates the static list on the first card, so it exists again after
        // ClearAllRoomCards set it to null.
        lock (syncLock)
        {
            if (roomCards == null)
            {
                roomCards = new List<GameObject>();
            }
            roomCards.Add(gameObject);
        }

        chipsView.fontSize = 36;

        if( tmpTextObjectsToLocalize != null )
            tmpTextObjectsToLocalize.UpdateAllTMPTextObjects(FontManager.MainTMPFont);
    }

    /// <summary>
    /// Formats with thousands separators in the current culture, e.g. 25000 shows as "25,000".
    /// </summary>
    int chipsViewText {
        set
        {
            chipsView.text = value.ToString("N0");
        }
    }

    public static void ClearAllRoomCards() {

        lock (syncLock)
        {
            if (roomCards != null && roomCards.Count > 0)
            {
                foreach (GameObject card in roomCards)
                    UnityEngine.Object.Destroy(card);
            }
            // Dropping the list means cards awakened later start a fresh registry instead of
            // holding destroyed entries.
            roomCards = null;
        }
    }

    /**
	 * This class is generally reused throughout thr game. Each time we call this method it is
	 * updated accordingly to the @table newly assigned.
	 * 
	 * Note that the actual animations that will reveal the up to date information must be
	 * triggered separately afterwards.
	 */
    public void UpdateRoom(TableNG table, EventRoomSelected handleRoomSelection)
    {

        // The previous handler is replaced, not chained; only the latest one receives clicks.
        onRoomSelected = handleRoomSelection;
		
        // A table counts as locked when it is disabled for the "level" reason or carries its own
        // locked flag; being disabled for any other reason does not lock it.
        bool isTableLocked = ( !table.enabled && string.Compare(table.not_enabled_because, "level") == 0 ) || table.locked;
        status = new TableStatus( isTableLocked , false, table.minimum_level_no );
        // Coroutines cannot start on an inactive object, so an inactive card skips the chip update
        // and keeps its old stake text.
        if( this.isActiveAndEnabled )
            StartCoroutine(UpdateChips(table.stake));

        // These steps read status, so status must be rebuilt above before any of them run.
        UpdateLock();
        UpdateCommingSoon();
        UpdateLevelNote();
        UpdateBettingIcon();
        UpdateTurboIcon();
        // The first table gets the start-here indicator and never has its material changed here;
        // every other table gets the gray material check instead.
        if ( table.IsFirstTable()) {
            UpdateStartHereIndicator();
        }
        else {
            UpdateRoomAccessability();
        }
    }

    /// <summary>
    /// Updates the progress of the loading assets indicator with a number between 0-1.
    // Passing -1 will set a Failed label, -2 will set Canceled.
    /// </summary>
    /// <param name="currentProgress">A value between 0-1.</param>
	public void UpdateProgress(float currentProgress) {

        if(installPercetnage == null) {
            return;
        }

        // Any value outside 0-1 other than -1 or -2 falls through and shows "0%".
        string progressText = "0%";
        if(currentProgress >= 0f && currentProgress <= 1f) {
            // Truncates instead of rounding, e.g. 0.999 shows "99%".
            progressText = ((int)(currentProgress * 100)).ToString() + "%";
            // A fresh progress value cancels a pending auto-hide from an earlier cancel so the
            // indicator stays up.
            StopCoroutine("HideRoomSelectorLoadingIndicatorAfterAwhile");
        }
        else if(currentProgress == AssetBundleManager.FAILED_DOWNLOAD) {
            progressText = "Failed";
        }
        else if(currentProgress == AssetBundleManager.CANCELED_DOWNLOAD) {
            // Restarting the coroutine resets the 3 second timer if cancel is reported twice.
            StopCoroutine("HideRoomSelectorLoadingIndicatorAfterAwhile");
            StartCoroutine("HideRoomSelectorLoadingIndicatorAfterAwhile");
            progressText = "Canceled";
            AssetDownloadingInProgress = false;
        }
        installPercetnage.text = progressText;

        if (!installProgress.gameObject.activeInHierarchy) {
            installProgress.gameObject.SetActive(true);
            installPercetnage.gameObject.SetActive(true);
        }
    }

    public void HideLoadingProgress() {
        if (installProgress.gameObject.activeInHierarchy) {
            installProgress.gameObject.SetActive(false);
            installPercetnage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Started and stopped by name, so renaming this method requires changing those string calls
    /// too.
    /// </summary>
    IEnumerator HideRoomSelectorLoadingIndicatorAfterAwhile() {
        yield return new WaitForSeconds(3);
        HideLoadingProgress();
    }

    /// <summary>
    /// Assigns this object to listen to click events.
    /// </summary>
    public void OnRoomSelected() {

        if (tableInfo == null)
        {
            ULogger.Error().Invoke("There was no tableInfo set for the chosen card! This should not happen.");
            return;
        }

        apiData.CurrentTable = tableInfo;
        ULogger.Info().Invoke("Table type " + tableInfo.name + " was selected.");

        // The callback runs before the lock check, so handlers run for locked rooms as well.
        onRoomSelected(tableInfo, this);

        if (RoomIsLocked()) {
            AnalyticsLogger.AddLog(AnalyticLogMessage.Lobby_RoomLocked, null);
            levelNote.Show();
        }
    }

    /// <summary>
    /// Checks whether the player has enough chips for this table.
    /// </summary>
    bool HasEnoughChips() {

        return apiData.CurrentPlayer.chips >= tableInfo.minimum_chips;
    }

    /// <summary>
    /// Checks wheather the room is locked or not.
    /// </summary>
    /// <returns>True if the room is locked, false otherwise.</returns>
    bool RoomIsLocked() {

        return status.isLocked;
    }

    /// <summary>
    /// Updates display lock image and animate if need.
    /// </summary>
    public void UpdateLock() {

        lockImage.enabled = status.isLocked;

        if (status.isLocked) {
            levelNote.Show();   
        } else {
            levelNote.Hide();
        }
    }

    public void UpdateCommingSoon() {

        if( commingSoonLabel == null || chipsLabel == null )
            return; // the prefab was changed and buttons were removed! The proper way of doing it is to change the whole script.

        commingSoonLabel.gameObject.SetActive(status.isCommingSoon);
        chipsLabel.gameObject.SetActive(!status.isCommingSoon);

        if(status.isCommingSoon)
            lockImage.enabled = false;
    }

    public void UpdateLevelNote() {
        levelNote.SetLevel(status.opensAtLevel);
    }

    public void UpdateBettingIcon() {
        proIcon.gameObject.SetActive(tableInfo.betting);
    }

    public void UpdateTurboIcon() {
        if(turboIcon == null) {
            return; // the prefab was changed and buttons were removed! The proper way of doing it is to change the whole script.
        }
        turboIcon.gameObject.SetActive(tableInfo.turbo);
    }

    /// <summary>
    /// Written as a coroutine but it finishes in its first step; both branches end by showing
    /// newCount.
    /// </summary>
    public IEnumerator UpdateChips(int newCount) {

        if (newCount == currentChipCount) {
            chipsViewText = newCount;
            yield break;
        }

        currentChipCount = newCount;

        chipsViewText = currentChipCount;

        yield break;
    }

    void UpdateStartHereIndicator() {
        // A missing player hides the indicator; only a player with zero games played sees it.
        if(apiData.CurrentPlayer != null && apiData.CurrentPlayer.GamesPlayed() < 1) {
            startHereIndicator.SetActive(true);
        }
        else {
            startHereIndicator.SetActive(false);
        }
    }

    void UpdateRoomAccessability() {

        if (apiData.CurrentPlayer != null && apiData.CurrentPlayer.GamesPlayed() < 1) {
            // Players with no games played see non-first tables grayed out; null restores the
            // default UI material.
            mainImage.material = GeneralAssetsHolder.GetMaterial("MaterialGray");
        }
        else {
            mainImage.material = null;
        }
    }
}
