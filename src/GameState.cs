using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Base for all states. It keeps one live instance per concrete type and runs a queue of actions
/// one at a time from Update. An action runs only after the one before calls ReadyForNextAction.
/// </summary>
public abstract class GameState : APINodeObject
{
    public bool isKillingAllExistingOnStart = false;    // true if use state is loaded from scene
    public StateLoadingData stateLoadingData; //incase used in scene from unity, and state must load scene stuff before execution.

    [Header("GameState")]
    public bool isSelfKilledWhenDone = true;

    /// <summary>
    /// Game state types -> BaseGameState, BuyInState, LobbyState, GameOnState & GameFinished.
    /// </summary>
    [SerializeField]
    protected GameStateType state;

    #region Event Delegates
    public delegate void OnStateStarted(GameStateType state, System.Object startData);

    public delegate void OnStateHolding(GameStateType state, System.Object stateAtRestData);

    public delegate void OnStateFinished(GameStateType state, System.Object endData);

    public delegate void OnSceneWasLoaded(GameStateType state, string sceneNameLoaded);
    #endregion

    protected APIData apiData = APIData.GetInstance();

    /// <summary>
    /// Delegate to register in the actionList queue.
    /// </summary>
    protected delegate void StateAction();

    /// <summary>
    /// List of actions to perform.
    /// </summary>
    private List<StateAction> actionList;
    /// <summary>
    /// nextAction is the index to run; currentAction is the last one run. They differ only after
    /// ReadyForNextAction, and that difference is what lets Update invoke the next action.
    /// </summary>
    private int nextAction = 0;
    private int currentAction = -1;
    /// <summary>
    /// Stays true until OnStart calls ResumeActions, so actions queued in Awake do not run before
    /// Start.
    /// </summary>
    private bool pauseActions = true;

    /* overwrite this with 
     * AddQueuedStateAction(do_something);
     * and can also add parallell stuff as well:
     * AddParallelStateActions(do_something, do_more, even_more, and_do_more); */

    ////////////////////////////////////////////
    // game state actions - override this set of actions to be called in a list in state class
    ////////////////////////////////////////////
    protected abstract void AddActionsToState();

    // if we want to handle a local message in a state before finishing and entering next state in queue.
    protected abstract void HandleAPIUpdate(APIUpdateReceived updateType);

    protected GameState()
    { //no monobehaviours should be in constructors, apparently.
        
    }

    /// <summary>
    /// Keyed by the concrete type, so a new instance of a type replaces and kills the old one in
    /// OnAwake.
    /// </summary>
    static Dictionary<Type, GameState> loadedGameStates = new Dictionary<Type, GameState>();
    static object loadedGameStatesLock = new object();

    private HashSet<AsyncOperation> currentlyLoadingScenes = new HashSet<AsyncOperation>();

    /// <summary>
    /// Resets all states because of level up or something that breaks the flow.
    /// usually this means we have to restart the flow afterwards with a new request
    /// </summary>
    public static void ResetAllStates()
    {
        // Swaps in a new dictionary and leaves the listed states alive. They are dropped from the
        // registry only.
        lock (loadedGameStatesLock) {
            loadedGameStates = new Dictionary<Type, GameState>();
        }
    }

    Type myType;
    protected override void OnAwake()
    {
        myType = GetType();

        base.OnAwake();

        lock (loadedGameStatesLock) {

            // A state placed in a scene with this flag kills every registered state before it
            // registers itself.
            if (isKillingAllExistingOnStart)
            {
                foreach (GameState _nextState in loadedGameStates.Values)
                    _nextState.KillState();
                
                loadedGameStates = new Dictionary<Type, GameState>();

            }

            GameState thisState;
            if (loadedGameStates.TryGetValue(myType, out thisState))
            {
                ULogger.Error("Killing existing state = " + myType);
                thisState.KillState();
                loadedGameStates.Remove(myType);
            }
            
            ULogger.Info("state: '" + myType + " has awaken and now will be added to list of loaded game states!");
            loadedGameStates.Add(myType, this);
        }

        // Runs after registration, so subscriptions and queued actions belong only to the instance
        // that survives.
        ConfigureState();
    }

    protected override void OnStart()
    {
        ULogger.Info("Starting state: " + state);
        base.OnStart();

        ResumeActions();
    }

    protected override void OnDestroyedCalled()
    {
        base.OnDestroyedCalled();

        UnRegisterDelegates();
    }

