using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using Gamecore;

/// <summary>
/// Process-wide store for session, lobby, game and end-of-game state. It is reached through
/// GetInstance, and it raises onDataWasSet when a value is stored and onUpdateReceived when a
/// server message is queued.
/// </summary>
public class APIData {
	/// <summary>
	/// Number of hands each player holds.
	/// </summary>
	private const int HANDS_PER_PLAYER = 5;
	//**** States "interfaces" ****
	public Action<NetworkRequest> onResponseWasReceived;
	public Action<APIUpdateReceived> onUpdateReceived;
	public Action<APIUpdateReceived> onDataWasSet;
	public Action<PopupMessage> onPopupReceived;
	public Action<float> onKeepAliveReset;
    public Action<float> onGameStateRefreshReset;

	//**** Private data ****
	public bool forceNewUserIDcreation = false;
	private static APIData instance = null;
    private static BuildDefinitions _buildDefs;

	//***** Time out handling ****
	public static bool waitingForLobby = false;
	private string _campaignID = string.Empty;

	/// <summary>
	/// Resets the API. Used to get around a Unity bug.
	/// </summary>
	public static void ResetAPI()
	{
		// This replaces the shared instance with a fresh one. Any reference taken earlier still
		// points at the old object, and static fields such as waitingForLobby keep their values.
		instance = new APIData ();
	}

	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <returns>The API data instance.</returns>
	public static APIData GetInstance()
	{
		// The instance is created lazily on first use. Nothing here locks, so it is meant for
		// Unity's main thread.
		if(instance == null)
		{
            instance = new APIData ();
        }
		return instance;
    }

    private static string _clientVersion = null;
    public static string clientVersion
    {
        get
        {
            // The value is cached only once a non-empty BuildDefinitions text asset has been read.
            // If the asset is missing or empty, this stays null and the load is retried on the
            // next access.
            if (_clientVersion == null)
            {
                var build_defs = Resources.Load("BuildDefinitions");
                if (build_defs != null)
                {
                    var def_string = build_defs as TextAsset;

                    if (def_string != null && !string.IsNullOrEmpty(def_string.text))
                    {
                        ULogger.Warning().Invoke(def_string.text);
                        _buildDefs = JsonConvert.DeserializeObject<BuildDefinitions>(def_string.text);
                        if (_buildDefs != null)
                        {
                            _clientVersion = _buildDefs.clientVersion;
                        }
                        else
                        {
                            // Fallback used when the text asset exists but deserializes to null.
                            _clientVersion = "2.0.0";
                        }
                        ULogger.Warning().Invoke("Actual used clientVersion = " + _clientVersion);
                    }
                }
            }

            return _clientVersion;
        }
    }

	//**** Message queue for server responses ****
	private MessageQueue _gameMessagesQueue;
	private PopupQueue _popupMessagesQueue;
	private InfoQueue _infoMessagesQueue;

	//**** State Tracking ****
	private GameBoardMessage _currentGameOn = null;
	private State_GameFinished _endGameState = null;
	private State_Wait _currentWaitState = null;
	private GameBoardMessage _currentGameState = null;
	private Betting _currentBetting =  null;
	private Betting _previousBetting = null;
    private ApiAction _currentAction = null;

	//*** Current states/data to pass around ****
	private State_Lobby _currentLobbyState = null;
	private StoreProducts _currentStoreProducts =  null;
	private Leaderboard _currentLeaderboard = null;
	private ConfigurationData _configuration;
	private SessionLogin _session;
	private Gifts _currentGifts = null;
	private Ads _ads = null;
	private PushNotificationStatus _pushStatus = null;
	private float? _gameSyncInterval = null;

	private bool _isFirstMoveInGame = false;
	private bool? _isNowAtLobby = null;

	//**** Level manager ****
	public Popup_Level levelUpPopup {
		// Reading this property consumes the popup: a second read returns null until another
		// Popup_Level arrives.
		get{ Popup_Level pop = _levelUpPopup; _levelUpPopup = null; return pop; }
	}
	private Popup_Level _levelUpPopup = null;
	private int? currentOpponentID = null;

	//***** UserID Handling ****

	string existingUserID = "";
	
