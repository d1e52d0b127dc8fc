/*
 * Queues pending draw items while keeping the timing state static, so every instance shares one
 * busy flag and one accumulated draw duration that callers read once.
 */
using System.Collections;
using UnityEngine;

public class DrawingQueue : Queue {
    
    private static bool isAtEnqueingProcess = false;
    static float drawingDuration = 0;
    public static bool HaveDrawingsToDequeue { get { return isAtEnqueingProcess; } }

    public static float DrawingDuration
    {
        get {
            // Read-and-reset: after Enqueue with 0.5 and AddDrawTime(0.2) the read returns 0.7,
            // and the next read returns 0.
            float returnFloat = drawingDuration;
            drawingDuration = 0;
            return returnFloat;
        }
    }

    public static void AddDrawTime(float extraDrawTime)
    {
        drawingDuration += extraDrawTime;
    }

    public override void Enqueue(object obj)
    {
        base.Enqueue(obj);
    }

    public void Enqueue(object obj, float drawTime)
    {
        base.Enqueue(obj);
 
        // Keeps the longest single draw time rather than adding it, unlike AddDrawTime.
        if (drawTime > drawingDuration)
            drawingDuration = drawTime;
   
            isAtEnqueingProcess = true;
    }

    /// <summary>
    /// Hides Queue.Dequeue, so calls through a plain Queue reference skip the flag update.
    /// </summary>
    public new object Dequeue()
    {
        // Still true while items other than this one are queued.
        isAtEnqueingProcess = this.Count > 1;

        return base.Dequeue();
    }
}
