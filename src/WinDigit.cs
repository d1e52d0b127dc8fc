/*
 * Shows a pair of numbers that count up from zero while fading in over duration seconds. The panel
 * is hidden when their sum is too small.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class WinDigit : MonoBehaviour
{
    public TextMeshProUGUI leftDigit;
    public TextMeshProUGUI rightDigit;
    public float duration = 0.3f;

    public void DisplayDigits(int left, int right)
    {
        // The sum decides visibility: 2 and 2 (sum 4) hide the panel, while 3 and 2 (sum 5) show
        // it.
        if (left + right < 5)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        StartCoroutine(CountWin(left, right));
    }

    private IEnumerator CountWin(int left, int right)
    {
        float deltaT = 0;
        float startL = 0;
        float startR = 0;
        float endL = left;
        float endR = right;
        Color leftColor = leftDigit.color;
        Color rightColor = rightDigit.color;
        leftColor.a = 0;
        rightColor.a = 0;
        leftDigit.color = leftColor;
        rightDigit.color = rightColor;

        while (deltaT < duration)
        {
            yield return null;
            deltaT += Time.deltaTime;
            // Lerp clamps its fraction at 1. On the last pass deltaT reaches duration, so the text
            // ends on the exact targets. Earlier frames truncate: for a target of 7, halfway shows
            // 3.
            float fLeft = Mathf.Lerp(startL, endL, deltaT / duration);
            float fRight = Mathf.Lerp(startR, endR, deltaT / duration);
            leftColor.a = deltaT / duration;
            rightColor.a = deltaT / duration;
            leftDigit.color = leftColor;
            rightDigit.color = rightColor;

            leftDigit.text = ((int)fLeft).ToString();
            rightDigit.text = ((int)fRight).ToString();
        }
    }
}