	/// <summary>
	/// Sets the existing user ID.
	/// </summary>
	private void SetExistingUserID()
	{
		// The user ID is persisted in PlayerPrefs under the PlayerPreferences.UserID key name, so
		// it survives restarts.
		string userIDkey = PlayerPreferences.UserID.ToString ();
		if(string.IsNullOrEmpty(existingUserID))
		{
			existingUserID = PlayerPrefs.GetString(userIDkey, string.Empty);
		}
		
		// While forceNewUserIDcreation is set, every call overwrites the stored ID with the device
		// identifier and saves PlayerPrefs again.
		if(string.IsNullOrEmpty(existingUserID) || forceNewUserIDcreation)
		{
			if(forceNewUserIDcreation){

				ULogger.Warning().Invoke("forceNewUserIDcreation is ON!");
			}
			existingUserID = SystemInfo.deviceUniqueIdentifier;
			PlayerPrefs.SetString(userIDkey, existingUserID);
			PlayerPrefs.Save();
		}
	}

	int currentPlayerID = 0;

	//**** Player counters ****
	private Dictionary<int, bool> winningHands = null;
	private PlayerCounters playerCounters;

	//*** Persistent values ***
	IDictionary _currentData = null;
	public IDictionary CurrentData {
			get{ return _currentData; }
			set{ _currentData = value; }
	}

	// Constructor
    private APIData()
	{
		// The instance is assigned here as well, so a constructor call made through ResetAPI also
		// becomes the shared instance.
		instance = this;
		_gameMessagesQueue = new MessageQueue ();
		_popupMessagesQueue = new PopupQueue ();
		_infoMessagesQueue = new InfoQueue ();
		// The level-up popup is captured by this instance's own handler, so HasLeveledUp works
		// even when no other listener is attached.
		onPopupReceived += HandlePopupReceived;
		playerCounters = new PlayerCounters (this);
	}

	#region API DATA HANDLING & PARSING
	//**** Get/Set accessors ****

	/// <summary>
	/// Gets or sets the configuration.
	/// </summary>
	/// <value>The configuration.</value>
	public ConfigurationData configuration{
		get{return _configuration;}
		set{
			// Null values are ignored, so the configuration cannot be cleared once it has been
			// set.
			if(value == null)
				return;
			_configuration = value;
			NotifyDataWasSet(APIUpdateReceived.Configuration);
		}
	}
	/// <summary>
	/// Gets or sets the session.
	/// </summary>
	/// <value>The session.</value>
	public SessionLogin session{
		get{return _session;}
		private set{
			if(value == null)
				return;
			// Listeners are told about the session before any embedded game messages are parsed.
			// The ads data is then taken from the new session.
			_session =  value;
			_session.PrintAllProperties ();
			NotifyDataWasSet(APIUpdateReceived.Session);
			if(_session.game != null)
				ParseGameData(_session.game);
			AdsData = session.ads;
		}
	}

	/// <summary>
	/// Gets the current player.
	/// </summary>
	/// <value>The current player.</value>
	public Player CurrentPlayer {
		get{ return ServiceClientMessage.currentLocalPlayer; }
	}
	/// <summary>
	/// Gets the game messages.
	/// </summary>
	/// <value>The game messages.</value>
	public MessageQueue gameMessages{
		get{ return _gameMessagesQueue; } 
	}

	/// <summary>
	/// Gets the popups.
	/// </summary>
	/// <value>The popups.</value>
	public PopupQueue popupMessages{
		get{ return _popupMessagesQueue; }
	}

	/// <summary>
	/// Gets the info messages.
	/// </summary>
	/// <value>The info messages.</value>
	public InfoQueue infoMessages{
		get{ return _infoMessagesQueue; } 
	}

	public BuildDefinitions BuildDefs
    {
        get { return _buildDefs; }
    }

	public ApiAction apiAction {
			get{ return _currentAction; }
			set{this._currentAction = value;}
	}

	public float? GameSyncInterval {
		get{ return _gameSyncInterval; }
		set{ _gameSyncInterval = value; }
	}
	
	/// <summary>
	/// Gets the user ID.
	/// </summary>
	/// <value>The user ID.</value>
	public string UserID{
		get{
			SetExistingUserID();
			return existingUserID;
		}
	}

	/// <summary>
	/// Gets the pubnub subscriber key.
	/// </summary>
	/// <value>The config pubnub sub_key.</value>
	public string PubnubSubscriberKey{
		get{ 
			string pubnubSubscriberKey = string.Empty;
			// The configuration's subscriber key wins. The session key is used only when the
			// configuration gives none or an empty one.
			if(configuration != null && configuration.pubnub != null)
			{
				pubnubSubscriberKey = configuration.pubnub.sub_key;
			}

			if(string.IsNullOrEmpty(pubnubSubscriberKey) && session != null)
			{
				pubnubSubscriberKey = session.pubnub_sub_key;
			}

			return pubnubSubscriberKey;
		}
	}

