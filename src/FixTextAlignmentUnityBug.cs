/*
 * Forces an immediate layout rebuild of this RectTransform, once, in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class FixTextAlignmentUnityBug : MonoBehaviour
{

    void Awake()
    {
        RectTransform rect = GetComponent<RectTransform>();

        if (rect != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }

    }
}
