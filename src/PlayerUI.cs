/*
 * Serializable bundle of one player's seat widgets, with a chip count property that keeps the
 * chips label in step with the value.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

[Serializable]
public class PlayerUI
{
    public Image          progress;

    public RawImage        avatar;
    public Text              name;
    public TextMeshProUGUI  chips;
    public TextMeshProUGUI  level;
    public RectTransform chipsWonBasePosition;

    private int? _chipsCount = null;

    public int ChipsCount
    {
        get
        {
            // A read before any write sets the count to 0 and shows "0" on the label.
            if (_chipsCount == null)
            {
                _chipsCount = 0;
                chips.fontSize = 24;
                chips.text = "0";
            }

            return (int)_chipsCount;
        }
        set
        {
            _chipsCount = value;
            chips.font = FontManager.MainTMPFont;
            chips.fontSize = 24;
            // Each write reapplies the current main font; 25000 shows as "25,000" in an English
            // culture.
            chips.text = value.ToString("N0");
        }
    }
}
