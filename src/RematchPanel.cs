/*
 * Keeps at most one RematchOption button per ratio under layoutGroup and wires each one to the
 * shared handleRematchSelected callback; ClearButtons destroys all of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Receives the ratio of the chosen rematch button.
/// </summary>
public delegate void OnRematchSelected(int ratio);

public class RematchPanel : MonoBehaviour
{
    public RematchOption rematchOptionPrefab;
    public RectTransform layoutGroup;
    public OnRematchSelected handleRematchSelected;

    /// <summary>
    /// Keyed by ratio so each ratio has at most one button.
    /// </summary>
    Dictionary<int, RematchOption> existingRatios = new Dictionary<int, RematchOption>();

    public void ClearButtons()
    {
        foreach (var ratio in existingRatios)
        {
            if (ratio.Value != null)
            {
                Destroy(ratio.Value.gameObject);
            }
        }

        // A fresh map is used because the destroyed buttons only disappear at the end of the
        // frame.
        existingRatios = new Dictionary<int, RematchOption>();
    }

    public void DrawRematchOption(int ratio, string buttonText, bool displayRatioNumber = false)
    {
        RematchOption option = null;
        // An existing button for the same ratio keeps its old text and ratio display; only its
        // callback is reassigned below.
        if (!existingRatios.TryGetValue(ratio, out option))
        {
            option = Instantiate(rematchOptionPrefab);
            option.SetContent(ratio, buttonText, displayRatioNumber);
            existingRatios.Add(ratio, option);

            option.transform.SetParent(layoutGroup);
            // SetParent keeps the world transform by default, so the scale is reset to one under
            // the layout.
            option.transform.localScale = Vector3.one;
        }

        if (handleRematchSelected == null)
        {
            ULogger.Error().Invoke("No delegate set for handleRematchSelected!");
        }
        // Assigned even when null, in which case RematchOption refuses clicks with an error.
        option.handleButtonClick = handleRematchSelected;
    }
}