    bool stateIsCleared = false;
    private void Update()
    {
        // Once the list is run through or EndState is called, stateIsCleared stays true and Update
        // never invokes again.
        if (pauseActions || actionList == null || stateIsCleared)
        {
            if (actionList == null)
                stateIsCleared = true;
        }
        else
        {
            if (nextAction != currentAction)
            {
                string name = GetType().ToString();

                if (nextAction < actionList.Count)
                {
                    currentAction = nextAction;
                    ULogger.Info("<color=red>" + name + " performing action: " + actionList[currentAction].Method + "</color>");
                    // Each action runs once. An action that never calls ReadyForNextAction holds
                    // the queue on it forever.
                    actionList[currentAction].Invoke();
                }
                else
                {
                    stateIsCleared = true;
                    ULogger.Info("<color=orange>" + name + " state is now marked as cleared!</color>");
                }
            }
        }
    }

    public virtual void OnPanelInteracted(PanelInteraction interactionType)
    {

    }

    public void ConfigureState()
    {
        if (networkManager != null)
        {
			// Removing before adding keeps the handler to one subscription if ConfigureState runs
			// again.
			networkManager.notifyOfResponse -= HandleNetworkResponse;
            networkManager.notifyOfResponse += HandleNetworkResponse;
        }

        if (apiData != null) {
            apiData.onUpdateReceived -= HandleAPIUpdate;
            apiData.onUpdateReceived += HandleAPIUpdate;

            apiData.onDataWasSet -= HandleAPIDataWasSet;
            apiData.onDataWasSet += HandleAPIDataWasSet;
        }
        
        // Starts the sync coroutine before actions are queued. It runs until OnKilled clears
        // runSync.
        PeriodicalSyncing(); // sync with opponent
        
        AddActionsToState();
    }

    public void RunState()
    {
    }

    /// <summary>
    /// Moves nextAction past the end so no queued action runs after this, even one already
    /// advanced.
    /// </summary>
    public virtual void EndState()
    {
        stateIsCleared = true;

        if (actionList != null)
            nextAction = this.actionList.Count;
        else
            nextAction = 0;

        ULogger.Info("Reached EndState of state: " + state);

        // The registry entry is removed under the lock before the kill, so a new instance of the
        // type will not find this one.
        if (isSelfKilledWhenDone)
        {
            ULogger.Info("Will self kill now.");
            lock (loadedGameStatesLock)
            {
                loadedGameStates.Remove(myType);
            }
            KillState();
        }
    }

    private void KillState()
    {
        ULogger.Info(state + " is being killed!");
        OnKilled();
    }
    
    protected virtual void HandleAPIDataWasSet(APIUpdateReceived updateType)
    {

    }
  
    protected virtual void OnKilled()
    {
        runSync = false;
        // Unity's overloaded null check: a state already destroyed (e.g. by a scene unload) may
        // still be registered, and its gameObject cannot be read.
        if (this != null)
            GameObject.Destroy(base.gameObject);
    }

    NetworkManager network;
    protected NetworkManager networkManager { //caching
        get {
            if (network == null)
                network = GameObject.FindObjectOfType<NetworkManager>();

            return network;
        }
    }


    private OnStateStarted notifyStateStarted;
    private OnStateHolding notifyStateHolding;
    private OnStateFinished notifyStateEnded;

    #region Network Response Handlers		
    //  overridable in deriving classes if they want to be notified of requests sent, successful or otherwise	
    protected virtual void HandleNetworkResponse(NetworkRequest request, System.Object data)
	{
        ULogger.Info("GameState instanceID:#" + GetInstanceID() + " notified on network response: " + request);
        switch(request)
        {
            case NetworkRequest.GameClaimReceipt:
                //close guard panel
                PanelPainter.ClosePanelByType(typeof(Popup_GeneralMessage));

                //open thanks panel
                StateProcessor.ShowLocalPopup("Popup_Refill", false, RefillAnimations.ChipsCollected);
                break;
        }        
	}

    #endregion

    /// <summary>
    /// Should seem it is dont if this state or a chidstate fires EndState. Should only be needed when using scenes, and the new scene should not be entered until the pending next action is ready.
    /// Can pose a threat to the state flow if use incorrect - better to fire EndState imo.
    /// </summary>
    /// <returns></returns>
    public override bool IsNodeDone()
    {
        return stateIsCleared;
    }

