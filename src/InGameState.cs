using UnityEngine;

/// <summary>
/// Base for the states that run at the table. Each sets up the shared table objects, then runs
/// queued actions: prefabs, dealer hooks, timers, round data and board drawing, in that order.
/// </summary>
public abstract class InGameState : GameState
{
    /// <summary>
    /// Static, so it outlives any one state instance. Once set, every later InGameState ends itself
    /// at OnStart before queuing anything runs.
    /// </summary>
    public static bool gameMarkedAsOver = false;

    protected GameAudioPlayer gameAudio;
    protected CardsDealer cardsDealer;
    protected GameUI gameUI;
    protected GameBackground gameBG;

    protected abstract void OnPlayerMadeAction(Actions playerActionType);

    [Header("InGameState")]
    public string gameAudioPlayerPrefabName = "GameAudioPlayer";
    public string cardsDealerPrefabName = "CardsCanvas";
    public string gameBackgroundPrefabName = "GameBackground";
    public string gameUIprefabName = "GameUI";
    public string cardPrefabName = "Card";
   
    /// <summary>
    /// Finds the table objects in the scene and destroys them. The audio player is kept once its
    /// game is done, so finishing sound can play out.
    /// </summary>
    public static void DisposeExistingInGameObjects()
    {
        GameAudioPlayer gameAudio = GameObject.FindObjectOfType<GameAudioPlayer>();
        GameBackground gameBG = GameObject.FindObjectOfType<GameBackground>();
        GameUI gameUI = GameObject.FindObjectOfType<GameUI>();
        CardsDealer cardsDealer = GameObject.FindObjectOfType<CardsDealer>();

        if (gameAudio != null && gameAudio.IsGameDone == false)
            GameObject.Destroy(gameAudio.gameObject);

        if (gameBG != null)
            GameObject.Destroy(gameBG.gameObject);

        if (gameUI != null)
            GameObject.Destroy(gameUI.gameObject);

        if (cardsDealer != null)
            GameObject.Destroy(cardsDealer.gameObject);
    }

    /// <summary>
    /// Marks the game as over, lets the game audio finish and resets the game objects as leaving the game.
    /// </summary>
    public void FinishGame()
    {
        ULogger.Warning("Finishing Game!");
        gameMarkedAsOver = true;

        // The audio is told the game is done and the reference dropped first. ResetGame therefore
        // never touches it, and the sound keeps playing after the board is gone.
        if (gameAudio != null)
        {
            gameAudio.GameDone();
            gameAudio = null;
        }

        ResetGame(true);
    }

    /// <summary>
    /// Clears out all game stuff.
    /// </summary>
    /// <param name="leavingGame">If leaving a game that is on, otherwise default false.</param>
    public void ResetGame(bool leavingGame = false)
    {
        ULogger.Warning("Reseting Game Objects!");

        if (cardsDealer != null)
        {
            cardsDealer.RemoveBoard();
            cardsDealer = null;
        }

        if (gameUI != null)
        {
            gameUI.GameDone(leavingGame);
            gameUI = null;
        }

        if (gameBG != null)
        {
            gameBG.GameDone();
            gameBG = null;
        }

        // Makes IsNodeDone true at once, whether or not the dealer has finished drawing.
        doneWithGame = true;
    }

    bool doneWithGame = false;
    public override bool IsNodeDone()
    {
        // Without a reset, the node counts as done only when the base actions are cleared, a
        // dealer exists and it has stopped drawing.
        return doneWithGame || (base.IsNodeDone() && cardsDealer != null && !cardsDealer.StillDrawing);
    }

    protected override void OnStart()
    {
        // A game already finished elsewhere must not rebuild the table, so the state ends before
        // its actions resume.
        if (gameMarkedAsOver)
        {
            EndState();
            return;
        }

        base.OnStart();
    }

