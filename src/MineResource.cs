/*
 * Serializable mine outputs: gold, crystal or stone.
 */
using System;
using UnityEngine;

[Serializable]
public enum MineResource
{
    Gold,
    Crystal,
    Stone
}
