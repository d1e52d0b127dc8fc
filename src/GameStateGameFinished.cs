using UnityEngine;
using System.Collections;

public class GameStateGameFinished : InGameState
{
    protected override void OnStart()
    {
        base.OnStart();
    } 

    /// <summary>
    /// Order matters: end board, then level up, then win popup. The level-up popup sits before
    /// refill popups shown from the win popup.
    /// </summary>
    protected override void AddActionsToState()
    {
        AddQueuedStateAction(SetupGamePrefabs);
        AddQueuedStateAction(SetupCardsDealerForUpdates);
        AddQueuedStateAction(UpdateGameRoundData);

        // if forfeit, then only show the forfeit popup and move away, no cards should be dealed.
        if (!apiData.EndGameState.is_forfeit)
            AddQueuedStateAction(DrawEndGame);


        // Holds the queue until LevelupFlowDone advances it.
        if (apiData.HasLeveledUp)
            AddQueuedStateAction(ShowLevelUp);

        //show level up before potential refill popups

        AddQueuedStateAction(ShowWinPopup);
    }

    protected override void OnKilled()
    {
        base.OnKilled();
    }

    protected override void HandleAPIUpdate(APIUpdateReceived updateType)
    {
        switch (updateType)
        {
            case APIUpdateReceived.GameOn: // new state incoming, kill it if receieved - debug purposes
                ULogger.Error("APIUpdateReceived.GameOn, EndState!");
                ResetGame();
                EndState();
                break;
            case APIUpdateReceived.GameFinished: // new state incoming, kill it if receieved - debug purposes
                ULogger.Error("APIUpdateReceived.GameFinished, EndState!");
                EndState();
                break;

            // Wait or WaitCancelled means the other player chose to play again or cancelled. The
            // state ends before the table objects are reset.
            case APIUpdateReceived.Wait:
            case APIUpdateReceived.WaitCancelled:
                //if other plays Clicks Play Again ( or Cancels Play Again, Level Up ) the game flow should end here 
                EndState();
                ResetGame();
                break;

            // Going to the lobby also hands off the game audio through FinishGame so it can
            // finish.
            case APIUpdateReceived.Lobby: // more buttons should have been pressed before this happens. Any of following actions: continue, elvel up on level up event, refill on low chips event.
                EndState();
                FinishGame();
                break;

            case APIUpdateReceived.LevelupFlowDone:
                //this should be the last one wanted to end the state after this button press.
                ReadyForNextAction();
                break;
        }
    }

    protected override void OnPlayerMadeAction(Actions playerActionType)
    {
        switch (playerActionType)
        {
            case Actions.Lobby:
            case Actions.InviteRandom:
                //startnewgame request is sent from panel directly
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// Keeps the end board on screen for 2 seconds before the next popup.
    /// </summary>
    protected override void HandleCardsDoneDealing()
    {
        StartCoroutine(StayOnBoardForAwhile());
    }

    IEnumerator StayOnBoardForAwhile()
    {
        yield return new WaitForSeconds(2);
        ReadyForNextAction();
    }

    #region Subroutines

    /// <summary>
    /// Does not advance itself. The dealer's done-dealing event triggers the 2-second stay.
    /// </summary>
    private void DrawEndGame()
    {
        //the board may need a flip here.
        cardsDealer.DrawEndGameBoard();
    }

    private void ShowLevelUp()
    {
        StateProcessor.ShowLocalPopup("Popup_Level");
    }

    private void ShowWinPopup()
    {
        CardRenderTextureFlipper.KillAllRenderTextures();

        GameObject child;
        // The win popup is opened only if no API node by that name already exists.
        if (APINodeObject.TryToGetAPINode("Popup_Win", out child))
        {
            //already instanciated
        }
        else
            StateProcessor.ShowLocalPopup("Popup_Win", false, null);
    }
    #endregion
}
