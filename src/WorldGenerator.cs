using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Makes the island: terrain from the seed, the home town's place, and the places of interest.
/// </summary>
public static class WorldGenerator
{
    /// <summary>
    /// An island of land fading to water and then the void at its edges, from layered value noise
    /// seeded by settings.Seed; the same seed gives the same terrain.
    /// </summary>
    public static TileMap GenerateTerrain(WorldGeneratorSettings settings)
    {
        Random.seed = settings.Seed;
        TileMap map = new TileMap(settings.Width, settings.Height);
        float[,] height = Noise(settings.Width, settings.Height, 8);
        float[,] moisture = Noise(settings.Width, settings.Height, 6);
        foreach (Point p in map.TileLocations)
        {
            // Rows are half as far apart as columns, so y is halved to measure distance evenly.
            float dx = (p.X + (p.Y % 2) * 0.5f) / settings.Width * 2 - 1;
            float dy = (float)p.Y / settings.Height * 2 - 1;
            float h = height[p.X, p.Y] - Mathf.Sqrt(dx * dx + dy * dy) * 0.9f + 0.35f;
            map[p] = (byte)Terrain(h, moisture[p.X, p.Y]);
        }
        return map;
    }

    private static TerrainType Terrain(float height, float moisture)
    {
        if (height < -0.15f) return TerrainType.Void;
        if (height < 0.05f) return TerrainType.Water;
        if (height < 0.1f) return TerrainType.Sand;
        if (height < 0.45f) return moisture < 0.35f ? TerrainType.Grass : moisture < 0.7f ? TerrainType.Forest : TerrainType.Swamp;
        if (height < 0.6f) return TerrainType.Hills;
        return TerrainType.Mountains;
    }

    /// <summary>
    /// Values 0..1: random values on a coarse lattice, smoothly blended, with a finer octave added.
    /// </summary>
    private static float[,] Noise(int width, int height, int cell)
    {
        float[,] result = new float[width, height];
        float weight = 0.65f;
        for (int octave = 0; octave < 2; octave++, cell /= 2, weight = 0.35f)
        {
            int lw = width / cell + 2, lh = height / cell + 2;
            float[,] lattice = new float[lw, lh];
            for (int y = 0; y < lh; y++)
                for (int x = 0; x < lw; x++)
                    lattice[x, y] = Random.value;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    float fx = (float)x / cell, fy = (float)y / cell;
                    int ix = (int)fx, iy = (int)fy;
                    float tx = Smooth(fx - ix), ty = Smooth(fy - iy);
                    float top = Mathf.Lerp(lattice[ix, iy], lattice[ix + 1, iy], tx);
                    float bottom = Mathf.Lerp(lattice[ix, iy + 1], lattice[ix + 1, iy + 1], tx);
                    result[x, y] += Mathf.Lerp(top, bottom, ty) * weight;
                }
            }
        }
        return result;
    }

    private static float Smooth(float t)
    {
        return t * t * (3 - 2 * t);
    }

    private static bool IsLand(TileMap map, Point p)
    {
        TerrainType t = (TerrainType)map[p];
        return t != TerrainType.Water && t != TerrainType.Void;
    }

    /// <summary>
    /// A land tile whose six neighbours are all land, nearest the middle of the map among a few
    /// random ones; the middle when there is none.
    /// </summary>
    public static Point PlaceTown(TileMap map)
    {
        Point middle = new Point(map.Width / 2, map.Height / 2);
        List<Point> candidates = map.TileLocations.Where(p => IsLand(map, p) && map.Neighbours(p).Count == 6 && map.Neighbours(p).All(n => IsLand(map, n))).ToList();
        if (candidates.Count == 0)
        {
            return middle;
        }
        candidates.Shuffle();
        return candidates.Take(8).OrderBy(p => PointEx.DistanceSqr(p, middle)).First();
    }

    /// <summary>
    /// Places of each kind on free land tiles that a party can reach from the town, at least three
    /// tiles from the town and from each other: more of them on larger worlds.
    /// </summary>
    public static List<WorldInterestPoint> GenerateInterestPoints(GameWorldSize size, TileMap map, PathFinder pather, Point town, WorldObject[,] objectLayer)
    {
        var counts = new[]
        {
            new { Type = WorldInterestPointType.Outpost, Count = 3 },
            new { Type = WorldInterestPointType.Tower, Count = 2 },
            new { Type = WorldInterestPointType.Mine, Count = 2 },
            new { Type = WorldInterestPointType.Interest, Count = 11 },
            new { Type = WorldInterestPointType.Treasure, Count = 5 },
        };
        int scale = Mathf.Max(1, Mathf.CeilToInt(map.Width * map.Height / 2000f));

        List<Point> free = Reachable(map, town).Where(p => IsLand(map, p) && objectLayer[p.X, p.Y] == null).ToList();
        free.Shuffle();

        List<WorldInterestPoint> points = new List<WorldInterestPoint>();
        List<Point> taken = new List<Point> { town };
        foreach (var kind in counts)
        {
            for (int i = 0; i < kind.Count * scale; i++)
            {
                int index = free.FindIndex(p => taken.All(t => PointEx.DistanceSqr(p, t) >= 9));
                if (index == -1)
                {
                    return points;
                }
                points.Add(new WorldInterestPoint { Type = kind.Type, Location = free[index] });
                taken.Add(free[index]);
                free.RemoveAt(index);
            }
        }
        return points;
    }

    /// <summary>
    /// Every tile joined to start by tiles other than the void.
    /// </summary>
    private static List<Point> Reachable(TileMap map, Point start)
    {
        HashSet<Point> seen = new HashSet<Point> { start };
        Queue<Point> open = new Queue<Point>(seen);
        while (open.Count > 0)
        {
            foreach (Point n in map.Neighbours(open.Dequeue()))
            {
                if ((TerrainType)map[n] != TerrainType.Void && seen.Add(n))
                {
                    open.Enqueue(n);
                }
            }
        }
        return seen.ToList();
    }
}
