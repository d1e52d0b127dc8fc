/*
 * Counts down once per second, writing the formatted remaining time and filling the inherited
 * smooth bar by the elapsed share of startTime. StartCount replaces any countdown that is already
 * running.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class TimeSmoothScrollBar : SmoothScrollBar {
    public TextMeshProUGUI timeText;
    int startTime;
    Coroutine countRoutine;

    public int StartTime {
        set {
            startTime = value;
        }
    }

    public int SecondsLeftToFull {

        set {
            string timeString = Utils.SecondsToFormattedTimeString(value);
            timeText.text = timeString;
            // The fill is elapsed time over total time: startTime 60 with 15 seconds left gives 45
            // / 60 = 0.75. Casting to float before dividing keeps the fraction; a startTime of 0
            // yields NaN or infinity.
            size = (float)(startTime - value) / startTime;
        }
    }

    public void StartCount(int secondsLeftToFull, int startTime) {
        if(countRoutine != null)
            StopCoroutine(countRoutine);
        countRoutine = StartCoroutine(CountTimer(secondsLeftToFull, startTime));
    }

    IEnumerator CountTimer(int secondsLeftToFull, int startTime) {
        this.startTime = startTime;

        // Never ends on its own. At zero it keeps rewriting the full state every second until
        // StartCount replaces it or the object is deactivated.
        while(true) {
            SecondsLeftToFull = secondsLeftToFull;
            yield return new WaitForSeconds(1);
            if(secondsLeftToFull > 0)
                secondsLeftToFull--;
        }
    }
}