	public string PubnubChannel{
		
		get{ 
			return session != null ? session.pubnub_channel : string.Empty;
		}
	}

	public string CampaignID {
		get {
			return _campaignID;
		}
		set {
			_campaignID = value;
		}
	}

	public string QueryParams{
		// Produces "campaign_id=" followed by the ID, or an empty string when no campaign is set.
		get{ return !string.IsNullOrEmpty(_campaignID) ? "campaign_id="+_campaignID : string.Empty;}
	}

	public string ClientToken{
		get{ return session != null ? session.client_token : string.Empty; }
	}
	
	public int? PlayerID{
		get{ return session != null ? (int?)session.player_id : (int?)null; }
	}

	public int? ConnectionCount{
		get{
			return session != null ? (int?)session.connect_no : (int?)null;
		}
	}

	public string ClientID{
		get{ return session != null ? session.client_id : string.Empty; }
	}

	/// <summary>
	/// This clears the cached gifts and products, which fires their data-set notifications, and
	/// blanks the client ID so that disconnect matching no longer sees the old ID.
	/// </summary>
	public void ClearClientSession(){
		CurrentGifts = null;
		CurrentStoreProducts = null;
		if(session != null)
			session.client_id = string.Empty;
	}
	
	public string CurrentTableName{
		get{ return (currentTable != null) ? currentTable.name : string.Empty;}

	}

	public string CurrentTableStakes{
		get{ return (currentTable != null) ? currentTable.minimum_chips.ToString() : "0";}
	}

	/// <summary>
	/// Gets the table number. ie which table some player's are playing at
	/// </summary>
	/// <value>The table number.</value>
	public int CurrentTableNumber{
		// The selected lobby table takes priority over the board of the running game. The property
		// returns -1 when neither is known.
		get{ 
            if (currentTable != null)
            {
                return currentTable.table_no;
            }
            else if (CurrentBoard != null)
            {
                return CurrentBoard.table_no;
            }
            return -1;
        }

	}

	public string CurrentTableAssetBundleName{
		get{
            if (currentTable != null)
            {
                return currentTable.asset_id;
            }
            else if (CurrentBoard != null)
            {
                return CurrentBoard.table_asset_id;
            }
            return null;
        }
	}

	private TableNG currentTable = null;
	/// <summary>
	/// Gets the current table.
	/// </summary>
	/// <value>The current table.</value>
	public TableNG CurrentTable{
		get{ return this.currentTable; }
		set{ currentTable = value; }
	}

	public int CurrentOpponentID{
		get{ return currentOpponentID.HasValue ? currentOpponentID.Value : -1; }
	}
	
	/// <summary>
	/// Gets the current game state.
	/// </summary>
	/// <value>The current game state.</value>
	public GameBoardMessage CurrentGameState{
		get{ return _currentGameState; }
	}
	
	public GameBoardMessage CurrentGameOn {
			get{return _currentGameOn;}
			private set {
				// This must be computed from the previous value before it is overwritten: a move
				// is first when there was no game before or the previous game was not in the
				// "game_on" state.
				_isFirstMoveInGame = _currentGameOn == null || string.Compare(_currentGameOn.state, "game_on") != 0;
				_currentGameOn = value;
				if(_currentGameOn != null)
				{
					if(_currentGameOn.sync_interval != null)
					{
						// The opponent ID is updated only for messages that carry a sync interval.
						// Otherwise the ID from an earlier game is kept.
						currentOpponentID = _currentGameOn.opponent.id;
					}
				}
				// Winning hands belong to a finished game, so they are dropped whenever a new
				// game-on state arrives.
				winningHands = null;
				this._currentGameState = _currentGameOn;
			}
	}
	
	public State_GameFinished EndGameState {
			get{ 
				//*** Set Game on state to null if it's done. ***
				_currentGameOn = null;
				return _endGameState;

			}
			private set {
				_endGameState = value;
				_currentGameState = _endGameState;
				if(value != null)
				{
					// Each winning_stacks entry is a hand index that must lie between 0 and
					// HANDS_PER_PLAYER - 1. Any other value throws IndexOutOfRangeException. A
					// null winning_stacks leaves the dictionary empty rather than null.
					winningHands = new Dictionary<int, bool>(HANDS_PER_PLAYER);
					if(_endGameState.winning_stacks != null)
					{ 
						bool[] hands = new bool[HANDS_PER_PLAYER];
						
						for (int i = 0; i < _endGameState.winning_stacks.Length; i++) {
							hands[_endGameState.winning_stacks[i]] = true;
						}
						for (int j = 0; j < hands.Length; j++) {
							winningHands.Add(j, hands[j]);
						}
					}
				}
				
			}
	}
	
