/*
 * Base behaviour for UI panels. Each panel turns transparent in OnAwake and fully visible in
 * OnStart. While enabled it listens to APIData update, data-set and popup events through virtual
 * handlers that subclasses override. A static registry of opened panels, guarded by one lock, lets
 * a newly awoken panel kill older open panels with the same GameObject name, and lets
 * CloseAllPanels or ClosePanelByType kill panels in bulk. Button actions notify onPanelInteracted,
 * issue network requests or open other popups, and several of them end in HideAndKill, which marks
 * the node done, hides the panel and destroys its GameObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[RequireComponent( typeof( CanvasGroup ) )]
public class PanelPainter : APINodeObject
{
    /// <summary>
    /// Signature for onPanelInteracted listeners; Cancel and Continue raise it with the matching
    /// PanelInteraction value.
    /// </summary>
    public delegate void OnPanelInteracted(PanelInteraction interactionType);
    public OnPanelInteracted onPanelInteracted;

    public TextMeshProUGUI mainText01;

    /// <summary>
    /// Fetched in OnAwake; Retry and Refresh read it, so they rely on OnAwake having run first.
    /// </summary>
    protected NetworkManager networkManager;

    /// <summary>
    /// structured in 'groups of choice'.
    /// 
    /// one group:
    /// A, B
    /// (except B) can be switched on over A or over current selection
    /// 
    /// there can be many groups (arrrays)
    /// one possibly example:
    /// a) (star_a, star_b, star_c) 
    /// b) (effect_a, effect_b, effect_c)
    /// </summary>
    [SerializeField]
    protected UIPanelElements[] itemsToSwitchBetween = null;
    /// <summary>
    /// Groups used by DisplayItems, which only ever switches elements on and never off.
    /// </summary>
    [SerializeField]
    protected UIPanelElements[] itemsToDisplay = null;

    /// <summary>
    /// Reported by IsNodeDone. HideAndKill sets it to true, and while it is true HideNow destroys
    /// the GameObject.
    /// </summary>
    [SerializeField]
    protected bool nodeDoesNotMakeStatesWaitForIt = false;

    /// <summary>
    /// Seconds FadePanel takes to move the canvas alpha from its current value to the target.
    /// </summary>
    public float fadeDuration = 0.5f; // by default!

    CanvasGroup canvasGroup;
    /// <summary>
    /// A 3D TextMeshPro found lazily among the children by TitleText, kept apart from the UGUI
    /// mainText01.
    /// </summary>
    TextMeshPro textMesh;

    /// <summary>
    /// Replaced as a whole by every SwitchToItems call.
    /// </summary>
    List<string> currentItemsSwitchedOn = new List<string>();
    /// <summary>
    /// will switch items on, if item was not switched already on
    /// </summary>
    List<string> currentItemsDisplayed = new List<string>();

    /// <summary>
    /// Obtained when the component is constructed, before OnAwake runs.
    /// </summary>
    APIData apiData = APIData.GetInstance();

    protected string TitleText
    {
        set
        {
            // The lookup repeats on every set until a child TextMeshPro is found; while none
            // exists, the title value is dropped.
            if(textMesh == null)
            {
                textMesh = GetComponentInChildren<TextMeshPro>();
            }

            if(textMesh != null)
            {
                textMesh.text = value;
            }
        }
    }

    protected List<string> SwitchedOnItems
    {
        get
        {
            // Builds the union of switched and displayed IDs, switched ones first, with duplicates
            // skipped. For example, switched [a, b] and displayed [b, c] give [a, b, c]. A new
            // list is built on each call, so callers cannot alter the tracked lists through it.
            List<string> result = new List<string>();

            foreach(string str in currentItemsSwitchedOn)
                result.Add(str);

            foreach(string str in currentItemsDisplayed)
                if(result.Contains(str) == false)
                    result.Add(str);

            return result;
        }
    }

    protected string MainText
    {
        set
        {
            if(mainText01 != null)
            {
                mainText01.text = value;
            }
        }
    }

    protected virtual void HandleAPIUpdate(APIUpdateReceived updateType) { }
    protected virtual void HandleAPIDataWasSet(APIUpdateReceived updateType) { }
    protected virtual void HandlePopupReceived(PopupMessage popupMessage) {}

    protected override void OnAwake()
    {
        base.OnAwake();

        canvasGroup = GetComponent<CanvasGroup>();
        if(canvasGroup != null)
        {
            canvasGroup.alpha = 0; // craete smooth transaction!
        }

        networkManager = NetworkManager.GetInstance();

        // Older panels with this GameObject name are collected while the lock is held and killed
        // only after it is released.
        List<PanelPainter> panelsToPerish = new List<PanelPainter>();

        lock (lockPanelStack)
        {
            // The name is registered on every awake, so any panel that awakes later with the same
            // name closes the earlier ones.
            if(singletonPanels.Contains(name))
            {
                for(int idx = 0; idx < openedPanels.Count; idx++)
                {
                    if(string.Compare(openedPanels[idx].name, name) == 0)
                    {
                        panelsToPerish.Add(openedPanels[idx]);
                    }
                }
            }
        }

        for(int idx = 0; idx < panelsToPerish.Count; idx++)
        {
            // Destroy is deferred to the end of the frame, so killed panels stay in openedPanels
            // until their OnDestroyedCalled runs.
            panelsToPerish[idx].HideAndKill();
        }

        lock (lockPanelStack)
        {
            singletonPanels.Add(name);
            openedPanels.Add(this);
        }

    }

    protected override void OnStart()
    {
        base.OnStart();
        ShowNow();
    }

    protected override void OnEnabledCalled()
    {
        base.OnEnabledCalled();

        // Handlers are added on enable and removed on disable, so re-enabling the panel does not
        // subscribe them twice.
        apiData.onUpdateReceived += HandleAPIUpdate;
        apiData.onDataWasSet += HandleAPIDataWasSet;
        apiData.onPopupReceived += HandlePopupReceived;
    }

    protected override void OnDisableCalled()
    {
        base.OnDisableCalled();

        if(apiData != null) // be defensive, because it could be on quit and unsubscribing after apiData distoyed
        {
            apiData.onUpdateReceived -= HandleAPIUpdate;
            apiData.onDataWasSet -= HandleAPIDataWasSet;
            apiData.onPopupReceived -= HandlePopupReceived;
        }
    }

    /// <summary>
    /// These statics are shared by panels of every subclass; lockPanelStack guards both
    /// collections.
    /// </summary>
    private static object lockPanelStack = new object();
    private static List<PanelPainter> openedPanels = new List<PanelPainter>();
    private static HashSet<string> singletonPanels = new HashSet<string>();

    protected override void OnDestroyedCalled()
    {
        base.OnDestroyedCalled();

        lock (lockPanelStack)
        {
            openedPanels.Remove(this);

            // The name stays while a newer panel of that name is still open.
            if (singletonPanels.Contains(this.name) && !openedPanels.Exists(panel => panel.name == this.name))
            {
                singletonPanels.Remove(this.name);
            }
        }

        // Runs after the registry update for every destroyed panel, whatever the reason for the
        // destruction.
        LobbyHolder.InformLobbyOnPopupDone();
    }

    public override bool IsNodeDone()
    {
        // False until HideAndKill runs, unless the serialized field was set to true.
        return nodeDoesNotMakeStatesWaitForIt;
    }

    /// <summary>
    /// does not include singletone panels that are Distroyed already...
    /// </summary>
    public static void CloseAllPanels()
    {
        Stack<PanelPainter> stackOfPanels;

        lock (lockPanelStack)
        {

            // A snapshot is taken under the lock, and popping the stack kills panels newest first:
            // panels opened in the order A, B, C are killed C, B, A.
            stackOfPanels = new Stack<PanelPainter>();

            foreach (PanelPainter panel in openedPanels)
            {
                stackOfPanels.Push(panel);
            }
        }

        while (stackOfPanels.Count > 0)
        {
            PanelPainter panel = stackOfPanels.Pop();
            panel.HideAndKill();
        }
    }

    public static void ClosePanelByType(System.Type panelType)
    {
        System.Type typeOfPopup = panelType;
        Stack<PanelPainter> stackOfPanels;

        lock (lockPanelStack)
        {

            stackOfPanels = new Stack<PanelPainter>();

            foreach (PanelPainter panel in openedPanels)
            {
                System.Type type = panel.GetType();
                // Only an exact type match counts, so an instance of a subclass of panelType is
                // not closed.
                if (type == typeOfPopup)
                {
                    stackOfPanels.Push(panel);
                }
            }
        }

        while (stackOfPanels.Count > 0)
        {
            PanelPainter panel = stackOfPanels.Pop();

            panel.HideAndKill();
        }
    }

    public static bool HasOpenedPanels()
    {
        // Counts every panel still registered, which includes panels that are hidden but not yet
        // destroyed.
        return openedPanels != null && openedPanels.Count > 0;
    }

    #region Actions to usables

    /// <summary>
    /// Opens url given
    /// </summary>
    /// <param name="url"></param>
    public void OpenURL(string url)
    {
        if(string.IsNullOrEmpty(url))
            return;

        Utils.OpenURL(url);
    }

    public void SendSupportEmail() 
    {
        string emailTo = "support@prilanex.example";

        // Requires apiData.CurrentPlayer to be set, since its first_name and id are read directly.
        string playerName = apiData.CurrentPlayer.first_name;
        string playerID = apiData.CurrentPlayer.id.ToString();

        string platformUsed = Application.platform.ToString();

        string subject = "" + playerName + " " + playerID + " has a request!";
        string firstLineBody = "How may we assit you " + playerName + " ?";
        string messageFooter = "\n\n\n\n\n--- Message sent from " + platformUsed + " ---";

        subject = ValidURL(subject);
        firstLineBody = ValidURL(firstLineBody + messageFooter);

        string urlPath = "mailto:" + emailTo + "?subject=" + subject + "&body=" + firstLineBody;
        Application.OpenURL(urlPath);
    }

    string ValidURL(string urlPath)
    {
        // EscapeURL turns spaces into +, which mailto subject and body fields do not read as
        // spaces. Literal plus signs are already escaped as %2B, so replacing + with %20 affects
        // only spaces: "a b" becomes "a+b" and then "a%20b".
        return WWW.EscapeURL(urlPath).Replace("+", "%20");
    }

    public virtual GameObject[] SwitchToItems(params string[] itemsID)
    {
        // Returns null when no switch groups are configured, but an empty array when groups exist
        // and none match.
        if(itemsToSwitchBetween == null || itemsToSwitchBetween.Length < 1)
        {
            return null;
        }

        List<GameObject> itemsSwitchedOn = new List<GameObject>();

        HashSet<string> requestedIDs = new HashSet<string>();
        // The tracked IDs are replaced, and IDs that match no group are kept as well.
        currentItemsSwitchedOn = new List<string>();

        foreach(string item in itemsID)
        {
            currentItemsSwitchedOn.Add(item);
            requestedIDs.Add(item);
        }

        foreach(UIPanelElements panelElement in itemsToSwitchBetween)
        {
            // Each group is switched on if it was requested and off otherwise, so one call leaves
            // only the requested groups active; a call with no IDs turns every group off.
            bool obtained = requestedIDs.Contains(panelElement.switchName);

            foreach(GameObject item in panelElement.referrences)
            {
                item.SetActive(obtained);

                if(obtained)
                {
                    itemsSwitchedOn.Add(item);
                }
            }
        }

        return itemsSwitchedOn.ToArray();
    }

    public void DisplayItems(params string[] itemsID)
    {
        if(itemsToDisplay == null || itemsToDisplay.Length < 1)
        {
            return;
        }
            
        HashSet<string> requestedIDs = new HashSet<string>();
        foreach(string item in itemsID)
        {
            // Displayed IDs accumulate across calls without duplicates, so after DisplayItems("x")
            // and then DisplayItems("y"), both stay on.
            if(currentItemsDisplayed.Contains(item) == false)
                currentItemsDisplayed.Add(item);

            requestedIDs.Add(item);
        }

        foreach(UIPanelElements panelElement in itemsToDisplay)
        {
            bool obtained = requestedIDs.Contains(panelElement.switchName);

            if(obtained == false) // if it was false, do not touch it...
               continue;

            foreach(GameObject item in panelElement.referrences)
            {
                item.SetActive(obtained);
            }
        }
    }


    public  virtual void Cancel()
    {
        AudioPlayer.MainAudio.PlayClip("Cancel", true);
        // Listeners hear Cancel before the panel hides and is destroyed.
        HandlePanelInteraction(PanelInteraction.Cancel);
        HideAndKill();
    }

    public  void Continue()
    {
        // Only notifies listeners; the panel stays open.
        HandlePanelInteraction(PanelInteraction.Continue);
    }

    public  void Retry()
    {
        // Both branches are followed by HideAndKill.
        if(networkManager.IsLoggedIn)
        {
            networkManager.RetryPreviousRequest();
        }
        else
        {
            Utils.ResetGame();
        }

        HideAndKill();
    }

    public  void Refresh()
    {
        if(networkManager.IsLoggedIn)
        {
            networkManager.Request(NetworkRequest.GameState, null);
        }
        else
        {
            Utils.ResetGame();
        }

        HideAndKill();
    }

    public void CloseAndReopenSelf()
    {
        // A new panel with this object's name and type is requested before this one is hidden and
        // destroyed.
        StateProcessor.ShowPanel(apiObjectName, GetType(), true);
        HideAndKill();
    }

    public void CloseAndOpenNewPopup(string popupName)
    {
        ULogger.Error()("Don't use this method! it is only always calling 'Popup_FindOpponent' with no regard to argument! Switch to below method instead!");
        HideAndKill();
        StateProcessor.ShowLocalPopup("Popup_FindOpponent", true, null);
    }

    public void ClodeAndOpenNewPopupNamed(string popupName)
    {
        // Destroy is deferred, so the new popup is requested while this panel still exists for the
        // rest of the frame.
        HideAndKill();
        StateProcessor.ShowLocalPopup(popupName, true, null);
    }

    public void ShowExistingLobby()
    {
        LobbyHolder.ShowLobby();
    }

    #endregion



    #region Handling panel display

    /// <summary>
    /// toggles/switches popup off
    /// </summary>
    public void HidePanel()
    {
        HideNow();
    }

    public void HideAndKill()
    {
        // Set before hiding so that HideNow destroys the GameObject and IsNodeDone reports true
        // from then on.
        nodeDoesNotMakeStatesWaitForIt = true;
        HidePanel();
    }

    public void SetPanelText(PanelText panelText)
    {
        TitleText = panelText.title;
        MainText = panelText.message;
    }

    #endregion

    void HandlePanelInteraction(PanelInteraction interaction)
    {
        // The null check covers the case where no listener is attached.
        if(onPanelInteracted != null)
            onPanelInteracted(interaction);
    }

    void ShowNow()
    {
        if(canvasGroup != null)
        {
            canvasGroup.alpha = 1;
        }
    }

    void HideNow()
    {
        // Returns early once isDestroyed is set, so a repeated hide on a dying panel does nothing.
        if(isDestroyed)
            return;

        if(canvasGroup != null)
        {
            canvasGroup.alpha = 0;
        }

        // A plain HidePanel only makes the panel transparent; destroying it requires the flag.
        if(nodeDoesNotMakeStatesWaitForIt
            && gameObject != null )
        {
            Destroy(gameObject);
        }
    }

    IEnumerator FadePanel(float targetAlpha)
    {
        if(canvasGroup != null)
        {
            float deltaT = 0;
            float startAlpha = canvasGroup.alpha;

            // The first yield comes before any change, and Lerp clamps t at 1, so the last frame
            // lands exactly on targetAlpha. With fadeDuration 0.5 and 0.2 s frames, alpha moves
            // 40%, then 80%, then 100% of the way. A fadeDuration of 0 or less skips the loop.
            while(deltaT < fadeDuration)
            {
                yield return null;

                deltaT += Time.deltaTime;

                canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, deltaT / fadeDuration);
            }
        }

        // After the fade, a panel flagged by HideAndKill is destroyed.
        if(nodeDoesNotMakeStatesWaitForIt)
        {
            Destroy(gameObject);
        }
    }
}
