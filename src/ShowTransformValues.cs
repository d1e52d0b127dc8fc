/*
 * Each frame, copies the RectTransform's size, offsets, rect corners and world position into
 * public fields, and adds a screen point and a derived right-edge x.
 */
using UnityEngine;

public class ShowTransformValues : MonoBehaviour {
    public Vector2  anchoredPosition;
    public Vector2  sizeDelta;
    public Vector2  screePoint;
    public Vector2  offsetMax;
    public Vector2  offsetMin;
    public Vector2  min;
    public Vector2  max;
    public Vector3  position;
    public Vector2  topLeftPosition;
    public Rect     rectTrect;
    public Vector2  size;
    public Vector2  minCoords;
    public Vector2  outOfScreePos;

    private RectTransform rectT;
    void Awake() {
        rectT = GetComponent<RectTransform>();
    }

    void Update() {
        sizeDelta           = rectT.sizeDelta;
        anchoredPosition    = rectT.anchoredPosition;
        position            = rectT.position;
        // With a null camera, WorldToScreenPoint treats the position as already being in screen
        // space, as it is on a Screen Space Overlay canvas.
        screePoint          = RectTransformUtility.WorldToScreenPoint(null, position);
        offsetMax           = rectT.offsetMax;
        offsetMin           = rectT.offsetMin;
        rectTrect           = rectT.rect;
        min                 = rectT.rect.min;
        max                 = rectT.rect.max;
        topLeftPosition     = rectT.rect.position;
        size                = rectT.rect.size;
        minCoords.x         = rectT.rect.xMin;
        minCoords.y         = rectT.rect.yMin;
        // Moves from the pivot's world x to the rect's left edge, then adds one width to reach the
        // right edge: x 500, width 200 and pivot 0.5 give 500 - 100 + 200 = 600. Only x is set, so
        // y stays at zero.
        outOfScreePos.x     = position.x - rectT.rect.width * rectT.pivot.x + rectT.rect.width;
    }
}
