/*
 * Swaps the system cursor to cursorImage, with its hotspot at the top-left, while the pointer is
 * over this UI element, and restores the default cursor when the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CursorUpdater : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Texture2D cursorImage;

    public void OnPointerEnter(PointerEventData eventData)
    {
        Cursor.SetCursor(cursorImage, Vector2.zero, CursorMode.Auto);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
    }
}
