/*
 * Stores a world's seed Id and size choice in a serialisable form, and turns each size into a
 * fixed pair of map dimensions through one static switch that GetDimensions applies to the stored
 * size.
 */
using UnityEngine;
using System;

[System.Serializable]
public class GameWorldSettings
{
    public int Id;
    public GameWorldSize WorldSize;

    public GameWorldSettings()
    {
    }

    public Point GetDimensions()
    {
        return GetWorldDimensions(WorldSize);
    }

    public static Point GetWorldDimensions(GameWorldSize worldSize)
    {
        switch (worldSize)
        {
            case GameWorldSize.Tiny:
                return new Point(17, 31);
            // Any unlisted value also yields Small's (33, 63).
            default:
            case GameWorldSize.Small:
                return new Point(33, 63);
            case GameWorldSize.Normal:
                return new Point(63, 127);
            case GameWorldSize.Large:
                return new Point(127, 255);
            case GameWorldSize.Huge:
                return new Point(255, 511);
            case GameWorldSize.Enormous:
                return new Point(511, 1023);
        }
    }
}
