/*
 * Wraps a queue of info messages with a lock and a log line, and dequeueing an empty queue yields
 * null instead of throwing.
 */
using System.Collections.Generic;
using UnityEngine;

public class InfoQueue : Queue<InfoMessage>
{
    readonly object lockObject = new object();
    
    /// <summary>
    /// Hides the base method, so calls through a Queue&lt;InfoMessage&gt; reference bypass both
    /// lock and log.
    /// </summary>
    public void Enqueue(InfoMessage message)
    {
        lock (lockObject)
        {
            ULogger.Info().Invoke("<color=#DDDDDD>" + message.info + "</color> was added to queue");
            base.Enqueue(message);
        }
    }

    public InfoMessage Dequeue(int index)
    {
        InfoMessage infoMessage = null;
        if (Count > 0)
            lock (lockObject)
            {
                infoMessage = base.Dequeue();
            }

        return infoMessage;
    }

    #region Special Cases for Queue control
    public void ClearQueue()
    {
        if (Count > 0)
            lock (lockObject)
                base.Clear();
    }
    #endregion
}
