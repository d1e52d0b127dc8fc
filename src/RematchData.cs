/*
 * Serializable pair of a rematch stake and an all-in flag.
 */
using System;
using UnityEngine;

[Serializable]
public class RematchData
{
    public int stake;
    public bool all_in;

    public RematchData()
    {
    }

}
