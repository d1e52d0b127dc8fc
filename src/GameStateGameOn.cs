/*
 * Runs the in-play game state on top of the inherited action queue: set up prefabs, hook the cards
 * dealer, run timers, update round data, then draw the board. The timer step is overridden to
 * start alarm, player-timeout and reload coroutines from the server's timer values. The queue
 * advances when the dealer reports that dealing is done. On the last GameOn message, a player move
 * or a Lobby update, the state ends instead, and ending it cancels any timers still pending.
 */
using System;
using UnityEngine;
using System.Collections;

public class GameStateGameOn : InGameState
{
    /// <summary>
    /// Kept from RunGameTimers so HandleCardsDoneDealing can check whether this is the last GameOn;
    /// it stays null when the current message is not a State_GameOn.
    /// </summary>
    State_GameOn gameOnStateMessage;

    protected override void OnStart()
    {
        base.OnStart();

        Utils.ShowMainBackground(false);

    }

    public override void EndState()
    {
        // Unity's overloaded null check: once the object is destroyed, both calls below are
        // skipped.
        if(this != null)
        {
            // Cancels the alarm, timeout and reload coroutines, plus the inherited periodic sync,
            // before the base class may destroy the object.
            StopAllCoroutines();
            base.EndState();
        }
    }

    protected override void OnKilled()
    {
        base.OnKilled();
    }

    protected override void HandleAPIUpdate(APIUpdateReceived updateType)
    {
        ULogger.Info("HandleAPIUpdate '" + updateType + "' during GameOn step_no: " + apiData.CurrentStep_No);
        switch (updateType)
        {
            case APIUpdateReceived.GameOn:
                //sync with opponent done by APIData own sync coroutine
                break;

            case APIUpdateReceived.Lobby:
                // EndState closes the action queue first; FinishGame then sets gameMarkedAsOver,
                // so any later InGameState ends at once in OnStart.
                EndState();
                FinishGame();
                break;
        }
    }

    protected override void OnPlayerMadeAction(Actions playerActionType)
    {
        switch(playerActionType)
        {
            case Actions.MakeMove:
                // Sends the move and ends this state at once, cancelling its timers, without
                // waiting for a reply.
                networkManager.Request(NetworkRequest.GameMakeMove);
                EndState();
                break;
        }
    }

    protected override void RunGameTimers()
    {
        // Null when the current message is not a State_GameOn; timers are then skipped, but the
        // queue still advances below.
        gameOnStateMessage = apiData.CurrentGameOn as State_GameOn;
        if (gameOnStateMessage != null)
        {
            GameTimers gameTimers = gameOnStateMessage.game_timers;
            if (gameTimers != null)
            {
               
                if (gameTimers.started_at != null)
                {
                    DateTime now = DateTime.Now;
                    DateTime timeStarted = gameTimers.started_at.Value;

                    // Seconds already elapsed since the server started the timers; each timer
                    // below is shortened by this. Example: alarm 30 with 12 seconds elapsed waits
                    // 18 seconds.
                    float timePassed = (float)(now - timeStarted).TotalSeconds;

                    if (gameTimers.alarm != null)
                    {
                        StartCoroutine(AlarmClock(gameTimers.alarm.Value - timePassed));
                    }
                    // The player timeout runs only when is_your_action is present and true.
                    if (gameOnStateMessage.is_your_action != null && gameOnStateMessage.is_your_action.Value)
                    {
                        StartCoroutine(PlayerTimeout(gameTimers.player - timePassed));
                    }
                    if (gameTimers.reload != null)
                    {
                        StartCoroutine(RequestCurrentState(gameTimers.reload.Value - timePassed));
                    }

                    if (gameUI != null)
                        gameUI.TimeLeftToCurrentMove = gameTimers.ui - timePassed;

                }
            }
        }
        else
            ULogger.Warning("apiData.CurrentGameOn when accessed from 'State_GameOn' but is null! - timers can not be fired. This should mean we are in the last GameOn right before GameFinished");

        // Advances with or without timers, so UpdateGameRoundData and DrawCurrentBoard still run.
        ReadyForNextAction();
    }



    protected override void HandleCardsDoneDealing()
    {
        // DrawCurrentBoard is the last queued action and does not advance the queue itself, so
        // this callback decides what happens next. Normally the base call moves past the end and
        // Update marks the state cleared. A null message or the last GameOn ends the state
        // instead.
        if (gameOnStateMessage != null && !gameOnStateMessage.IsThisTheLastGameOn())
        {
            //go into board stay and wait for action. // normal non GameOverState - behavior
            base.HandleCardsDoneDealing();
        }
        else
        {
            //special case where we need to force the client to still be in gameOn even if turn_id_that... is 4 in expectation that a GameFinished
            // is following soon.
            ProcessLastGameOnState();
        }
    }

    private void ProcessLastGameOnState()
    {
        ULogger.Warning("HandleTheLastGameOnState! Here you can force a waiting to display stuff or any other action before the game finished state is run. E.g. have enough time to view the last bets.");
        EndState();
    }

    private void WaitForAction()
    {

    }

    #region Game Timers
    IEnumerator AlarmClock(float timeToFire)
    {
        ULogger.Info("AlarmClock will be fired in " + timeToFire);
        yield return new WaitForSeconds(timeToFire);
        if (gameUI != null)
            gameUI.SoundTheAlarm();
    }

    IEnumerator PlayerTimeout(float timeToFire)
    {
        ULogger.Info("PlayerTimeout will be fired in " + timeToFire);
        yield return new WaitForSeconds(timeToFire);
        ULogger.Warning("PlayerTimeout will now fire!");
        // Reports the timeout to the server, but only if EndState has not stopped this coroutine
        // first.
        networkManager.RequestByAction(new ApiAction(Actions.PlayerTimeout));
    }

    IEnumerator SyncWithOpponent(float timeToFire)
    {
        ULogger.Info("SyncWithOpponent will be fired in " + timeToFire);
        yield return new WaitForSeconds(timeToFire);
        networkManager.RequestByAction(new ApiAction(Actions.SyncWithOpponent));
    }

    IEnumerator RequestCurrentState(float timeToFire)
    {
        ULogger.Info("RequestCurrentState will be fired in " + timeToFire);
        yield return new WaitForSeconds(timeToFire);
        networkManager.Request(NetworkRequest.GameState);
    }
 
    #endregion
}
