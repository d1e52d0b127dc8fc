/*
 * A serializable pair: the localization term for the tip text and the objects shown for that step.
 */
using System;
using UnityEngine;

[Serializable]
public class TipStep {
    public string textTermID;
    public GameObject[] gameObjects;
}