    /// <summary>
    /// Reuses table objects already in the scene and only instantiates the missing ones from the
    /// current table asset bundle.
    /// </summary>
    protected virtual void SetupGamePrefabs()
    {
        gameAudio = GameObject.FindObjectOfType<GameAudioPlayer>();
        // The audio prefab acts as the probe for the bundle. If it cannot be made, the bundle is
        // taken as missing, so the method returns without advancing. The progress handler calls it
        // again once the bundle is loaded.
        if (gameAudio == null)
        {
            GameObject nextInstance = AssetsLoader.GetPrefabByNameAndBundleNameAndInstantiateIt(gameAudioPlayerPrefabName, apiData.CurrentTableAssetBundleName);
            if (nextInstance != null)
                gameAudio = nextInstance.GetComponent<GameAudioPlayer>();
            else
            {
                FetchMissingPrefabs(apiData.CurrentTableAssetBundleName);
                return;
            }
        }

        gameBG = GameObject.FindObjectOfType<GameBackground>();
        if (gameBG == null)
        {
            GameObject nextInstance = AssetsLoader.GetPrefabByNameAndBundleNameAndInstantiateIt(gameBackgroundPrefabName, apiData.CurrentTableAssetBundleName);
            if (nextInstance != null)
                gameBG = nextInstance.GetComponent<GameBackground>();
        }

        gameUI = GameObject.FindObjectOfType<GameUI>();
        if (gameUI == null)
        {
            GameObject nextInstance = AssetsLoader.GetPrefabByNameAndBundleNameAndInstantiateIt(gameUIprefabName, apiData.CurrentTableAssetBundleName);
            if (nextInstance != null)
                gameUI = nextInstance.GetComponent<GameUI>();
        }

        cardsDealer = GameObject.FindObjectOfType<CardsDealer>();
        if (cardsDealer == null)
        {
            GameObject nextInstance = AssetsLoader.GetPrefabByNameAndBundleNameAndInstantiateIt(cardsDealerPrefabName, apiData.CurrentTableAssetBundleName);
            if (nextInstance != null)
                cardsDealer = nextInstance.GetComponent<CardsDealer>();
        }
        
        // Reached only when the audio player exists. A missing background, UI or dealer is left
        // null and each later step checks for that.
        ReadyForNextAction();
    }

    /// <summary>
    /// Subscribes once per run. OnKilled removes the same two handlers so a reused dealer does not
    /// keep calling a dead state.
    /// </summary>
    protected void SetupCardsDealerForUpdates()
    {
        if (cardsDealer != null)
        {
            cardsDealer.onCardsDoneDealing += HandleCardsDoneDealing;
            cardsDealer.onPlayerMadeAction += OnPlayerMadeAction;
            cardsDealer.StartUpdate();
        }

        ReadyForNextAction();
    }

    /// <summary>
    /// Advances at once by default. Subclasses that start timers override it and must still call
    /// ReadyForNextAction.
    /// </summary>
    protected virtual void RunGameTimers()
    {
        ReadyForNextAction();
    }

    protected override void AddActionsToState()
    {
        // setup ingame prefabs
        AddQueuedStateAction(SetupGamePrefabs);
        // set up general game logic for updates - defined by specific state classes that inherits from InGameState
        AddQueuedStateAction(SetupCardsDealerForUpdates);
        // run the game timers of the current state
        AddQueuedStateAction(RunGameTimers);

        // redraw the current board in state
        AddQueuedStateAction(UpdateGameRoundData);

        // should draw the board that is given by APIdata.CurrentBoard 
        AddQueuedStateAction(DrawCurrentBoard);
    }

    protected override void OnKilled()
    {
        if (cardsDealer != null)
        {
            cardsDealer.onPlayerMadeAction -= OnPlayerMadeAction;
            cardsDealer.onCardsDoneDealing -= HandleCardsDoneDealing;
        }
        
        base.OnKilled();
    }
    
    /// <summary>
    /// Does not advance by itself. The dealer's done-dealing event moves the queue on through
    /// HandleCardsDoneDealing. With no dealer, the queue stays on this action.
    /// </summary>
    protected void DrawCurrentBoard()
    {
        if (cardsDealer != null)
            cardsDealer.DrawBoard(apiData.CurrentBoard);
    }