	public State_Wait CurrentWaitState {
			get{ return _currentWaitState; }
	}
	
	/// <summary>
	/// Gets the current betting.
	/// </summary>
	/// <value>The current betting.</value>
	public Betting CurrentBetting {
			get{ return _currentBetting; }
	}
	
	/// <summary>
	/// Gets the previous betting and destroys the old one.
	/// </summary>
	/// <value>The extract previous betting.</value>
	public Betting ExtractPreviousBetting {
			// Reading this property consumes the value, so only the first caller after a state
			// change receives the previous betting.
			get{ 
				Betting previousBetting = _previousBetting;
				_previousBetting = null;
				return previousBetting;
			}
	}

	public StoreProducts CurrentStoreProducts {
			get{ return _currentStoreProducts; }
			set{ _currentStoreProducts = value;
				NotifyDataWasSet(APIUpdateReceived.StoreProducts);}
	}

	public Leaderboard CurrentLeaderboard {
			get{ return _currentLeaderboard; }
			set{ 
				if(value == null)
					return;
				// The winner is tracked only for the "yesterday" board. The first player at
				// position 1 is stored; if none is found, the earlier winner stays.
				if(ApiAction.LastLeaderboardRequested == "yesterday")
				{
					for (int i = 0; i < value.players.Length; i++) {
						if(value.players[i].position == 1)
						{
							lastWinner = value.players[i];
							break;
						}
					}
				}
				_currentLeaderboard = value; 
				NotifyDataWasSet(APIUpdateReceived.LeaderboardPage);
			}
	}

	public Gifts CurrentGifts {
			get{ return _currentGifts; }
			set{ _currentGifts = value; 
				NotifyDataWasSet(APIUpdateReceived.Gifts);
			}
	}

	public PushNotificationStatus PushStatus {
			get{ return _pushStatus; }
			set{ _pushStatus = value; 
				NotifyDataWasSet(APIUpdateReceived.NotificationChange);}
	}
	
	public int CurrentStep_No {
		get
        {
            // The game-on board takes precedence: a finished game clears it, and a new game-on
            // state (e.g. a rematch) arrives after the finished one. The property returns -1 when
            // neither state exists.
            if(_currentGameOn != null)
            {
                return _currentGameOn.board.step_no;
            }
            else if(_endGameState != null)
            {
                return _endGameState.board.step_no;
            }
            ULogger.Error().Invoke("Asked for step_no, but no game states are set in the ApiData!");
            return -1; //anti pattern, better to fail hard here.
        }
	}
	
	private LeaderboardPlayer lastWinner;
	public LeaderboardPlayer LastWinner {
			get{ return lastWinner;}
	}
	
	public Dictionary<int, bool> WinningHands {
			get{ return winningHands; }
	}

	public MatchResult Match {
		get {
			MatchResult res = new MatchResult();
			if(_endGameState != null && _endGameState.winning_stacks != null)
			{
				// Player points equal the number of winning stacks, and the opponent gets the rest
				// of HANDS_PER_PLAYER. For example, stacks {0,2,3} give 3 to the player and 2 to
				// the opponent.
				res.playerPoints = _endGameState.winning_stacks.Length;
				res.opponentPoints = HANDS_PER_PLAYER - res.playerPoints;
				if(CurrentBetting != null)
				{
					switch(CurrentBetting.last_action)
					{
						case "fold":
						case "folded":
							ULogger.Info().Invoke("CurrentBetting.last_action = " + CurrentBetting.last_action);
							break;
						default:
							break;
					}
				}
			}
			else{
				res.playerPoints = res.opponentPoints =  0;
			}
			
			if(_endGameState != null)
			{
				// When no end-game state exists, match keeps the enum's default value.
				res.match = _endGameState.is_winner ? EndGameResult.PlayerWon : EndGameResult.OpponentWon;
			}
			return res;
		}
	}
	
	public bool OpponentWantsRematch {
		get {
			if(_endGameState != null && _endGameState.suggested_rematch_ratio != null)
				return true;
			
			//*** Fallback. In case thus current GameBoard message is not updatet with suggested_rematch_ratio re-try one of the previous messages ***
			var lastMessage = GetLatestUpdate(APIUpdateReceived.GameFinished) as State_GameFinished;
			return lastMessage != null && lastMessage.suggested_rematch_ratio != null;
		}
	}
	
