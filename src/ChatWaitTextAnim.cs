/*
 * Animates a waiting indicator by cycling the child TextMeshPro text through one, two and three
 * dots every half second, from Start until the object is disabled or destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ChatWaitTextAnim : MonoBehaviour
{
    private TextMeshProUGUI chatMessage;

    private void Awake()
    {
        chatMessage = GetComponentInChildren<TextMeshProUGUI>();
    }

    void Start ()
    {
        StartCoroutine(AnimateWaitText());
    }

    private IEnumerator AnimateWaitText()
    {
        int dotCount = 0;
        string waitText = string.Empty;

        while (true)
        {
            // Counts 1, 2, 3, 1, and so on; at 1 the text is reset, so it shows ".", "..", "..."
            // and starts over.
            dotCount = (dotCount % 3) + 1;
            if (dotCount == 1)
            {
                waitText = string.Empty;
            }

            waitText += ".";
            chatMessage.text = waitText;
            yield return new WaitForSeconds(0.5f);
        }
    }
}
