/*
 * Orders state messages from the server and drops any that are not newer than those already
 * accepted, tracking the highest state number and, for board states, the last step number. The
 * most recently constructed queue becomes the static instance behind CurrentState_No. The static
 * waitingForRefresh flag, set by WaitForRefresh and cleared on the next successful dequeue, lets a
 * state equal to the current one through. Enqueue filters on arrival, and
 * DequeueIfNewerOrSameStateAsCurrent filters again against the state the caller last processed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MessageQueue : Queue
{
    /// <summary>
    /// Reads through CurrentState_No fail with a null reference until a queue has been constructed.
    /// </summary>
    static MessageQueue instance = null;
    static bool waitingForRefresh;
    
    public static void WaitForRefresh()
    {
        waitingForRefresh = true;
    }

    readonly object lockObject = new object();

    int currentStateReached = -1;
    int currentStepReached = -1;
    Dictionary<string, StateMessage> latestStateOfType = new Dictionary<string, StateMessage>();

    public MessageQueue()
    {
        instance = this;
        // Seeded so a lobby lookup returns null before any lobby state arrives; other type names
        // throw KeyNotFoundException.
        latestStateOfType.Add("State_Lobby", null);
    }

    public static int CurrentState_No { get { return instance.currentStateReached; } }
    public override void Enqueue(object obj)
    {
        // Untyped items are refused so that every queued object is a StateMessage.
        throw new System.ArgumentException(this.GetType().ToString() + " only allows enqueuing StateMessages. You have tried to enqueue a " + obj.GetType().ToString());
    }

    public StateMessage LatestStateOfType(string typeName) {
        return latestStateOfType[typeName];
    }

    /// <summary>
    /// Attempts to place a StateMessage into the queue if it is a new StateMessage and returns whether or not the StateMessage was accepted.
    /// </summary>
    /// <param name="newStateMessage"></param>
    /// <returns></returns>
    public bool Enqueue(StateMessage newStateMessage)
    {
        if(waitingForRefresh){
            newStateMessage.consecutiveDuplicateStateAllowed = waitingForRefresh;
        }

        // Example with currentStateReached 5: state 4 is rejected, 5 passes only if it allows
        // duplicates, and 6 is accepted.
        if (currentStateReached > newStateMessage.state_no
            || (currentStateReached == newStateMessage.state_no && !newStateMessage.consecutiveDuplicateStateAllowed))
        {
            ULogger.Warning().Invoke("Avoiding duplication of states into MessageQueue. newRequest.state_no = " + newStateMessage.state_no + "; currentStateReached = " + currentStateReached);
            PrintStateMessage(newStateMessage);
            return false; // Nothing new from server 
        }
        // Updated before the step check, so a board message rejected for a repeated step still
        // raises the state number.
        currentStateReached = newStateMessage.state_no;

        switch (newStateMessage.type)
        {
            case "State_Lobby":
                // Resets step tracking so the next board state's step is compared with -1.
                currentStepReached = -1;
                break;
            case "State_GameFinished":
            case "State_GameOn":
                // Both board state types must be GameBoardMessage instances, since the cast result
                // is used without a null check.
                GameBoardMessage gameboardMessage = newStateMessage as GameBoardMessage;
                if (gameboardMessage.board.step_no == currentStepReached)
                {
                    ULogger.Warning().Invoke("Avoiding duplication of steps into MessageQueue. gameBoardMessage.board.step_no = " + gameboardMessage.board.step_no + "; currentStepReached = " + currentStepReached);
                    return false;
                }

                currentStepReached = gameboardMessage.board.step_no;
                break;
        }

        lock (lockObject)
        {
            base.Enqueue(newStateMessage);
            ULogger.Info().Invoke("<color=white>" + newStateMessage.state + "</color> enq_state#" + newStateMessage.state_no + " was added to queue");

            switch (newStateMessage.type)
            {
                case "State_Lobby":
                    latestStateOfType[newStateMessage.type] = newStateMessage;
                    break;
            }
        }

        return true;
    }

    /// <summary>
    /// Dequeues all previous states if the stateMessage is not newer than the current state. Returns null if no valid or relevant states are found.
    /// <paramref name="currentState"/>This must be the last state received by the client! If this value is wrong, the client can fall behind the server, resulting in all sorts of unpredictable behavior.
    /// </summary>
    /// <param name="currentState"></param>
    /// <returns></returns>
    public StateMessage DequeueIfNewerOrSameStateAsCurrent(int currentState)
    {
        StateMessage returnStateMessage = null;
        // -1 is a valid currentState meaning nothing processed yet; below that, or on an empty
        // queue, nothing is dequeued.
        if (currentState < -1 || Count < 1) return null;
        ULogger.Info().Invoke("Queue now has " + Count + " states before dequeuing!");
        lock (lockObject)
        {
            // Discards from the front until a message is newer than currentState, or equal and
            // allowed. With 3, 4, 5 queued and currentState 4, 3 and 4 are dropped and 5 is
            // returned, unless 4 allows duplicates, in which case 4 is returned and 5 stays. If
            // none qualifies the queue ends empty and null is returned.
            do
            {
                returnStateMessage = null;
                if (Count > 0)
                {
                    returnStateMessage = Dequeue() as StateMessage;
                    if (waitingForRefresh && currentState == returnStateMessage.state_no){
                        returnStateMessage.consecutiveDuplicateStateAllowed = waitingForRefresh;
                    }
                }
            } while (returnStateMessage != null && (currentState > returnStateMessage.state_no || (currentState == returnStateMessage.state_no && !returnStateMessage.consecutiveDuplicateStateAllowed)));
        }
        if (returnStateMessage != null){
            ULogger.Info().Invoke("State <color=white>" + returnStateMessage.state + "</color> deq_state#" + returnStateMessage.state_no + " was dequeued!");
            // Cleared here, so one refresh admits repeated states only until the next successful
            // dequeue.
            waitingForRefresh = false;
        }

        return returnStateMessage;
    }

    public override void Clear()
    {
        lock (lockObject)
        {
            base.Clear();

        }
        // Resetting both counters lets the next state numbered 0 or above be accepted; the static
        // waitingForRefresh flag is left as it was.
        currentStateReached = -1;
        currentStepReached = -1;
    }

    private void PrintStateMessage(StateMessage stateMessage)
    {
    }
}