	public int OpponentRematchSuggestion {
		get {
			if(_endGameState != null && _endGameState.suggested_rematch_ratio != null)
				return _endGameState.suggested_rematch_ratio.Value;
			
			//*** Fallback. In case thus current GameBoard message is not updatet with suggested_rematch_ratio re-try one of the previous messages ***
			var lastMessage = GetLatestUpdate(APIUpdateReceived.GameFinished) as State_GameFinished;
			if(lastMessage != null && lastMessage.suggested_rematch_ratio != null)
				return lastMessage.suggested_rematch_ratio.Value;
			
			return 0;
		}
	}
	
	public bool OpponentPresent {
		get {
			return _endGameState != null && _endGameState.opponent_present;
		}
	}

	/// <summary>
	/// Gets the rematch ratios available.
	/// </summary>
	/// <value>The rematch ratios available.</value>
	public Dictionary<int, RematchData> RematchRatiosAvailable{
		get{ return _endGameState != null ? _endGameState.rematch_ratios : null; }
	}

	/// <summary>
	/// Determines whether this instance is first move in game.
	/// </summary>
	/// <returns><c>true</c> if this instance is first move in game; otherwise, <c>false</c>.</returns>
	public bool IsFirstMoveInGame{
		get { return _isFirstMoveInGame; }
	}

	/// <summary>
	/// Determines whether this instance has leveled up.
	/// </summary>
	/// <returns><c>true</c> if this instance has leveled up; otherwise, <c>false</c>.</returns>
	public bool HasLeveledUp{
		// A pending level-up popup is reported only while away from the lobby. Checking it does
		// not consume the popup.
		get { return _levelUpPopup != null && !IsNowAtLobby; }
	}

	/// <summary>
	/// Gets or sets the ads data.
	/// </summary>
	/// <value>The ads data.</value>
	public Ads AdsData {
		get {
			return _ads;
		}
		set {
			_ads = value;
		}
	}

	/// <summary>
	/// Determines whether this instance is now at lobby.
	/// </summary>
	/// <returns><c>true</c> if this instance is now at lobby; otherwise, <c>false</c>.</returns>
	public bool IsNowAtLobby {
		// Before any state message has been handled, the client counts as being at the lobby.
		get{ return !_isNowAtLobby.HasValue || _isNowAtLobby.Value; }
	}

	
	public State_Lobby CurrentLobbyState {
		get{ return _currentLobbyState; }
		private set{
			_currentLobbyState = value;
			// A lobby for a different player ID replaces the counters, so per-player counts start
			// again for that player.
			if(_currentLobbyState != null && _currentLobbyState.player.id != currentPlayerID)
			{
				currentPlayerID = _currentLobbyState.player.id;
				playerCounters = new PlayerCounters(this);
			}
		}
	}


	/// <summary>
	/// This module asumes that it's at lobby!!
	/// Gets the highest stake among the unlocked, enabled tables that have an asset.
	/// </summary>
	/// <value>The highest available stake.</value>
	public int TotalMaxBet {
		get {
			var tables = TableList;
			if(tables == null || tables.Length < 1)
				return 0;

			int maxBet = 0;
			for (int i = 0; i < tables.Length; i++) {
				// Only unlocked, enabled tables with an asset ID count. The result is 0 when the
				// list is null or empty.
				if(!tables[i].locked && tables[i].enabled  && tables[i].stake > maxBet && !string.IsNullOrEmpty(tables[i].asset_id))
					maxBet = tables[i].stake;
			}

			return maxBet;
		}
	}


	
	/// <summary>
	/// Gets the step_no.
	/// </summary>
	/// <value>The step_no.</value>
	public int? StepNo{
		get {
			if(CurrentBoard == null) return null;
			return CurrentBoard.step_no;
		}
	}
	
	/// <summary>
	/// Gets the current board.
	/// </summary>
	/// <value>The current board.</value>
	public Board CurrentBoard {
		get {
			if(_currentGameState != null)
				return _currentGameState.board;
			return null;
		}
	}
	
	/// <summary>
	/// Gets the table list.
	/// </summary>
	/// <value>The table list.</value>
	public TableNG[] TableList {
		get {
			return (_currentLobbyState == null || _currentLobbyState.tables == null) ? 
							null : _currentLobbyState.tables.ng;
		}
	}
	
	/// <summary>
	/// Gets the valid moves.
	/// </summary>
	/// <value>The valid moves.</value>
	public int[] validMoves{
		get { return (CurrentGameOn != null && CurrentGameOn.board != null ) ? CurrentGameOn.board.valid_moves : null; }
	}

