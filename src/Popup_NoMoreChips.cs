/*
 * Tells apiData that the player is out of chips when the popup wakes.
 */
using UnityEngine;

public class Popup_NoMoreChips : PopupPainter {
    	
	protected override void OnAwake()
    {
        base.OnAwake();
        apiData.PlayerIsOutOfChips();
    }
}
