using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// This script is responsible for stepping through raise amounts.
/// </summary>
[ExecuteInEditMode]
public class ScrollbarWithFill : MonoBehaviour {

	public Scrollbar 			mainScrollBar;
	public Scrollbar 			childScrollBarAsFill;
	public TextMeshProUGUI 		stepSizeText;

	// Calculate total positions based off of 1 / total positions we want to go on
	int[] 				availableValues = new int[3] {100, 200, 300};
	int					currentChoice = 0;

	public int SelectedBet {
		get {
			
			// Returns 0 instead of throwing when no valid step is selected.
			if(availableValues == null || availableValues.Length < 1 || currentChoice >= availableValues.Length) {
				ULogger.Error().Invoke("BUG! there should have been a raise amount set but we couldn't detect it correctly! Performing a call instead.");
				return 0;
			}
			return availableValues[currentChoice];
		}
	}

	void Start()
	{
		childScrollBarAsFill.value 			= 0;
		// Zero steps lets the fill bar size vary continuously.
		childScrollBarAsFill.numberOfSteps 	= 0;
		
		mainScrollBar.onValueChanged.AddListener(OnScrollChange);
		// One scrollbar step per available bet value.
		mainScrollBar.numberOfSteps = availableValues.Length;
	}

	public void SetupScrollData(int[] stepSizes) {
        // Null or empty input keeps the previous values.
        if(stepSizes == null || stepSizes.Length < 1) {
            return;
        }

		availableValues 			= stepSizes;
		mainScrollBar.numberOfSteps = availableValues.Length;

		// Resets the handle, fill and displayed choice to the first step after new values are set.
		mainScrollBar.value = 0;
		OnScrollChange(0);
	}

	public void OnScrollChange(float newValue) {
		// The fill mirrors the handle position, even when no values are set.
		childScrollBarAsFill.size = mainScrollBar.value;
        if(availableValues == null || availableValues.Length < 1 || mainScrollBar.numberOfSteps == 0) {
            return;
        }

		float sizeOfChunk = 1.0f / mainScrollBar.numberOfSteps;
		// Clamped because a value of 1.0 would otherwise index one past the end; e.g. 3 steps
		// gives chunks of 0.333, so 1.0/0.333 = 3, clamped to 2.
		currentChoice = Mathf.Min((int)Mathf.Floor(newValue / sizeOfChunk), availableValues.Length - 1);
		stepSizeText.text = availableValues[currentChoice].ToString("N0");
	}
}
