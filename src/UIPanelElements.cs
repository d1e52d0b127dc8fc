using UnityEngine;

/// <summary>
/// Objects of a panel that are switched on and off together under one name.
/// </summary>
[System.Serializable]
public class UIPanelElements
{
    public string switchName;
    public GameObject[] referrences;
}