    #region Helper Methods
    /// <summary>
    /// Just bumps the index. Calling it twice in one step skips an action.
    /// </summary>
    protected void ReadyForNextAction()
    {
        nextAction++;

        ULogger.Info("ReadyForNextAction of state: " + state + "; nextAction index = " + nextAction);
    }

    protected IEnumerator LateDisableGameObjects(GameObject objectToDisable)
    {
        yield return new WaitForSeconds(0.3f);
        objectToDisable.SetActive(false);
    }
		
	/// <summary>
	/// Adds parallel actions. Any action in supplied collection can be fired from inside the 'StateAction' with e.g StateAction(FireStuff)
	/// </summary>
	/// <param name="actions"></param>
	protected void AddParallelStateActions(params StateAction[] actions) {

		StateAction groupedActions = null;

		foreach(StateAction _action in actions) {
			groupedActions += _action;
		}

		AddQueuedStateAction(groupedActions);
	}

    protected void AddQueuedStateAction(StateAction action)
    {
        // A null action is ignored instead of taking up a queue slot.
        if (action == null)
            return;

        if (this.actionList == null)
            this.actionList = new List<StateAction>();

        this.actionList.Add(action);
           
    }

    #endregion
    protected IEnumerator BelatedKill()
    {
        yield return new WaitForSeconds(1);
        Destroy(base.gameObject);
    }

	
    /// <summary>
    /// With an empty queue the state never unpauses, and Update marks it cleared.
    /// </summary>
    protected void ResumeActions()
    {
        if (actionList == null || actionList.Count < 1)
        {
            ULogger.Error("There are no actions to resume in " + GetType());
            return;
        }

        if (currentAction >= actionList.Count)
        {
            ULogger.Warning("All actions were made by " + GetType());
            return;
        }

        if (currentAction < 0)
            this.nextAction = 0;

        pauseActions = false;
    }
    #region Monobehaviour Overrides

    /// <summary>
    /// Removes all network delegates from subscribed events.
    /// </summary>
	private void UnRegisterDelegates()
	{
		// network response
		if(networkManager != null)
			networkManager.notifyOfResponse -= HandleNetworkResponse;

        if (apiData != null)
        {
            apiData.onUpdateReceived -= HandleAPIUpdate;
            apiData.onDataWasSet -= HandleAPIDataWasSet;
        }
	}

	#endregion
	
    #region Game Syncing

    private void PeriodicalSyncing()
    {
        ULogger.Warning("Do we need PeriodicalSyncing? apiData.GameSyncInterval = " + apiData.GameSyncInterval);

        // Syncing runs only when the server gave an interval. Requests go out every interval
        // seconds until runSync is cleared.
        if (apiData.GameSyncInterval.HasValue)
            StartCoroutine("PeriodicalSync", apiData.GameSyncInterval.Value);
    }
    bool runSync = false;

    IEnumerator PeriodicalSync(float syncInterval)
    {
        runSync = true;
        ULogger.Info("SyncWithOpponent after " + syncInterval + " seconds");

        while (runSync)
        {
            yield return new WaitForSeconds(syncInterval);
            ULogger.Warning("Time to peridoical sync with opponent.");
            networkManager.RequestByAction(new ApiAction(Actions.SyncWithOpponent));
        }
    }

    #endregion

    #region Camera & other UI
    
	
    /// <summary>
    /// Applies all the UICanvases in this state to the MainCamera - should be applied automatically based on Canvas configuration i unity.
    /// </summary>
    private void SetCameraForStateUI()
    {
        Canvas[] statesCanvases = GetComponentsInChildren<Canvas>();
        GameObject mainCameraObject = GameObject.Find("MainCamera");
        if (mainCameraObject != null)
        {
            Camera currentCamera = mainCameraObject.GetComponent<Camera>();
            foreach (var cnvs in statesCanvases)
            {
                ULogger.Warning("Setting camera: " + currentCamera + " to canvas: " + cnvs);
                cnvs.worldCamera = currentCamera;
            }
        }
    }
    IEnumerator LoadScene(string sceneToLoad)
    {
        AsyncOperation asyncLevelLoading = Application.LoadLevelAdditiveAsync(sceneToLoad);
        asyncLevelLoading.allowSceneActivation = false;
        currentlyLoadingScenes.Add(asyncLevelLoading);

        yield return asyncLevelLoading;

        currentlyLoadingScenes.Remove(asyncLevelLoading);

        ULogger.Warning("Done loading scene " + sceneToLoad);

    }
    #endregion
}
