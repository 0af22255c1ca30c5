/*
 * Integer grid coordinates that compare by value, so they work as dictionary keys. A helper gives
 * the squared distance between two points.
 */
using System;
using UnityEngine;

/// <summary>
/// A cell on a grid: a world tile or a dungeon cell.
/// </summary>
[Serializable]
public struct Point
{
    public int X;
    public int Y;

    public Point(int x, int y)
    {
        X = x;
        Y = y;
    }

    public Point GetOffset(Point offset)
    {
        return new Point(X + offset.X, Y + offset.Y);
    }

    public Vector2 ToVector2()
    {
        return new Vector2(X, Y);
    }

    public static Point operator +(Point a, Point b)
    {
        return new Point(a.X + b.X, a.Y + b.Y);
    }

    public static bool operator ==(Point a, Point b)
    {
        return a.X == b.X && a.Y == b.Y;
    }

    public static bool operator !=(Point a, Point b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Point && this == (Point)obj;
    }

    public override int GetHashCode()
    {
        // For example, (1, 2) hashes to 1 * 7919 + 2 = 7921. Equal points always give equal
        // hashes.
        return X * 7919 + Y;
    }

    public override string ToString()
    {
        return string.Format("({0}, {1})", X, Y);
    }
}

public static class PointEx
{
    /// <summary>
    /// Squared Euclidean distance with no square root, which is enough for comparing distances. For
    /// example, (0, 0) to (3, 4) gives 25.
    /// </summary>
    public static int DistanceSqr(Point a, Point b)
    {
        int dx = a.X - b.X;
        int dy = a.Y - b.Y;
        return dx * dx + dy * dy;
    }
}
