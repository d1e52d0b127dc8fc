using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// This component handles instances recycling on demand.
/// </summary>
public class UIListItemManager : MonoBehaviour
{
    /// <summary>
    /// The prefab of the item that is to be rendered.
    /// </summary>
    public UIListItem itemPrefab;
    /// <summary>
    /// The root game object relative to which the instances would be generated.
    /// </summary>
    public RectTransform itemsHolder;
    /// <summary>
    /// The template used for the placeholder parent of each data item.
    /// </summary>
    public RectTransform itemsDummy;
    /// <summary>
    /// This determines how many actual instances would be instantiated to handle the whole list.
    /// This is used to regulate performance of the list. Increasing it
    /// would result in heavier loads on the VRAM but lesser loads on CPU for fill operations,
    /// decreasing the value would thus do the exact reverse of all this.
    /// </summary>
    public int itemsToInstantiate = 35;
    /// <summary>
    /// This specifies how many data items should be preloaded
    /// before the start and the end index of actually rendered instances.
    /// Increasing this may or may not decrease flicker depending on how
    /// frenctic is the user scrolling, the value dictates how
    /// much memory (both RAM and VRAM) would be required.
    /// </summary>
    public int itemBuffer = 25;
    /// <summary>
    /// The popup window that this manager list belongs to.
    /// </summary>
    public Popup_Gifts mainPopup;
    /// <summary>
    /// The default textures to use when remote textures are not loaded.
    /// </summary>
    public Texture2D[] defaultTextures;
    /// <summary>
    /// The toggle for select all.
    /// </summary>
    public Toggle selectAllToggle;
    /// <summary>
    /// The scroll rect handling the list items.
    /// </summary>
    public ScrollRect scrollView;
    /// <summary>
    /// The content size fitter within the scroll view content.
    /// </summary>
    public ContentSizeFitter contentFitter;
    /// <summary>
    /// The paged list delegate.
    /// </summary>
    protected PagedList pagedList;
    /// <summary>
    /// The current page selected.
    /// </summary>
    protected bool currentPageSelected = false;
    /// <summary>
    /// Paging count.
    /// </summary>
    public TextMeshProUGUI pageCount;

    protected APIData apiData;
    protected NetworkManager networkManager;
    private InputField searchField;
    /// <summary>
    /// Start at -1 so that no computed window can match them before the first fill; reset to -1 on
    /// disable and clear.
    /// </summary>
    private float previousStartIndex = -1;
    private float previousEndIndex = -1;
    private int totalDataItemsInList = 0;
    private int currentTotalDataItemsInList = 0;
    private int currentViewPosition = 0;
    private UIListItem[] items;

    /// <summary>
    /// Gets the position of the current viewport in the range of 
    /// 0 to total count of data items available in the scroll rect.
    /// </summary>
    /// <returns>The position of the current viewport in the range of
    /// 0 to total count of data items available in the scroll rect.</returns>
    private delegate int GetPosition();

    /// <summary>
    /// Bound in Initialize to the vertical or horizontal variant; stays null if the ScrollRect uses
    /// both axes or neither, and FillDataToCurrentInstances would then throw.
    /// </summary>
    private GetPosition getPosition;
    /// <summary>
    /// One placeholder per data item, so the content keeps its full length while only
    /// actualInstantiatedItems rows exist.
    /// </summary>
    private RectTransform[] itemsParents;
    /// <summary>
    /// Off-screen parent that holds recycled rows and the placeholders of unmatched items so they
    /// leave the holder's layout.
    /// </summary>
    private RectTransform noneDrawingParent;
    private List<ISearchableListItem> searchableDataItems;
    private List<ISearchableListItem> currentMatchedDataItems;
    private string previousSearch;
    private int actualInstantiatedItems;

    protected virtual void OnAwake()
    {
        apiData = APIData.GetInstance();
        networkManager = NetworkManager.GetInstance();
    }

    protected virtual void PrepareData() { }

    protected virtual void OnEnableList() { }

    protected virtual void OnDisableList() { }

    protected virtual void HandleListItemUpdate(bool isItemSelected) { }

