/*
 * Serializable creature states, ordered Alive, KO, Dead, Destroyed from zero upward.
 */
using System;
using UnityEngine;

[Serializable]
public enum CreatureStatus
{
    Alive,
    KO,
    Dead,
    Destroyed
}
