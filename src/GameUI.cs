/*
 * Drives the two-seat game table view from the shared APIData state. UpdateRoundData is the
 * per-round entry point: it refreshes names, avatars, levels and the betting UI, then starts
 * counter tweens and chip-flight animations after a delay chosen by round phase. The counter
 * coroutines compute seat and pot deltas into shared fields, which ChipsAnimation later reads to
 * pick the direction and size of chip prefabs. Setting TimeLeftToCurrentMove restarts the
 * turn-timer coroutines. Seat chip totals live in static fields, so a later instance starts from
 * them until a game is left.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using Gamecore;

[DisallowMultipleComponent]
public class GameUI : MonoBehaviour
{
	/// <summary>
	/// Each direction is paired with its reverse under the opposite sign; the values are only used
	/// as switch cases in PlayChipAnimation.
	/// </summary>
	private enum GameChipAnimationType
	{
		PlayerToPot = 1,
		PotToPlayer = -1,
		OpponentToPot = 2,
		PotToOpponent = -2
	}

	private const int LOCAL_PLAYER_ID = 1;
	private const int OPPONENT_ID = 0;

	private const float KEEP_DEALER_CHAT_ON_TIME = 7f;
	private const float SHOWDOWN_DURATION = 6f;
	private const float MATCH_START_DURATION = 4f;
	private const float REMATCH_START_DURATION = 0f;

	public PlayerUI[] playersUI;
	public BettingObjects betting;

	public TextMeshProUGUI tableChipsCounter;

	public TipDialog tipDialog;

	protected NetworkManager networkManager = null;
	private APIData apiData = null;

	private float timeLeftToCurrentMove = 0;
	private Image previousProgressFilled = null;

	private GraphicRaycaster gfxRaycaster;

	private bool objectIsDone = false;
	private bool? wasLastBetYours = null;

	/// <summary>
	/// Static so the next table instance shows the last totals in Awake and tweens from there
	/// instead of from zero.
	/// </summary>
	private static int previousLocalPlayerChips = 0;
	private static int previousOpponentChips = 0;
	/// <summary>
	/// Deltas written by the counter coroutines (or overridden at a new game) and read by
	/// ChipsAnimation; negative means the seat paid into the pot.
	/// </summary>
	private int currentPotChange = 0;
	private int currentPlayerPotChange = 0;
	private int currentOpponentPotChange = 0;

	public bool IsGameDone
	{
		get { return objectIsDone; }
	}

	public float TimeLeftToCurrentMove
	{
		// Both timer coroutines restart on each set: the previous bar is refilled and faded while
		// the current seat's bar starts draining from the new time.
		set{ 
			timeLeftToCurrentMove = value;

			StopCoroutine("ResetOtherPlayerProgress");
			StartCoroutine("ResetOtherPlayerProgress");

			StopCoroutine("UpdatePlayerProgress");
			StartCoroutine("UpdatePlayerProgress");
		}
	}

	#region Properties
	protected int PotChips
	{
		// The first read lazily sets the pot to zero and writes "0" to the counter, so the label
		// never shows an empty value.
		get { 
			if (_potChips == null) {
				_potChips = 0;
				tableChipsCounter.text = "0";
			}

			return _potChips.Value;
		}
		// N0 adds group separators for the current culture, e.g. 12500 shows as "12,500" in
		// English.
		set{ 
			_potChips = value;
			tableChipsCounter.font = FontManager.MainTMPFont;
			tableChipsCounter.text = value.ToString("N0");
		}
	}

	private int? _potChips = null;
	#endregion

	#region Game stuff

	void Awake()
	{
		networkManager = NetworkManager.GetInstance();
		apiData = APIData.GetInstance();
		gfxRaycaster = GetComponent<GraphicRaycaster>();
		
		// All seats are zeroed first, then both known seats take the carried-over static totals.
		for (int i=0; i < playersUI.Length; i++) {
			playersUI[i].name.font = FontManager.MainFont;
			playersUI[i].ChipsCount = 0;
		} 
		
		PotChips = 0;

		playersUI[LOCAL_PLAYER_ID].ChipsCount = previousLocalPlayerChips;
		playersUI[OPPONENT_ID].ChipsCount = previousOpponentChips;

		// Subclass hook, run after the counters and pot are initialised.
		OnAwake ();
	}

	protected virtual void OnAwake(){}

	public void ShowTip(int step){
		if (tipDialog == null)
			return;

		tipDialog.tipText.font = FontManager.MainTMPFont;
		tipDialog.ShowStep (step);
	}

	public void HideTips(){
		if (tipDialog == null)
			return;
		
		tipDialog.Hide ();
	}

	public void GameDone (bool isLeavingGame)
	{
		objectIsDone = true;

		Destroy (gameObject);

		// Leaving resets the carried totals; finishing without leaving keeps them for the next
		// table's starting counters.
		if (isLeavingGame) {
			previousLocalPlayerChips = 0;
			previousOpponentChips = 0;
		}
	}

	public void UpdatePlayersName()
	{
		if (apiData.CurrentGameState == null)
			return;

		playersUI [OPPONENT_ID].name.text = apiData.CurrentGameState.opponent.first_name;

		// Only a logged-in player has the server name shown; otherwise the localized Player_Local
		// label is used.
		if (SocialConnection.IsLoggedIn())
			playersUI [LOCAL_PLAYER_ID].name.text = apiData.CurrentGameState.player.first_name;
		else
			playersUI [LOCAL_PLAYER_ID].name.text = I2.Loc.ScriptLocalization.Get("Player_Local"); 
	}

	public void UpdateRoundData()
	{
		bool isGameFinished = false;
		bool isPotChanging = false;
		float delayChipsAnim = 0f;

		bool    isANewGame  = UpdateOnGameStart();
		        UpdatePlayersAvatars();
		        UpdatePlayersName();
		        UpdatePlayersLevel();

		if (apiData.CurrentBetting != null) {
			// Table input is enabled only while a betting round exists.
			gfxRaycaster.enabled = true;

			bool isLocalPlayersTurn = (apiData.CurrentBetting.is_your_bet != null && apiData.CurrentBetting.is_your_bet.Value);

			int lastBet = (apiData.CurrentBetting.last_bet != null) ? apiData.CurrentBetting.last_bet.Value : 0;
			string lastMoveAction = apiData.CurrentBetting.last_action;
			// Names who made the last move: if it is now your turn, the opponent just acted,
			// otherwise you did.
			string playerName = (isLocalPlayersTurn == true) ? 
				apiData.CurrentGameState.opponent.first_name :
				I2.Loc.ScriptLocalization.Get("Player_Local");

			// With no turn flag from the server, the previous round's flag decides; if it was your
			// turn, the last move was yours.
			if (apiData.CurrentBetting.is_your_bet == null && wasLastBetYours != null) {
				playerName = (wasLastBetYours.Value == true) ? I2.Loc.ScriptLocalization.Get("Player_Local") :
					apiData.CurrentGameState.opponent.first_name;
			}

			if (isLocalPlayersTurn == true) {
				betting.bettingDialog.DisplayBettingOptions (apiData.CurrentBetting);
			} else {
				betting.bettingDialog.DisplayBettingMessage (apiData.CurrentGameState.opponent.first_name);
			}

			betting.dealerChat.DisplayedLastBetMove (playerName, lastMoveAction, lastBet);
			wasLastBetYours = apiData.CurrentBetting.is_your_bet;

			isPotChanging = lastBet > 0;
		} else {
			wasLastBetYours = null;
			gfxRaycaster.enabled = false;

			// Any state other than State_GameFinished hides the betting at once.
			if (apiData.CurrentGameState as State_GameFinished == null) {
				//We are in the middle of the game since there is no betting but the game isnt done
				HideBettings ();
			} else {
				//The game is done. Lets wait a bit before hiding the betting, cause we want to show
				//the showdown for a bit
				HideBettings (KEEP_DEALER_CHAT_ON_TIME);
				isGameFinished = true;
			}
		}

		// Delay before counters and chips move: 3.5 s for a fresh match, REMATCH_START_DURATION
		// for a rematch, SHOWDOWN_DURATION after a finished game, else none.
		if (isANewGame == true) {
			if (apiData.CurrentBoard.rematch_ratio == null)
				delayChipsAnim = 3.5f;
			else
				delayChipsAnim = REMATCH_START_DURATION;
		} else if (isGameFinished == true) {
			delayChipsAnim = SHOWDOWN_DURATION;
		}

		UpdatePlayersChips (delayChipsAnim);

		// Zeroing the pot before UpdatePotChips makes the pot counter tween down to zero after the
		// showdown delay.
		if (isGameFinished == true) {
			apiData.CurrentGameState.board.pot = 0;
		}

		UpdatePotChips (delayChipsAnim);
		
		// This runs after both counter coroutines have set their deltas, since a started coroutine
		// runs up to its first yield immediately. It overrides them so each seat is shown paying
		// half the pot, e.g. a pot of 200 gives -100 each, animating 100 chips from each seat to
		// the pot.
		if (isANewGame == true) {
			currentPotChange = apiData.CurrentGameState.board.pot;
			currentOpponentPotChange = currentPlayerPotChange = -(int)(currentPotChange * 0.5f);
		}

		if (isPotChanging == false) {
			// Without a bet, the animation is skipped mid-game when the board has no previous pot
			// and the pot has grown, and skipped after a finished game.
			if (isANewGame == false && Board.PreviousPot == null && currentPotChange > 0)
				return;

			if (isGameFinished == true)
				return;
		}

		AnimateChips (delayChipsAnim);
	}

	public virtual void OnBackButtonClicked()
	{
		AnalyticsLogger.AddLog (AnalyticLogMessage.Game_Lobby);
		StateProcessor.ShowLocalPopup ("Popup_ExitGame");
	}

	public void PlayAudioClip(string clipName)
	{
		AudioPlayer.MainAudio.PlayClip (clipName);
	}

	public void SoundTheAlarm()
	{
		ULogger.Error ()("TBD: SoundTheAlarm not yet implemented");
	}
	#endregion

	#region Betting UI calls related
	public void Call()
	{
		// A bet of 0 is sent for a call.
		networkManager.RequestByAction(new ApiAction (Actions.MakeBet, 0));
	}

	public void Raise()
	{
		ULogger.Info ()("Raise  " + betting.raiseScrollBar.SelectedBet);
		networkManager.RequestByAction(new ApiAction (Actions.MakeBet, betting.raiseScrollBar.SelectedBet));
	}

	public void Fold()
	{
		networkManager.Request(NetworkRequest.GameForfeit);
	}
	#endregion

	#region impl
	private void HideBettings(float waitBeforeHide = 0){
		// Betting UI is torn down only when APIData still reports a previous betting round.
		var currentBetting = apiData.ExtractPreviousBetting;
		if (currentBetting != null){
			betting.bettingDialog.StopBetting ();
			betting.dealerChat.HideChat (waitBeforeHide);
		}
	}

	private bool UpdateOnGameStart()
	{
		// A new game is detected when the board and game-on state exist but the board has no last
		// move yet.
		if (apiData.CurrentBoard == null || apiData.CurrentGameOn == null || apiData.CurrentBoard.last_move != null)
			return false;

		//This indicates a new game start
		ULogger.Info ()("New game begins!");
		AnalyticsLogger.AddLog (AnalyticLogMessage.Game_Start,
			new AnalyticData (apiData.CurrentBoard.stake, 
				(apiData.CurrentBoard.rematch_ratio == null) ? 0 : 1, 
				apiData.CurrentBoard.OpponentType(), apiData.CurrentTableName, apiData.CurrentGameOn.opponent.id ));

		return true;
	}

	private void AnimateChips(float delay)
	{
		StopCoroutine("ChipsAnimation");
		StartCoroutine("ChipsAnimation", delay);
	}

	private IEnumerator ChipsAnimation(float delay)
	{
		if (delay > 0) {
			yield return new WaitForSeconds (delay);
		}
		
		// Sign picks the direction and the magnitude the size, e.g. -300 plays PlayerToPot with
		// 300 chips; zero plays nothing.
		if (currentPlayerPotChange < 0) { //Chips given to pot
			PlayChipAnimation (GameChipAnimationType.PlayerToPot, currentPlayerPotChange * -1);
		} else if (currentPlayerPotChange > 0) {
			PlayChipAnimation (GameChipAnimationType.PotToPlayer, currentPlayerPotChange);
		}

		if (currentOpponentPotChange < 0) { //Chips given to pot
			PlayChipAnimation (GameChipAnimationType.OpponentToPot, currentOpponentPotChange * -1);
		} else if (currentOpponentPotChange > 0) {
			PlayChipAnimation (GameChipAnimationType.PotToOpponent, currentOpponentPotChange);
		}
	}

	private void UpdatePlayersAvatars()
	{
		networkManager.GetTextureFromRuntimeOrDownloadTexture (apiData.CurrentGameState.opponent.picture_url, 
			playersUI[OPPONENT_ID].avatar);

		networkManager.GetTextureFromRuntimeOrDownloadTexture (apiData.CurrentGameState.player.picture_url, 
			playersUI[LOCAL_PLAYER_ID].avatar);
	}

	private void UpdatePlayersChips(float delay = 0)
	{
		StopCoroutine("UpdateChipsAfterAWhile");
		StartCoroutine("UpdateChipsAfterAWhile", delay);
	}

	private IEnumerator UpdateChipsAfterAWhile(float delay)
	{
		float duration = 0.5f;
		float deltaT = 0;
		// Start values are the counters currently shown, end values the server totals; deltas are
		// taken before the delay so ChipsAnimation, started later, reads them.
		float playerChipsStart = playersUI[LOCAL_PLAYER_ID].ChipsCount;
		float opponentChipsStart = playersUI[OPPONENT_ID].ChipsCount;

		float playerChipsEnd = apiData.CurrentGameState.player.chips;
		float opponentChipsEnd = apiData.CurrentGameState.opponent.chips;

		currentPlayerPotChange = (int)(playerChipsEnd - playerChipsStart);
		currentOpponentPotChange = (int)(opponentChipsEnd - opponentChipsStart);

		if (delay > 0) {
			yield return new WaitForSeconds (delay);
		}

		// Mathf.Lerp clamps t to 1, so the final frame lands on the end value. For example,
		// tweening 1000 to 1500 shows 1250 at deltaT 0.25.
		while (deltaT < duration) {
			yield return null;
			deltaT += Time.deltaTime;

			if (opponentChipsStart != opponentChipsEnd) {
				playersUI [OPPONENT_ID].ChipsCount = (int)Mathf.Lerp (opponentChipsStart, opponentChipsEnd, deltaT / duration);
			}

			if (playerChipsStart != playerChipsEnd) {
				playersUI [LOCAL_PLAYER_ID].ChipsCount = (int)Mathf.Lerp (playerChipsStart, playerChipsEnd, deltaT / duration);
			}
		}

		// Stored for the next GameUI instance's Awake.
		previousLocalPlayerChips = playersUI[LOCAL_PLAYER_ID].ChipsCount;
		previousOpponentChips = playersUI[OPPONENT_ID].ChipsCount;
	}

	private void UpdatePotChips(float delay = 0)
	{
		StopCoroutine("UpdatePotAfterAWhile");

		StartCoroutine("UpdatePotAfterAWhile", delay);
	}

	private IEnumerator UpdatePotAfterAWhile(float delay)
	{
		float duration = 0.5f;
		float deltaT = 0;
		float potChipsStart = PotChips;
		float potChipsEnd = apiData.CurrentGameState.board.pot;
		
		// The pot delta is kept for the start-of-game check in UpdateRoundData.
		currentPotChange = (int)(potChipsEnd - potChipsStart);

		if (delay > 0) {
			yield return new WaitForSeconds (delay);
		}

		while (deltaT < duration) {
			yield return null;
			deltaT += Time.deltaTime;

			if (potChipsStart != potChipsEnd) {
				PotChips = (int)Mathf.Lerp (potChipsStart, potChipsEnd, deltaT / duration);
			}
		}
	}

	private void UpdatePlayersLevel()
	{
		playersUI[OPPONENT_ID].level.font = FontManager.MainTMPFont;
		playersUI[OPPONENT_ID].level.text = apiData.CurrentGameState.opponent.level.level_no.ToString ("N0");
		
		playersUI[LOCAL_PLAYER_ID].level.font = FontManager.MainTMPFont;
		playersUI[LOCAL_PLAYER_ID].level.text = apiData.CurrentGameState.player.level.level_no.ToString ("N0");
	}

	private IEnumerator UpdatePlayerProgress()
	{
		State_GameOn gameOn = apiData.CurrentGameOn as State_GameOn;
		if (gameOn == null)
			yield break;

		bool isLocalsTurn = (gameOn.is_your_action != null && gameOn.is_your_action.Value);

		// The seat is chosen by is_your_action. It is remembered so the next timer reset refills
		// and fades this bar.
		Image progressingPlayer = (isLocalsTurn == true) ? playersUI[LOCAL_PLAYER_ID].progress : playersUI[OPPONENT_ID].progress;
		float timeLeft = timeLeftToCurrentMove;
		previousProgressFilled = progressingPlayer;

		// The first move of a game waits 3 s before the bar starts draining.
		if (apiData.IsFirstMoveInGame == true) {
			yield return new WaitForSeconds (3);
		}

		float reShowTime = 1f;
		Color color = progressingPlayer.color;
		float startAlpha = color.a;
		float colorDeltaT = 0;

		while (timeLeft > 0) {
			timeLeft -= Time.deltaTime;
			colorDeltaT += Time.deltaTime;
			yield return null;
			// Fill is the remaining fraction, e.g. 5 s left of 20 gives 0.25.
			progressingPlayer.fillAmount = timeLeft / timeLeftToCurrentMove;

			// A bar faded out by an earlier reset is brought back to full alpha over reShowTime.
			if (color.a < 1) {
				color.a = Mathfx.Lerp (startAlpha, 1, colorDeltaT / reShowTime);
			}

			progressingPlayer.color = color;
		}
	}

	private IEnumerator ResetOtherPlayerProgress()
	{
		if (previousProgressFilled == null)
			yield break;

		Image progressingPlayer = previousProgressFilled;
		float progressLeft = progressingPlayer.fillAmount;
		float resetDuration = 1f;

		float deltaT = 0;

		Color color = progressingPlayer.color;
		float startAlpha = color.a;

		while (deltaT < resetDuration) {
			deltaT += Time.deltaTime;
			yield return null;
			// Over one second the bar is eased back toward full while its alpha goes to 0.
			progressingPlayer.fillAmount = Mathfx.Hermite (progressLeft, 1f, deltaT / resetDuration);
			color.a = Mathfx.Lerp(startAlpha, 0, deltaT / resetDuration);
			progressingPlayer.color = color;
		}
	}

	private void PlayChipAnimation(GameChipAnimationType chipAnimation, int chipsMoved)
	{
		GameObject usedPrefab = null;

		switch (chipAnimation) {
			case GameChipAnimationType.OpponentToPot:
				usedPrefab = PrefabsHolder.OpponentPotChipsAnimator;
				break;
			case GameChipAnimationType.PotToOpponent:
				usedPrefab = PrefabsHolder.PotToOpponentChipsAnimator;
				break;
			case GameChipAnimationType.PlayerToPot:
				usedPrefab = PrefabsHolder.PlayerPotChipsAnimator;
				break;
			case GameChipAnimationType.PotToPlayer:
				usedPrefab = PrefabsHolder.PotToPlayerChipsAnimator;
				break;
			default:
				ULogger.Error ()("Unhandled GameChipAnimationType.");
				return;
		}

		if (usedPrefab == null) {
			ULogger.Error ()("Did not find a prefab to use for the chip animation.");
			return;
		}

		var prefab = Instantiate (usedPrefab);
		int elements = 1;
		bool playBackwards = false;

		// Item count grows with the amount, e.g. 50000 chips falls below 100000 and flies 10
		// items; 500000 or more flies 20.
		if (chipsMoved < 20000) {
			elements = 5;
		} else if (chipsMoved < 100000) {
			elements = 10;
		} else if (chipsMoved < 500000) {
			elements = 15;
		} else {
			elements = 20;
		}

		ItemPathAnimator animator = prefab.GetComponentInChildren<ItemPathAnimator> ();
		animator.StartAnimationWithParams (elements, playBackwards);
	}
	#endregion
}