    protected virtual void HandleButtonClicked(int buttonIndex, ISearchableListItem itemData) { }

    /// <summary>
    /// Returns null, never an empty list, when there is no data or nothing is selected; only
    /// Selected[0] counts.
    /// </summary>
    protected List<ISearchableListItem> SelectedItems
    {
        get
        {
            if (searchableDataItems == null || searchableDataItems.Count < 1)
                return null;

            List<ISearchableListItem> selectedItems = new List<ISearchableListItem>();
            foreach (ISearchableListItem item in searchableDataItems)
            {
                if (item.Selected != null && item.Selected.Length > 0 && item.Selected[0])
                    selectedItems.Add(item);
            }

            if (selectedItems.Count < 1)
                selectedItems = null;

            return selectedItems;
        }
    }

    void Awake()
    {
        OnAwake();
        PrepareData();
    }

    void OnEnable()
    {
        // These callbacks are static, so only the most recently enabled manager receives row
        // events.
        UIListItem.onListItemUpdated = HandleListItemUpdate;
        UIListItem.onListItemButtonClicked = HandleButtonClicked;
        OnEnableList();
    }

    void OnDisable()
    {
        // Only this manager's own handlers are dropped, so a list enabled just before stays wired.
        UIListItem.onListItemButtonClicked -= HandleButtonClicked;
        UIListItem.onListItemUpdated -= HandleListItemUpdate;
        previousStartIndex = previousEndIndex = -1;
        scrollView.StopMovement();
        OnDisableList();
    }

    void OnDestroy()
    {
        Clear();
    }

    protected void Clear()
    {
        currentTotalDataItemsInList = 0;

        // Forgotten at once, since Destroy takes effect only at the end of the frame and a SetupData
        // in the same frame must not park its rows in it.
        if (noneDrawingParent != null)
        {
            Destroy(noneDrawingParent.gameObject);
            noneDrawingParent = null;
        }

        if (items != null)
        {
            foreach (UIListItem item in items)
            {
                if (item != null)
                    Destroy(item.gameObject);
            }
            items = null;
        }

        if (itemsParents != null)
        {
            foreach (RectTransform item in itemsParents)
            {
                if (item != null)
                    Destroy(item.gameObject);
            }
            itemsParents = null;
        }

        // Unselects the old data so a later SetupData of the same objects starts unselected.
        if (searchableDataItems != null)
            foreach (ISearchableListItem item in searchableDataItems)
            {
                if (item.Selected != null && item.Selected.Length > 0 && item.Selected[0])
                    item.Selected[0] = false;
            }

        previousStartIndex = previousEndIndex = -1;
        scrollView.StopMovement();
    }

    public void NextPage()
    {
        if (selectAllToggle != null)
            selectAllToggle.isOn = false;

        if (pagedList != null)
            SetupData(pagedList.GetNextPage());

        UpdateListUsingSearchTerm();
    }

    public void PreviousPage()
    {
        if (selectAllToggle != null)
            selectAllToggle.isOn = false;

        if (pagedList != null)
            SetupData(pagedList.GetPreviousPage());

        UpdateListUsingSearchTerm();
    }

    /// <summary>
    /// Sets up the provided data to take over the UI display responsibility.
    /// </summary>
    /// <param name="searchableDataList">Data to display.</param>
    public void SetupData(List<ISearchableListItem> searchableDataList)
    {
        if (searchableDataList == null)
            return;

        // Clear runs before the new data is stored, so the old data items are unselected before
        // they are replaced.
        Clear();

        totalDataItemsInList = searchableDataList.Count;
        searchableDataItems = searchableDataList;
        currentMatchedDataItems = searchableDataItems;

        Initialize();
        ResetScrollView();

        if (pageCount != null)
        {
            if (searchableDataList.Count > 0)
                pageCount.text = string.Format(I2.Loc.ScriptLocalization.Get("Gifts_PageCount"), (pagedList.CurrentPageIndex + 1), pagedList.TotalPagesCount);
            else
                pageCount.text = string.Format(I2.Loc.ScriptLocalization.Get("Gifts_PageCount"), 0, 0);
        }
    }

