/*
 * Keeps the friend list for a paged, selectable view. Subclasses supply friends through GetFriends
 * and decide which are shown through IsFriendsDisplayable. HandleNewFacebookFriendsList rebuilds
 * both the id-keyed full list and the shown pages of 50. After a successful send, the recipients
 * are removed, either by dropping the selected page or by rebuilding the pages from what remains.
 * The lock guards only fullSocialList; paging and UI calls run outside it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SocialFriendList : UIListItemManager {

    public TextMeshProUGUI allSentMessage;
    public GameObject submitButton;

    /// <summary>
    /// Keyed by FacebookFriend.id. Items of any other type can appear in the display list but never
    /// here, so a send cannot remove them.
    /// </summary>
    Dictionary<string, ISearchableListItem> fullSocialList;

    object lockList = new object();

    public void HandleNewFacebookFriendsList(List<ISearchableListItem> newList) {

        // Stays null for a null or empty input, which disables submission and gives PagedList a
        // null list.
        List<ISearchableListItem> displayList = null;
        lock(lockList) {
            if(newList != null && newList.Count > 0) {
                displayList = new List<ISearchableListItem>();
                fullSocialList = new Dictionary<string, ISearchableListItem>(newList.Count);

                foreach(ISearchableListItem friend in newList) {
                    if(IsFriendsDisplayable(friend)) {
                        displayList.Add(friend);                        
                    }                    

                    FacebookFriend fbf = friend as FacebookFriend;
                    // Dictionary.Add throws on a repeated key, so newList must not contain the
                    // same id twice.
                    if(fbf != null)
                        fullSocialList.Add(fbf.id, friend);
                }
            }
            else {
                fullSocialList = null;
            }
        }

        SubmissionEnabled(displayList != null && displayList.Count > 0);

        // Pages hold 50 items each, and the view is set to the current page of the freshly built
        // list.
        pagedList = new PagedList(displayList, 50, true);

        SetupData(pagedList.GetCurrentPage());
    }

    public void HandleFacebookFriendsWereSentRequest(SocialConnectionResultData resultData) {

        // Cancel and Error leave the list untouched; only Success removes recipients.
        switch(resultData.result) { 

            case SocialConnectionResult.Success:
                RemoveSentUsersFromList(resultData.sentToListOfIDS);
                break;
            case SocialConnectionResult.Cancel:
            case SocialConnectionResult.Error:
                break;
        }
    }      

    protected override void PrepareData() {

        List<ISearchableListItem> socialFriends = GetFriends();
        HandleNewFacebookFriendsList(socialFriends);
    }

    /// <summary>
    /// Subclass hook. The base shows every friend, and every FacebookFriend enters fullSocialList
    /// whatever this returns.
    /// </summary>
    protected virtual bool IsFriendsDisplayable(ISearchableListItem item) {
        return true;
    }

    protected virtual void AllRequestsSent() {

    }

    /// <summary>
    /// The base returns null, which PrepareData turns into an empty list with submission disabled.
    /// </summary>
    protected virtual List<ISearchableListItem> GetFriends() {
        return null;
    }

    /// <summary>
    /// Removes sent users from list.
    /// Call it when an user is invied through Facebook. When the invite is delivered successfully.
    /// This method removes the invited guy, so no more than one invite is sent to the same person.
    /// Also handles the case when the whole current page was selected and is cleared.
    /// </summary>
    /// <param name="listOfIdsSent">List of identifiers sent.</param>
    private void RemoveSentUsersFromList(List<string> listOfIdsSent) {
        // The select-all toggle is cleared before anything else, even when no ids were sent.
        selectAllToggle.isOn = false;
        SelectAllUpdated();

        if(listOfIdsSent == null || listOfIdsSent.Count < 1) {
            return;
        }

        // When the whole page was selected it is dropped directly; its ids also leave the full list.
        if(currentPageSelected) {
            currentPageSelected = false;
            lock(lockList) {
                foreach(string idToRemove in listOfIdsSent) {
                    if(fullSocialList != null) fullSocialList.Remove(idToRemove);
                }
            }
            // The whole page leaves the view, including any friend on it whose id was not sent.
            // Such friends stay in fullSocialList and return on the next rebuild.
            pagedList.RemoveCurrentPage();
            if(pagedList.TotalPagesCount > 0) {
                SetupData(pagedList.GetCurrentPage());
            }
            else {
                Clear();
                SubmissionEnabled(false);
                // Shows a zero-of-zero page count using the localized format.
                pageCount.text = string.Format(I2.Loc.ScriptLocalization.Get("Gifts_PageCount"), 0, 0);
            }
        }
        else {
            List<ISearchableListItem> updatedList = null;
            lock(lockList) {
                if(fullSocialList != null && fullSocialList.Count > 0) {
                    int totalBeforeCounts = fullSocialList.Count;
                    foreach(string idToRemove in listOfIdsSent) {
                        if(fullSocialList.ContainsKey(idToRemove)) {
                            fullSocialList.Remove(idToRemove);
                        }
                    }
                    // Rebuilds only if at least one id matched: 10 friends with 3 matching ids
                    // leave 7, which are filtered and paged again. Dictionary value order is not
                    // guaranteed, so the rebuilt order may differ.
                    if(totalBeforeCounts > fullSocialList.Count) {
                        updatedList = new List<ISearchableListItem>(fullSocialList.Values);                        
                    }
                }
            }
            if(updatedList != null) {
                // Called after the lock is released. It rebuilds fullSocialList from these values
                // and applies IsFriendsDisplayable again.
                HandleNewFacebookFriendsList(updatedList);
            }
        }
    }

    /// <summary>
    /// The all-sent message and the submit button are shown exclusively, and each is touched only
    /// if it is assigned.
    /// </summary>
    private void SubmissionEnabled(bool isEnabled) {
        if(allSentMessage != null) {
            allSentMessage.gameObject.SetActive(!isEnabled);
        }
        if(submitButton != null) {
            submitButton.SetActive(isEnabled);
        }
    }
}