	/// <summary>
	/// Gets the games played by current player.
	/// </summary>
	/// <value>The games played by current player.</value>
	public int GamesPlayedByCurrentPlayer{
		get{ return playerCounters.GamesStartedByCurrentPlayer; }
	}

	/// <summary>
	/// Gets the levels reached by current player.
	/// </summary>
	/// <value>The levels reached by current player.</value>
	public int LevelsReachedByCurrentPlayer{
		get{ return playerCounters.LevelsReachedByCurrentPlayer; }
	}

	/// <summary>
	/// Gets a value indicating whether a player was out of chips. This indicates a the player
	/// has clicked the OOC popup.
	/// </summary>
	/// <value><c>true</c> if the player was out of chips; otherwise, <c>false</c>.</value>
	public bool WasPlayerOutOfChips{
		get{ return playerCounters.IsOutOfChips; }
	}

	/// <summary>
	/// Sets the state message data.
	/// This function consumes the messages and
	/// sets the current game state.
	/// </summary>
	/// <param name="message">Message.</param>
	public void SetStateMessageData(StateMessage message)
	{
		var stateMessageType = message.GetType ();
		// The current betting is moved to previous before anything else, including the early
		// return for messages rejected while waiting for the lobby. A rejected message still
		// shifts the betting and the sync interval.
		_previousBetting = _currentBetting;
		_currentBetting = null;
		
		if (message.sync_interval != null) {
			_gameSyncInterval = message.sync_interval.Value;
		} else {
			_gameSyncInterval = null;
		}
		
		//*** States ***
		if(waitingForLobby && stateMessageType != typeof(State_Lobby))
		{
			ULogger.Error().Invoke("May not handle a state other then lobby while waiting for it.");
			return;
		}
		
		if(stateMessageType == typeof(State_GameOn)) {
			var gameOn =  message as State_GameOn;
			// The CurrentGameOn setter must run before the betting is read so that its first-move
			// flag and opponent ID are updated.
			CurrentGameOn = gameOn;
			_isNowAtLobby = false;
			_currentBetting = gameOn.bets;
			NotifyDataWasSet(APIUpdateReceived.GameOn);

		} else if(stateMessageType == typeof(State_GameFinished)) {
			// Reading EndGameState here goes through its getter, which also clears the game-on
			// state.
			EndGameState = message as State_GameFinished;
			_isNowAtLobby = false;
			_currentBetting = EndGameState.bets;
			NotifyDataWasSet(APIUpdateReceived.GameFinished);

		} else if(stateMessageType == typeof(State_Lobby)) {
			CurrentLobbyState = message as State_Lobby;
			_isNowAtLobby = true;
			// Clearing this flag unblocks non-lobby states for later messages.
			waitingForLobby = false;
			NotifyDataWasSet(APIUpdateReceived.Lobby);

		} else if(stateMessageType == typeof(State_Wait)) {
			_currentWaitState = message as State_Wait;
			NotifyDataWasSet(APIUpdateReceived.Wait);

		} else if(stateMessageType == typeof(State_WaitCancelled)) {
			var waitCancelled = message as State_WaitCancelled;

		} else {
			ULogger.Warning().Invoke("No state message data is set for message type: '" + stateMessageType + "'");
		}
	}

	private void SerializeToJsonAndNotifyIfApplicable(Type messageType, StateMessage message)
	{
		string json = string.Empty;
		if(messageType == typeof(State_GameOn)) {
			var gameOn =  message as State_GameOn;
			json = JsonConvert.SerializeObject(gameOn);
		} else if(messageType == typeof(State_GameFinished)) {
			var gameFinished = message as State_GameFinished;
			json = JsonConvert.SerializeObject(gameFinished);
		} else if(messageType == typeof(State_Lobby)) {
			var lobby = message as State_Lobby;
			json = JsonConvert.SerializeObject(lobby);
		} else if(messageType == typeof(State_Wait)) {
			var wait = message as State_Wait;
			json = JsonConvert.SerializeObject(wait);
		} else if(messageType == typeof(State_WaitCancelled)) {
			var waitCancelled = message as State_WaitCancelled;
			json = JsonConvert.SerializeObject(waitCancelled);
		} else {
			ULogger.Warning().Invoke ("Does not handle" + messageType);
		}

		if (!string.IsNullOrEmpty(json)) {
			ExternalInterface.OnStateChange (json);
		}
	}

	public bool GetLatestActiveOffer(out Offer offer)
	{

		offer = null;
		if (CurrentLobbyState == null )
			return false;

		bool outcome = false;

		offer = CurrentLobbyState.offer;

		if (offer != null) {
			if(offer.expires_at.HasValue){
				// Expiry is compared with local time. An offer without an expiry date is treated
				// as inactive and returned as null.
				if(offer.expires_at.Value > DateTime.Now){
					outcome = true;
				}else{
					offer = null;
				}
			}else{
				offer =null;
			}
		}
		return outcome;
	}

