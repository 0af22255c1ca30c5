using System.Collections.Generic;

/// <summary>
/// Cheapest routes over a tile map; a cost of 255 cannot be entered.
/// </summary>
public class PathFinder
{
    public const byte Impassable = 255;

    private readonly TileMap m_map;

    public PathFinder(TileMap map)
    {
        m_map = map;
    }

    /// <summary>
    /// Path[0] is from and the last point is to; null when to cannot be reached.
    /// </summary>
    public WorldPath GetPath(Point from, Point to, byte[] costs)
    {
        var cost = new Dictionary<Point, int> { { from, 0 } };
        var previous = new Dictionary<Point, Point>();
        var open = new PriorityQueue<Point>();
        open.Enqueue(from, 0);
        while (open.Count > 0)
        {
            // A point queued more than once comes out again later, from its best cost: no change.
            Point p = open.Dequeue();
            if (p == to)
            {
                WorldPath path = new WorldPath();
                for (Point step = to; step != from; step = previous[step])
                {
                    path.Path.Insert(0, step);
                }
                path.Path.Insert(0, from);
                return path;
            }
            foreach (Point n in m_map.Neighbours(p))
            {
                byte stepCost = m_map.GetCost(costs, p, n);
                int total = cost[p] + stepCost;
                if (stepCost != Impassable && (!cost.ContainsKey(n) || total < cost[n]))
                {
                    cost[n] = total;
                    previous[n] = p;
                    open.Enqueue(n, total);
                }
            }
        }
        return null;
    }
}