    /// <summary>
    /// Updates the list using the given search term.
    /// </summary>
    public void UpdateListUsingSearchTerm()
    {
        if (searchField == null)
            searchField = GetComponentInChildren<InputField>();

        if (searchField == null)
            return;

        string searchTerm = searchField.text;
        List<ISearchableListItem> matchedItems;
        bool clearSelection = false;

        if (string.IsNullOrEmpty(searchTerm) || searchableDataItems == null)
            matchedItems = searchableDataItems;
        else
            matchedItems = searchableDataItems.FindAll(
                (ISearchableListItem listItem) =>
                    { return listItem.TextKey.IndexOf(searchTerm, System.StringComparison.OrdinalIgnoreCase) >= 0; }
            );

        // Assumes the value passed on selection change clears it; the call below forwards it as
        // forceUpdate.
        if (string.Compare(previousSearch, searchTerm) != 0)
            clearSelection = true;

        previousSearch = searchTerm;

        int i = 0;
        int j = 0;

        // itemsParents is null when Initialize built nothing (empty page or no prefab);
        // matchedItems.Count would then throw if searchableDataItems is also null.
        if (itemsParents != null)
        {
            // Placeholders are reattached by position, not by which item matched: with 3 of 10
            // matching, the first 3 placeholders return to the holder and the other 7 are hidden.
            for (; i < searchableDataItems.Count && j < matchedItems.Count; i++, j++)
            {
                if (itemsParents[i] != null)
                    itemsParents[i].SetParent(itemsHolder);
            }

            for (; i < searchableDataItems.Count; i++)
            {
                if (itemsParents[i] != null)
                    itemsParents[i].SetParent(noneDrawingParent);
            }
        }
        
        currentTotalDataItemsInList = matchedItems != null ? matchedItems.Count : 0;
        currentMatchedDataItems = matchedItems;

        FillDataToCurrentInstances(clearSelection);

        ResetScrollView();
    }

    public void FillDataToCurrentInstances()
    {
        FillDataToCurrentInstances(false);
    }

    /// <summary>
    /// Calculates indices of data in the stream to display.
    /// </summary>
    /// <param name="forceUpdate">Force updates to the current list instances even if the current data indices did not change.
    /// Use this sparsely as it affects performance.</param>
    public void FillDataToCurrentInstances(bool forceUpdate)
    {
        // Also guards against an empty search match, which would give an end index of -1.
        if (currentTotalDataItemsInList < 1)
            return;

        // The window spans itemBuffer items on each side of the viewport; with position 40 and
        // buffer 25 it covers 15..65, clamped to the item count.
        int currentIndex = getPosition();
        int startIndex = currentIndex - itemBuffer;
        int endIndex = currentIndex + itemBuffer;
        previousStartIndex = startIndex;
        previousEndIndex = endIndex;

        if (startIndex < 0)
            startIndex = 0;
        if (endIndex >= currentTotalDataItemsInList)
            endIndex = currentTotalDataItemsInList - 1;

        int fillItemsCount = endIndex - startIndex + 1;

        if (items != null)
        {
            // At most actualInstantiatedItems rows are filled, starting at startIndex; rows beyond
            // the clamped window are parked off-screen.
            for (int i = 0; i < actualInstantiatedItems; i++)
            {
                if (fillItemsCount-- > 0)
                {
                    items[i].FillData(currentMatchedDataItems[startIndex + i]);
                    if (items[i].myRectTransform != null)
                    {
                        items[i].myRectTransform.SetParent(itemsParents[startIndex + i]);
                        items[i].myRectTransform.sizeDelta = Vector2.zero;
                        items[i].myRectTransform.localScale = Vector3.one;
                        items[i].myRectTransform.localPosition = Vector3.zero;
                    }
                }
                else if (items[i].myRectTransform != null)
                {
                    items[i].myRectTransform.SetParent(noneDrawingParent);
                }
            }
        }

    }

