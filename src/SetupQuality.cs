/*
 * Chooses quality level 1 for screens at least Definitions.MAX_WIDTH_OF_SD wide, else level 0.
 */
using UnityEngine;

public class SetupQuality : MonoBehaviour {
    void Awake() {

        if(Screen.width >= Definitions.MAX_WIDTH_OF_SD)
            QualitySettings.SetQualityLevel(1);
        else
            QualitySettings.SetQualityLevel(0);
    }
	
}
