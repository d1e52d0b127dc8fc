/*
 * Per-player references for the win popup: avatar image, name label, and the anchor where the
 * chips-won label is placed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WinPlayerUI : MonoBehaviour
{
    public RawImage avatar;
    public TextMeshProUGUI name;
    public RectTransform chipsWonBasePosition;
}
