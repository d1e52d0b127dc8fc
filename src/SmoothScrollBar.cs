/*
 * Makes the sibling Scrollbar's size animate from its current value to a new target over
 * smoothingSpeed seconds. The size is set at once when this component is inactive, and Awake
 * applies the initial size and value.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SmoothScrollBar : MonoBehaviour {
    public float    initialSize;
    public float    initialValue;
    private Scrollbar scrollBar;

    public float smoothingSpeed = 0.3f;

    void Awake() {
        scrollBar = GetComponent<Scrollbar>();


        if(scrollBar == null) {
            ULogger.Error().Invoke("Please attach a Scrollbar for the SmoothScrollBar to work");
        }
        else {
            scrollBar.size = initialSize;
            scrollBar.value = initialValue;
        }
    }

    public float size {
        set
        {
            if (isActiveAndEnabled) {
                // A coroutine started by name can only be stopped by name. Stopping the old run
                // first means the new one starts from whatever size the bar has already reached.
                StopCoroutine("SmoothToValue");
                StartCoroutine("SmoothToValue", value);
            }
            else if( scrollBar != null )
                scrollBar.size = value;
        }
    }

    public void UpdateSize( float newSize ) {

        size = newSize;
    }

    IEnumerator SmoothToValue(float targetValue) {

        // Linearly interpolate
        float deltaT = 0f;
        float startValue = scrollBar.size;
        while( deltaT < smoothingSpeed ) {
            // deltaT / smoothingSpeed runs from 0 toward 1; with smoothingSpeed 0.3 at 60 fps, the
            // bar moves in about 18 frames.
            scrollBar.size = Mathfx.Lerp(startValue, targetValue, deltaT / smoothingSpeed);

            // Wait for a frame before continuing to lerp
            yield return null;
            deltaT += Time.deltaTime;
        }
        // The loop exits before the fraction reaches 1, so the exact target is set here. With
        // smoothingSpeed 0 or less the loop is skipped, and this is the only step.
        scrollBar.size = targetValue;
    }
}
