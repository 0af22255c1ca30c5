/*
 * Site kinds for world generation and a record of one site's kind, position and distance value.
 */
using UnityEngine;
using System;

public enum WorldInterestPointType
{
    Nothing,
    Town,
    Outpost,
    Tower,
    Mine,
    Interest,
    Treasure,
}

public class WorldInterestPoint
{
    public WorldInterestPointType Type;
    public Point Location;
    public int Distance;

    public WorldInterestPoint()
	{
	}
}
