/*
 * Wraps a queue of popup messages with a lock and a log line; Dequeue checks Count inside the lock
 * and returns null when nothing is queued.
 */
using System.Collections.Generic;
using UnityEngine;

public class PopupQueue : Queue<PopupMessage>
{
    readonly object lockObject = new object();

    /// <summary>
    /// Hides the base method, so only calls made through a PopupQueue reference take the lock and
    /// log.
    /// </summary>
    public void Enqueue(PopupMessage message)
    {
        lock (lockObject)
        {
            ULogger.Info().Invoke("<color=#DDDDDD>" + message.popup + "</color> was added to queue");
            base.Enqueue(message);
        }
    }

    public PopupMessage Dequeue(int index)
    {
        PopupMessage popupMessage = null;
        lock (lockObject)
        {
            if (Count > 0)
                popupMessage = base.Dequeue();
        }

        return popupMessage;
    }

    public void ClearQueue()
    {
        if (Count > 0)
            lock (lockObject)
                base.Clear();
    }
}
