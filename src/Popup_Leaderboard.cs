/*
 * Shows a leaderboard popup with four pages, downloading them one at a time in the background and
 * caching each page once it arrives. A coroutine drains a queue of page names and sends one
 * request per page. It then waits until HandleResponseReceived either caches data or clears the
 * in-flight page, and requeues a page that came back empty. RequestPage clears the list and draws
 * a page only from the cache, so a page picked before its data arrives is drawn when its response
 * lands. Drawing fills pooled rows and the top-player views, which reveal their avatars only after
 * the expected number of avatar callbacks has arrived.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Popup_Leaderboard : PopupPainter
{
    /// <summary>
    /// Keys must match those of downloadedLeaderboards; RequestPage rejects any other name, and
    /// OnAwake queues every name here for download.
    /// </summary>
    public HashSet<string> validPageNames = new HashSet<string>() { "today", "yesterday", "weekly", "all_time" };
    /// <summary>
    /// Bu degere ulasmayacagiz! 20'e  bir ust deger dusunduk.
    /// </summary>
    public const int MAX_PLAYERS_IN_PAGE = 20;

    public LeaderboardRow leaderboardRowPrefab;
    public ScrollRect scrollView;
    public RectTransform leaderboardList;
    public TopPlayerView[] topPlayers;
    public GameObject loadingIndicator;
    public TimeSmoothScrollBar timeScrollBar;



    /// <summary>
    /// Avatar images stored by top-player index (rank minus one), sized to topPlayers in OnAwake
    /// and read by WaitAndShowRankedPlayer.
    /// </summary>
    UnityEngine.UI.RawImage[] topPlayersImageSet;
    /// <summary>
    /// Counts the avatar callbacks still expected for the current page; set in
    /// PopulateLeaderboardRows and counted down in HandleAvatarImageSet.
    /// </summary>
    int topPlayerWaitingToBeSet = 0;
    int currentNumberOfTopPlayers = 0;
    /// <summary>
    /// currentPageShowed is the page the player picked; currentPageBeingFetched is the page with a
    /// request in flight, or null after a failed one, which ends the wait in
    /// QueuedLeaderboardRequest.
    /// </summary>
    string currentPageShowed = null;
    string currentPageBeingFetched = null;

    /// <summary>
    /// A null value means the page has not been downloaded yet; both the fetch loop and RequestPage
    /// test for it.
    /// </summary>
    private Dictionary<string, Leaderboard> downloadedLeaderboards = new Dictionary<string, Leaderboard>()
    {
        {"today", null}, {"yesterday", null}, {"weekly", null}, {"all_time", null}
    };
    Queue<string> leaderboardPagesToRequest = new Queue<string>(4);

    /// <summary>
    /// Static, so one row pool is shared by all instances; it is guarded by syncLock and rebuilt in
    /// OnAwake after OnDisableCalled disposes it.
    /// </summary>
    static PrefabCollection<LeaderboardRow> leaderboardRowCollection = null;
    static object syncLock = new object();
    static object topPlayersSyncLock = new object();

    protected override void OnAwake()
    {
        base.OnAwake();

        lock (syncLock)
        {
            if (leaderboardRowCollection == null)
            {
                leaderboardRowCollection = new PrefabCollection<LeaderboardRow>(leaderboardRowPrefab, MAX_PLAYERS_IN_PAGE);
            }
        }

        lock (topPlayersSyncLock)
        {
            topPlayersImageSet = new RawImage[topPlayers.Length];
        }

        //it will get request for all the pages as defined.
        foreach (var item in validPageNames)
        {
            leaderboardPagesToRequest.Enqueue(item);
        }
    }
    protected override void OnStart()
    {
        base.OnStart();
        // The fetch loop is started before the first page is asked for, so "today" is drawn either
        // at once from the cache or when its response arrives.
        StartCoroutine(QueuedLeaderboardRequest());
        RequestPage("today");
        ContinueCountingToMidnight();
        LobbyHolder.ShowLobbyCanvas(false);
    }

    protected override void OnDisableCalled()
    {
        base.OnDisableCalled();
        LobbyHolder.ShowLobbyCanvas(true);

        // Disposes the shared pool and nulls it so the next OnAwake builds a fresh one;
        // ClearExistingRows does nothing while it is null.
        lock (syncLock)
        {
            if (leaderboardRowCollection != null)
            {
                leaderboardRowCollection.Dispose();
            }
            leaderboardRowCollection = null;
        }
    }

    /// <summary>
    /// Restarts the time bar with the seconds left until midnight as the remaining count and a full
    /// day as the total.
    /// </summary>
    public void ContinueCountingToMidnight()
    {
        timeScrollBar.StartCount(Utils.SecondsUntilMidnight(), TotalSecondsToCount());
    }

    public void RequestPage(string pageName)
    {
        // An unknown name is logged and leaves the current page and rows unchanged.
        if (!validPageNames.Contains(pageName))
        {
            ULogger.Error()("Leaderboard page named: '" + pageName + "' is not a valid one to be fetched!");
            return;
        }

        // Rows are cleared even when nothing is cached, so a page still downloading shows an empty
        // list until HandleResponseReceived calls back here.
        ClearExistingRows();
        currentPageShowed = pageName;

        //if data already exist for the page, just show it, and do not request again
        if (downloadedLeaderboards[pageName] != null)
        {
            PopulateLeaderboardRows( downloadedLeaderboards[pageName] );
        }
    }

    IEnumerator QueuedLeaderboardRequest()
    {
        // The body runs at least once, so a page must already be queued by OnAwake or Dequeue
        // throws on the empty queue.
        do
        {
            var nextPageToFetch = leaderboardPagesToRequest.Dequeue();
            currentPageBeingFetched = nextPageToFetch;
            networkManager.RequestByAction(new ApiAction(Actions.Leaderboard, nextPageToFetch), HandleResponseReceived);

            // Polls every 0.1 s until the page is cached or a failed response clears
            // currentPageBeingFetched.
            while (downloadedLeaderboards[nextPageToFetch] == null && currentPageBeingFetched != null)
            {
                yield return new WaitForSeconds(.1f);
            }

            //If no data in response, add it again at the end
            if (downloadedLeaderboards[nextPageToFetch] == null)
            {
                // Requeued pages go to the back, so the remaining pages are tried before a failed
                // one is retried.
                leaderboardPagesToRequest.Enqueue(nextPageToFetch);
            }
        }
        while (leaderboardPagesToRequest.Count > 0); //All the possible requests made after opening the popup
    }

    public void HandleAvatarImageSet(UnityEngine.UI.RawImage image, int rank)
    {
        // Ranks are 1-based, so rank 1 fills slot 0. An invalid rank, a null image or an image
        // without a texture is not stored, but still counts down the counter below.
        int index = rank - 1;
        lock (topPlayersSyncLock)
        {
            if (index > -1 &&
                topPlayersImageSet != null &&
                index < topPlayersImageSet.Length &&
                image != null &&
                image.texture != null)
            {
                topPlayersImageSet[index] = image;
            }
        }

        // The last expected callback hides the loading indicator and starts one reveal per top
        // player in use; with 3 players, 3 coroutines wait 0, 0.1 and 0.2 s.
        if (--topPlayerWaitingToBeSet < 1)
        {
            loadingIndicator.SetActive(false);
            for (int i = 0; i < topPlayers.Length; i++)
            {
                if (i < currentNumberOfTopPlayers)
                {
                    // Started by name, so renaming WaitAndShowRankedPlayer breaks this call
                    // without a compile error.
                    StartCoroutine("WaitAndShowRankedPlayer", i);
                }
            }
        }
    }

    void HandleResponseReceived(NetworkRequest requestType, object data, object error)
    {
        // Responses for other request types are ignored.
        if (requestType != NetworkRequest.Leaderboard)
            return;

        if (error != null) //could not fetch the request for some reason
        {
            // Clearing the in-flight page ends the wait loop, which then requeues the page since
            // nothing was cached.
            currentPageBeingFetched = null;
        }
        else  //successful. data must be in the object
        {
            // The data is cached under whichever page is in flight at this moment, not under a
            // page named in the response.
            Leaderboard leaderboard = (Leaderboard)data;
            if (leaderboard != null)
            {
                //keep a copy for future uses
                downloadedLeaderboards[currentPageBeingFetched] = leaderboard;

                if (currentPageShowed == currentPageBeingFetched)
                {
                    //if currently that page has been shown to the player, then refresh it with the new fetched data.
                    RequestPage(currentPageShowed);
                }
            }
            else
            {
                currentPageBeingFetched = null;
            }
        }
    }

    int TotalSecondsToCount()
    {
        return 86400; //one day has 86.400 seconds
    }

    private void PopulateLeaderboardRows(Leaderboard leaderboard)
    {
        if (leaderboard == null || leaderboard.players == null)
        {
            ULogger.Error()("Can not populate empty leaderboards /");
            return;
        }

        AnalyticsLogger.AddLog(AnalyticLogMessage.Leaderboard_TabName, new AnalyticData(currentPageShowed));

        // Expects one avatar per top-player view that has a matching player, i.e. the smaller of
        // topPlayers.Length and the player count; 3 views and 2 players give 2.
        topPlayerWaitingToBeSet = 0;
        foreach (var topPlayer in topPlayers)
        {
            topPlayer.InActivate();
            if (topPlayerWaitingToBeSet < leaderboard.players.Length)
            {
                topPlayerWaitingToBeSet++;
            }
        }
        currentNumberOfTopPlayers = topPlayerWaitingToBeSet;

        if (loadingIndicator != null)
        {
            loadingIndicator.SetActive(true);
        }

        ULogger.Info()("Got leaderboard with #" + leaderboard.players.Length + " rows.");

        if (this != null)
        {
            // Started by name; the rows are built in the coroutine below.
            StartCoroutine("WaitAndPopulate", leaderboard.players);
        }
    }

    IEnumerator WaitAndShowRankedPlayer(int rank)
    {
        // Staggers reveals by index: slot 0 at once, slot 2 after 0.2 s. A slot with no usable
        // stored image is skipped.
        var waitTime = rank * .1f;
        yield return new WaitForSeconds(waitTime);
        lock (topPlayersSyncLock)
        {
            if (rank > -1 && topPlayersImageSet != null && rank < topPlayersImageSet.Length &&
                topPlayersImageSet[rank] != null)
            {
                topPlayers[rank].Picture = topPlayersImageSet[rank];
            }
        }
    }

    IEnumerator WaitAndPopulate(LeaderboardPlayer[] leaderboardPlayers)
    {
        // After waiting to the end of the frame, resets the scroll view to normalized position 1
        // on both axes before adding rows.
        yield return new WaitForEndOfFrame();

        scrollView.velocity = new Vector2(-1000, -1000);
        scrollView.verticalNormalizedPosition = 1;
        scrollView.horizontalNormalizedPosition = 1;

        foreach (var player in leaderboardPlayers)
        {
            var playerRow = leaderboardRowCollection.GetInstantiatedPrefab();
            playerRow.Rank = player.position;
            playerRow.Level = player.player.level.level_no;
            playerRow.Xp = player.chips;
            playerRow.Name = player.player.first_name;
            playerRow.transform.SetParent(leaderboardList);
            playerRow.transform.localScale = Vector3.one;

            // Positions are taken as 1-based. Positions up to topPlayers.Length also fill top view
            // position - 1 and register HandleAvatarImageSet before the picture URL is set.
            if (player.position <= topPlayers.Length)
            {
                topPlayers[player.position - 1].SetView(player.player.first_name, player.chips); //we need to set name and chips regardless of avatar image is downloaded or not.
                playerRow.onAvatarImageSet = HandleAvatarImageSet;
            }
            playerRow.PictureURL = player.player.SmallPictureURL;
        }
    }

    void ClearExistingRows()
    {
        lock (syncLock)
        {
            if (leaderboardRowCollection != null)
            {
                // Detaches every pooled row from the list; the rows themselves stay in the pool.
                var rows = leaderboardRowCollection.GetAllExistingPrefabs();
                foreach (var row in rows)
                {
                    if (row != null)
                    {
                        row.gameObject.transform.SetParent(null); //Since LeaderboardRow contains Image "row.DestroyAndKill()" can not be used. We might use it if we can keep them all as textures and not images.
                    }
                }
            }
        }
    }
}
