/*
 * Controls one rematch button: it shows a label, a ratio number and an optional multiplier
 * graphic, and on click passes its ratio to handleButtonClick.
 */
using UnityEngine;
using TMPro;

public class RematchOption : MonoBehaviour
{
    [SerializeField]
    protected TextMeshProUGUI buttonText;
    [SerializeField]
    protected TextMeshProUGUI multiplierText;
    [SerializeField]
    protected GameObject multiplierGraphics;

    public OnRematchSelected handleButtonClick;

    /// <summary>
    /// Nullable so a click before SetContent can be told apart and refused.
    /// </summary>
    private int? ratio;

    private void Awake()
    {
        // The multiplier graphic stays hidden until SetContent decides whether to show it.
        multiplierGraphics.SetActive(false);
    }

    protected string ButtonText { set { buttonText.text = value; } }
    protected int Ratio
    {
        set
        {
            ratio = value;
            multiplierText.text = value.ToString();
        }
    }

    public void SetContent(int matchRatio, string buttonLabelText, bool showRatio = false)
    {
        ButtonText = buttonLabelText;
        Ratio = matchRatio;
        multiplierGraphics.SetActive(showRatio);
    }

    public void ButtonClicked()
    {
        // Both a callback and a ratio are needed; without either, the click is logged as an error
        // and dropped.
        if (handleButtonClick == null || ratio == null)
        {
            ULogger.Error().Invoke("Callback handleButtonClick = " + handleButtonClick + "; ratio = " + ratio +
                ". Can not use this rematch option.");
            return;
        }

        if (handleButtonClick != null)
        {
            handleButtonClick(ratio.Value);
        }
    }
}