    /// <summary>
    /// Call this method if selecting all items in the Select all toggle.
    /// </summary>
    public void SelectAllUpdated()
    {
        if (currentMatchedDataItems == null || currentMatchedDataItems.Count < 1)
            return;

        int selectedCount = 0;
        // Applies to every item on the page, not only to the ones matching the search.
        foreach (ISearchableListItem item in searchableDataItems)
        {
            // A new one-element array replaces any longer Selected array the item had.
            item.Selected = new bool[] { selectAllToggle.isOn };
            if (selectAllToggle.isOn)
                selectedCount++;
        }

        int currentItemsCount = (pagedList != null)? pagedList.CurrentItemsInPageCount: 0;
        // currentPageSelected is set true here; removing the selected page resets it.
        if (currentItemsCount > 0 && selectedCount == currentItemsCount)
            currentPageSelected = true;

        FillDataToCurrentInstances(true);
    }

    /// <summary>
    /// Generates instances of item to render at a time, depending on the value
    /// in 'itemsToInstantiate'. Call this method when specifying
    /// a new value for 'itemsToInstantiate'.
    /// </summary>
    void Initialize()
    {
        if (itemPrefab == null)
            return;

        if (scrollView.horizontal && scrollView.vertical)
        {
            ULogger.Error()("Dual axis view manager is not yet supported.");
            return;
        }

        if (!scrollView.horizontal && !scrollView.vertical)
        {
            ULogger.Error()("Please select either vertical or horizontal ScrollRect!");
            return;
        }

        if (scrollView.horizontal) getPosition = GetViewPositionHorizontal;
        if (scrollView.vertical) getPosition = GetViewPositionVertical;

        if (itemsToInstantiate > 0 && totalDataItemsInList > 0)
        {
            // Never creates more rows than data items: 12 items with itemsToInstantiate 35 gives
            // 12 rows.
            actualInstantiatedItems = totalDataItemsInList < itemsToInstantiate ? totalDataItemsInList : itemsToInstantiate;
            if (noneDrawingParent == null)
                noneDrawingParent = Instantiate(itemsDummy);

            // Rows and placeholders are built only while items is null, which Clear ensures before
            // each SetupData.
            if (items == null)
            {
                items = new UIListItem[actualInstantiatedItems];

                for (int i = 0; i < actualInstantiatedItems; i++)
                {
                    items[i] = Instantiate(itemPrefab);
                    items[i].SetDefaultTexture(defaultTextures);
                }

                itemsParents = new RectTransform[totalDataItemsInList];
                for (int i = 0; i < totalDataItemsInList; i++)
                {
                    itemsParents[i] = Instantiate(itemsDummy);
                    itemsParents[i].SetParent(itemsHolder);
                    itemsParents[i].localScale = Vector3.one;
                    itemsParents[i].sizeDelta = Vector2.zero;
                }
            }

            currentTotalDataItemsInList = totalDataItemsInList;
            FillDataToCurrentInstances(true);
        }
    }

    int GetViewPositionVertical()
    {
        // Normalized position 1 is the top, so 0.25 with 200 items gives index 150.
        return (int)((1.0f - scrollView.verticalNormalizedPosition) * currentTotalDataItemsInList);
    }

    int GetViewPositionHorizontal()
    {
        return (int)((1.0f - scrollView.horizontalNormalizedPosition) * currentTotalDataItemsInList);
    }

    void ResetScrollView()
    {
        if (contentFitter != null)
        {
            // Toggling the fitter off and on makes it recalculate the content size for the new
            // placeholder count.
            contentFitter.enabled = false;
            contentFitter.enabled = true;
        }

        // String-based start and stop are used so a restart cancels a pending move from an earlier
        // call.
        StopCoroutine("DelayMoveScrollContent");
        StartCoroutine("DelayMoveScrollContent");
    }

    IEnumerator DelayMoveScrollContent()
    {
        // Waits one frame so the layout rebuilt above is applied before scrolling to the start.
        yield return null;
        scrollView.velocity = new Vector2(-1000, -1000);
        scrollView.verticalNormalizedPosition = 1.0f;
        scrollView.horizontalNormalizedPosition = 1.0f;
    }
}