	public Package GetLatestOfferAsPackage()
	{
		Package package = null;
		Offer offer = null;
		if(this.GetLatestActiveOffer(out offer) )
		{
			package = new Package();
			package.offer = offer;
			package.chips = offer.chips;
			package.product_id = offer.product_id;
			package.hd_product_id = offer.hd_product_id;
			package.reference_price_usd = (float)offer.price_usd;
		}

		return package;
	}


	//*********** API Interface ****************
	/// <summary>
	/// Levels up flow done.
	/// </summary>
	public void LevelUpFlowDone()
	{
		NotifyUpdateReceived(APIUpdateReceived.LevelupFlowDone);
	}
	/// <summary>
	/// Increases the game count each time a new game begins.
	/// </summary>
	public void IncreaseGameCount()
	{
		playerCounters.IncreaseGamePlayed ();
	}
	/// <summary>
	/// Increases the levels reached each time a player achieves a new level.
	/// </summary>
	public void IncreaseLevelsReached()
	{
		playerCounters.IncreaseLevelReached ();
	}
	/// <summary>
	/// Sets a flag indicating that the played was out of chips (has clicked the OOC popup).
	/// </summary>
	public void PlayerIsOutOfChips()
	{
		playerCounters.PlayerIsOutOfChips ();
	}

	
	/// <summary>
	/// Parses the session login.
	/// </summary>
	/// <param name="login">Session login.</param>
	public void ParseSessionLogin(SessionLogin login) {
		session = login;
	}

	/// <summary>
	/// Tutorials is on.
	/// </summary>
	public void TutorialIsOn()
	{
		NotifyUpdateReceived(APIUpdateReceived.TutorialOn);
	}

	/// <summary>
	/// Informs on response received.
	/// </summary>
	/// <param name="responseType">Response type.</param>
	public void InformOnResponseReceived(NetworkRequest responseType)
	{
		if(onResponseWasReceived != null)
			onResponseWasReceived(responseType);
	}

	/// <summary>
	/// Parses the game data.
	/// Deserializes the server message
	/// </summary>
	/// <param name="gameData">Game data.</param>
	public void ParseGameData(Game gameData)
	{
		gameData.PrintClientMessagesTypes();

		ServiceClientMessage[] stateMessages = gameData.data;

		// The keep-alive timer is reset only for a positive interval.
		if(gameData.keepalive != null && gameData.keepalive.Value > 0 && onKeepAliveReset != null)
			onKeepAliveReset(gameData.keepalive.Value);

		//*** If not messages had been send just leave the function. There is no more work for this funciton. ***
		if (stateMessages == null) {
			return;
		}

		// GOTCHA: Can't use OfType<T> here. OfType depends on object type in order to determine which objects match. 
		// The object type in this case is the same: ServiceClientMessage. Hence no way to do compare with specific 
		// message type, or to be more precise :  message.GetType()
		foreach (var stateMsg in stateMessages) {
			//*** State messages ***
			var clientMessage = stateMsg as StateMessage;
			if(clientMessage != null)
			{
				var messageType = clientMessage.GetType();
				ULogger.Info().Invoke ("Received client message of type: " + messageType);
				
				// The latest message of each type is recorded before the queue decides, so rematch
				// fallbacks see it even when Enqueue rejects it.
				KeepLatestStateMessage(messageType, clientMessage);
				bool shouldParseData = _gameMessagesQueue.Enqueue(clientMessage);
				// When Enqueue returns false, the message gets no update notification and no timer
				// reset.
				if(!shouldParseData)
					continue;
				
				if(messageType == typeof(State_GameOn))
				{
					if(onGameStateRefreshReset != null)
						onGameStateRefreshReset(GameTimers.PeriodicalStateCheckDuration);
					NotifyUpdateReceived(APIUpdateReceived.GameOn);
				}else if(messageType == typeof(State_GameFinished))
				{
					if(onGameStateRefreshReset != null)
						onGameStateRefreshReset(GameTimers.PeriodicalStateCheckDuration);
					NotifyUpdateReceived(APIUpdateReceived.GameFinished);
				}else if(messageType == typeof(State_Wait))
				{
					NotifyUpdateReceived(APIUpdateReceived.Wait);
				}else if(messageType == typeof(State_WaitCancelled))
				{
					NotifyUpdateReceived(APIUpdateReceived.WaitCancelled);
				}else if(messageType == typeof(State_Lobby))
				{
					NotifyUpdateReceived(APIUpdateReceived.Lobby);
					if(onGameStateRefreshReset != null)
						onGameStateRefreshReset(0);
				}
				continue;
			}
			var popupMessage = stateMsg as PopupMessage;
			if(popupMessage != null) {
				ULogger.Info().Invoke ("----- Popup message -----");
				_popupMessagesQueue.Enqueue(popupMessage);
				NotifyPopupReceived(popupMessage);
				continue;
			}

			var infoMessage = stateMsg as InfoMessage;
			if(infoMessage != null) {
				ULogger.Info().Invoke ("----- Info message -----");
				_infoMessagesQueue.Enqueue(infoMessage);
				continue;
			}
		}
	}

