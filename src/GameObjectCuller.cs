/*
 * Every LateUpdate, deactivates the first Image-bearing child when this rect lies outside the
 * screen bounds and reactivates it otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameObjectCuller : MonoBehaviour
{
    /// <summary>
    /// Captured once when the class is first used, so later resolution changes are not seen.
    /// </summary>
    static Vector2 screenSize = new Vector2(Screen.width, Screen.height);

    private RectTransform myRectTransform;
    private GameObject firstChild;

    private void Awake()
    {
        myRectTransform = GetComponent<RectTransform>();
        firstChild = GetComponentInChildren<Image>().gameObject;
    }

    private void LateUpdate()
    {
        if (myRectTransform.rect.min.x > screenSize.x || myRectTransform.rect.max.x < 0 || myRectTransform.rect.min.y > screenSize.y || myRectTransform.rect.max.y < 0)
        {
            firstChild.SetActive(false);
        }
        else
        {
            firstChild.SetActive(true);
        }
    }
}
