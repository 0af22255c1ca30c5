/*
 * Six serializable world sizes, ordered from Tiny (0) to Enormous (5).
 */
using System;
using UnityEngine;

[Serializable]
public enum GameWorldSize
{
    Tiny,
    Small,
    Normal,
    Large,
    Huge,
    Enormous
}
