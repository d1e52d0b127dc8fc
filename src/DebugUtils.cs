//Note: Debug for Editor only
using UnityEngine;


public class DebugUtils : MonoBehaviour
{
    //Init in editor only
    public bool forceNewUser;
    /// <summary>
    /// AutoPlay looks this up on its first call. It stays null, and is looked up again later, if no
    /// CardsDealer exists at that time.
    /// </summary>
    private CardsDealer cards;
    private bool isAutoPlaying;
    /// <summary>
    /// Both flags start true, and each toggle flips its flag before applying it, so the first call
    /// disables every Animator or text component it finds.
    /// </summary>
    private bool animatorsAreOff = true;
    private bool tmpIsOff = true;
    private Canvas debugCanvas;
    private Canvas[] allCanvases;
    private int disabledCanvases;
    private int currentLevel = -1;
    /// <summary>
    /// The field initializer runs when the component is constructed, so the APIData instance
    /// already exists when Awake subscribes to it.
    /// </summary>
    private APIData apiData = APIData.GetInstance();

    /// <summary>
    /// Always returns false, whatever the inspector value of forceNewUser is.
    /// </summary>
    public static bool ForceNewUser {
        get {
            return false;
        }
    }

    void Awake()
    {
        instance = this;
        
        forceNewUser = false; //For DEVELOPMENT only
        // Unity defers Destroy until the end of the frame, so the rest of Awake still runs.
        // OnDestroy then removes the handler that is added below.
        Destroy(gameObject);
        
        if (forceNewUser)
            PlayerPrefs.DeleteAll();

        apiData.onDataWasSet += HandleDataWasSet;
    }

    void OnDestroy()
    {
        apiData.onDataWasSet -= HandleDataWasSet;
    }


    private static DebugUtils instance = null;


    public void AddChips(int chipAmount)
    {
        DebugData.SetChips(chipAmount);
    }
    public void SwitchBotsOff()
    {
        DebugData.SetRobot(0);
    }
    public void SwitchBots(int on)
    {
        DebugData.SetRobot(on);
    }
    public void ResetBonusTimer(int secondsLefts)
    {
        DebugData.SetRefillTimer(secondsLefts);
    }

    public void ForceEditorTMPFont()
    {

        TMPro.TextMeshProUGUI[] list = FindObjectsOfType<TMPro.TextMeshProUGUI>(); 
        for(int i = 0; i < list.Length; i++)
            list[i].font = FontManager.MainTMPFont;

    }
    public void SwitchAnimators()
    {
        Animator[] list = FindObjectsOfType<Animator>();
        animatorsAreOff = !animatorsAreOff;

        foreach (Animator anim in list)
            anim.enabled = animatorsAreOff;
    }
    public void SwitchTMP()
    {
        TMPro.TextMeshProUGUI[] list = FindObjectsOfType<TMPro.TextMeshProUGUI>();
        tmpIsOff = !tmpIsOff;

        foreach (TMPro.TextMeshProUGUI TMP in list)
            TMP.enabled = tmpIsOff;
    }
    public void CycleQualityLevels()
    {
        // With levelCount 2, the cycle alternates between levels 0 and 1: level 1 wraps to 0 and
        // level 0 goes to 1.
        int levelCount = 2;

        currentLevel = QualitySettings.GetQualityLevel();

        if (currentLevel == levelCount - 1)
            currentLevel = 0;
        else
            currentLevel++;

        QualitySettings.SetQualityLevel(currentLevel);
    }
    public void CycleCanvasLoad()
    {
        debugCanvas = GetComponent<Canvas>();
        allCanvases = GameObject.FindObjectsOfType<Canvas>();

        // Canvases with an index below disabledCanvases are disabled and the rest are enabled.
        // With 3 canvases, successive calls disable 0, 1 and then 2 of them, and the counter wraps
        // back to 0 when it reaches the canvas count.
        for (int i = 0; i < allCanvases.Length; i++)
        {
            allCanvases[i].enabled = disabledCanvases <= i;
        }

        disabledCanvases++;
        if (disabledCanvases >= allCanvases.Length)
            disabledCanvases = 0;

        // The loop may have switched off this object's own canvas, so it is turned back on here.
        debugCanvas.enabled = true;
    }
    public void AutoPlay(bool isAuto)
    {
        if (cards==null)
            cards = GameObject.FindObjectOfType<CardsDealer>();

        if (cards != null)
            cards.autoPlay = isAuto;

        isAutoPlaying = isAuto;

        // Auto play runs the game at four times normal speed, and turning it off restores normal
        // speed.
        if (isAuto)
            Time.timeScale = 4f;
        else
            Time.timeScale = 1f;
    }
        
    private void HandleDataWasSet(APIUpdateReceived setData)
    {
        // When a GameOn update arrives, the last auto play choice is applied again, which also
        // retries the CardsDealer lookup.
        if (setData == APIUpdateReceived.GameOn)
        {
            AutoPlay(isAutoPlaying);
        }
    }

}
