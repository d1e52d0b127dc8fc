/*
 * Grows a content RectTransform as WinDigit children appear. Each frame it finds new WinDigit
 * descendants by instance id, and at the end of that frame it reparents each one directly under
 * this transform and adds its size to this rect. The height, the width or both grow according to
 * the two flags. The anchored position moves by minus the same amount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ContentHolderUpdater : MonoBehaviour
{
    public bool setSizeByWidth;
    public bool setSizeByHeight;

    private RectTransform rectT;
    /// <summary>
    /// Instance ids of child transforms already counted, so each WinDigit grows the rect only once;
    /// ids are never removed.
    /// </summary>
    private HashSet<int> existingChildren = new HashSet<int>();

    void Awake()
    {
        rectT = GetComponent<RectTransform>();
        // Starts at zero, so the size is the sum of the added children.
        rectT.sizeDelta = Vector2.zero;
    }

    void Update()
    {
        WinDigit[] children = GetComponentsInChildren<WinDigit>();

        for (int i = 0; i < children.Length; i++)
        {
            WinDigit child = children[i];
            RectTransform childRectT = child.GetComponent<RectTransform>();

            if (!existingChildren.Contains(childRectT.GetInstanceID()))
            {
                existingChildren.Add(childRectT.GetInstanceID());
                AddChild(childRectT);
            }
        }
    }

    public void AddChild(GameObject child)
    {
        if (child == null) return;

        RectTransform childRectT = child.GetComponent<RectTransform>();
        AddChild(childRectT);
    }

    public void AddChild(RectTransform childRectT)
    {
        if (childRectT == null) return;

        StartCoroutine(DelayedAdditionOfChild(childRectT));
    }

    private IEnumerator DelayedAdditionOfChild(RectTransform childRectT)
    {
        yield return new WaitForEndOfFrame();
        childRectT.SetParent(rectT);

        Vector2 mySizeDelta = rectT.sizeDelta;
        Vector2 anchoredPosition = rectT.anchoredPosition;

        // With a 40-high child, sizeDelta.y grows by 40 and anchoredPosition.y drops by 40.
        if (setSizeByHeight)
        {
            mySizeDelta.y = mySizeDelta.y + childRectT.sizeDelta.y;
            anchoredPosition.y = anchoredPosition.y - childRectT.sizeDelta.y;
        }

        if (setSizeByWidth)
        {
            mySizeDelta.x = mySizeDelta.x + childRectT.sizeDelta.x;
            anchoredPosition.x = anchoredPosition.x - childRectT.sizeDelta.x;
        }

        rectT.sizeDelta = mySizeDelta;
        rectT.anchoredPosition = anchoredPosition;

    }
}