	#region Get/Set latest messages
	/// <summary>
	/// Gets the latest message of given type.
	/// </summary>
	/// <param name="updateType">Update type.</param>
	private StateMessage GetLatestUpdate(APIUpdateReceived updateType)
	{
		StateMessage result = null;
		if(latestMessageState.TryGetValue(updateType, out result)) {
			return result;
		}
		return null;
	}
	/// <summary>
	/// Keeps the latest state message.
	/// </summary>
	/// <param name="stateMessageType">State message type.</param>
	/// <param name="stateMessage">State message.</param>
	private void KeepLatestStateMessage(Type stateMessageType, StateMessage stateMessage)
	{
		if(stateMessageType == typeof(State_GameOn))
		{
			SaveLatestStateMessage(APIUpdateReceived.GameOn, stateMessage);
		}else if(stateMessageType == typeof(State_GameFinished))
		{
			SaveLatestStateMessage(APIUpdateReceived.GameFinished, stateMessage);
			
		}else if(stateMessageType == typeof(State_Wait))
		{
			SaveLatestStateMessage(APIUpdateReceived.Wait, stateMessage);
		}else if(stateMessageType == typeof(State_WaitCancelled))
		{
			SaveLatestStateMessage(APIUpdateReceived.WaitCancelled, stateMessage);
		}else if(stateMessageType == typeof(State_Lobby))
		{
			SaveLatestStateMessage(APIUpdateReceived.Lobby, stateMessage);
		}
	}
	/// <summary>
	/// This holds one message per update type. A newer message replaces the older one.
	/// </summary>
	Dictionary<APIUpdateReceived, StateMessage> latestMessageState = new Dictionary<APIUpdateReceived, StateMessage>();
	/// <summary>
	/// Saves the latest state message.
	/// </summary>
	/// <param name="updateType">Update type.</param>
	/// <param name="stateMessage">State message.</param>
	private void SaveLatestStateMessage(APIUpdateReceived updateType, StateMessage stateMessage)
	{
		if(!latestMessageState.ContainsKey(updateType))
		{
			latestMessageState.Add(updateType, stateMessage);
		}else
		{
			latestMessageState[updateType] = stateMessage;
		}
	}
	#endregion



	#region Event notifiers
	/// <summary>
	/// Notifies the update received.
	/// </summary>
	/// <param name="updateType">Update type.</param>
	private void NotifyUpdateReceived(APIUpdateReceived updateType)
	{
		if(onUpdateReceived != null)
			onUpdateReceived(updateType);
	}
	/// <summary>
	/// Notifies the data was set.
	/// </summary>
	/// <param name="updateType">Update type.</param>
	private void NotifyDataWasSet(APIUpdateReceived updateType)
	{

		if(onDataWasSet != null)
			onDataWasSet(updateType);
	}

	/// <summary>
	/// Notifies the popup received.
	/// </summary>
	/// <param name="popupMessage">Popup message.</param>
	private void NotifyPopupReceived(PopupMessage popupMessage)
	{
		if(onPopupReceived != null)
			onPopupReceived(popupMessage);
	}
	#endregion
	
	#region Event handlers
	/// <summary>
	/// Handles the popup received.
	/// </summary>
	/// <param name="popupMessage">Popup message.</param>
	private void HandlePopupReceived(PopupMessage popupMessage)
	{
		var popupType = popupMessage.GetType();
		if(popupType == typeof(Popup_Level))
		{
			_levelUpPopup = popupMessage as Popup_Level;
		}
	}
	#endregion
	#endregion

	public class MatchResult {
		public EndGameResult match;
		public int playerPoints;
		public int opponentPoints;
	}
	
	public enum EndGameResult {
		PlayerWon,
		OpponentLeft = 0,
		OpponentWon = 1
	}
}