    protected void UpdateGameRoundData()
    {
        if (gameUI != null)
            gameUI.UpdateRoundData();

        ReadyForNextAction();
    }
   
    /// <summary>
    /// Continues to the next action when the cards are done dealing.
    /// </summary>
    protected virtual void HandleCardsDoneDealing()
    {
        ReadyForNextAction();
    }

    /// <summary>
    /// Progress runs from 0 up to below 1 while downloading; 0.5 shows as "50%". 1 means
    /// downloaded, 2 means loaded or already cached, -1 means failed and -2 canceled. Any other
    /// value counts as failure.
    /// </summary>
    protected virtual void HandleAssetBundleProgressUpdate(float progress)
    {
        string message = "0%";
        bool isGameFailure = false;

        if (progress >= 0 && progress < 1) //going from at start to done:
        {
            message = ((int)(progress * 100)).ToString() + "%";
        }
        else if (progress == AssetBundleManager.FAILED_DOWNLOAD)
        {
            message = "Failed";
            isGameFailure = true;
        }
        else if (progress == AssetBundleManager.CANCELED_DOWNLOAD)
        {
            message = "Canceled";
            isGameFailure = true;
        }
        else if (progress == AssetBundleManager.COMPLETED_DOWNLOAD)
        {
            message = "Downloading Done.";
        }
        else if (progress == AssetBundleManager.COMPLETED_LOADING) //attempted loading done, or already existing in cache:
        {
            message = "Loading Assets Done.";
            // Unsubscribed before calling SetupGamePrefabs again. If that call fetches again, it
            // subscribes anew instead of stacking handlers.
            AssetBundleManager.onProgressUpdated -= HandleAssetBundleProgressUpdate;
            SetupGamePrefabs(); //and keep on going
        }
        else
        {
            ULogger.Error("CRITICAL ERROR! AssetBundle download progress should never return: " + progress);
            isGameFailure = true;
        }

        ULogger.Warning("Download of asset bundle: " + message);

        // On failure the state ends first, then a forfeit-and-lobby request is sent.
        if (isGameFailure)
        {
            ULogger.Error("Now forfeitGameDueToFailure!");
            AssetBundleManager.onProgressUpdated -= HandleAssetBundleProgressUpdate;
            EndState();
            networkManager.Request(NetworkRequest.GameForfeitAndLobby, null);
        }
    }

    /// <summary>
    /// Gets the prefab asset from AssetLoader based on a named string. The string reference needs to be exact.
    /// If no game object or prefab is found - no instance is instantiated and null is returned.
    /// </summary>
    /// <param name="prefabName">Name of the prefab.</param>
    protected GameObject GetPrefabByNameAndInstantiateIt(string prefabName)
    {
        // Only looks at assets registered on AssetsLoader, not the table bundle.
        GameObject prefabAsset = AssetsLoader.GetPrefabAsset(prefabName);

        if (prefabAsset != null)
            return GameObject.Instantiate(prefabAsset);
        else
            ULogger.Error("CRITICAL ERROR! The prefab '" + prefabName + "' was not found by GetPrefabAsset. You have a serious bug in the flow. This should not happen at any situation.");
        ULogger.Error("You possibly need to added a reference to the prefab and name it in your AssetsLoader component.");
        return null;
    }

    /// <summary>
    /// Attempts to fetch the missing prefabs, if there is a missing aassetbundle that should be downloaded and cached.
    /// Progress updates are handled by HandleAssetBundleProgressUpdate.
    /// </summary>
    /// <param name="currentAssetBundleName">aassetbundle name to download</param>
    private void FetchMissingPrefabs(string currentAssetBundleName)
    {
        ULogger.Warning("Need to get AssetBundle: " + currentAssetBundleName);
        AssetBundleManager.onProgressUpdated += HandleAssetBundleProgressUpdate;
        AssetsLoader.DownloadMissingTableAssetBundle(currentAssetBundleName);
    }
}
