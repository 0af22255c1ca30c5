/*
 * Seven serializable damage elements; the trailing Count equals seven and can size per-element
 * arrays.
 */
using System;

[Serializable]
public enum DamageTypes
{
    Neutral,
    Fire,
    Water,
    Air,
    Earth,
    Light,
    Dark,

    Count
}
