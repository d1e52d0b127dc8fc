/*
 * Stores the RectTransform of the most recently awakened instance in a static field.
 */
using UnityEngine;

public class TopMostCardUIRef : MonoBehaviour {

	public static RectTransform rectTransform;

    void Awake() {
        rectTransform = GetComponent<RectTransform>();
    }
}
