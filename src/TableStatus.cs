/*
 * Holds a table's locked and coming-soon flags and the level it opens at, set through the
 * constructor into public fields.
 */
using UnityEngine;

public class TableStatus
{
    public bool isLocked;
    public bool isCommingSoon;
    public int opensAtLevel;

    public TableStatus(bool isLocked, bool isCommingSoon, int opensAtLevel)
    {
        this.isLocked = isLocked;
        this.isCommingSoon = isCommingSoon;
        this.opensAtLevel = opensAtLevel;
    }
}
