using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// A byte per tile on a staggered hex grid: odd rows are shifted half a tile to the right, so a
/// tile touches two tiles in the row above and two in the row below.
/// </summary>
public class TileMap : ITileMap
{
    public int Width { get; set; }
    public int Height { get; set; }
    public byte[] Data;

    public TileMap()
    {
    }

    public TileMap(int width, int height)
    {
        Width = width;
        Height = height;
        Data = new byte[width * height];
    }

    /// <summary>
    /// 0 for a point off the map: World.FindEmptyTile walks on past 0 (water) there.
    /// </summary>
    public byte this[Point p]
    {
        get { return this[p.X, p.Y]; }
        set { this[p.X, p.Y] = value; }
    }

    public byte this[int x, int y]
    {
        get { return IsPointValid(new Point(x, y)) ? Data[x + Width * y] : (byte)0; }
        set { Data[x + Width * y] = value; }
    }

    [XmlIgnore]
    public IEnumerable<Point> TileLocations
    {
        get
        {
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    yield return new Point(x, y);
                }
            }
        }
    }

    public bool IsPointValid(Point p)
    {
        return p.X >= 0 && p.Y >= 0 && p.X < Width && p.Y < Height;
    }

    /// <summary>
    /// The six tiles around p that are on the map.
    /// </summary>
    public List<Point> Neighbours(Point p)
    {
        int shift = p.Y % 2 == 0 ? -1 : 0;
        Point[] around =
        {
            new Point(p.X - 1, p.Y), new Point(p.X + 1, p.Y),
            new Point(p.X + shift, p.Y - 1), new Point(p.X + shift + 1, p.Y - 1),
            new Point(p.X + shift, p.Y + 1), new Point(p.X + shift + 1, p.Y + 1),
        };
        return new List<Point>(System.Array.FindAll(around, IsPointValid));
    }

    public bool IsNeighbour(Point a, Point b)
    {
        return Neighbours(a).Contains(b);
    }

    /// <summary>
    /// The cost of stepping onto toPoint: the entry of its tile in the table.
    /// </summary>
    public byte GetCost(byte[] costs, Point fromPoint, Point toPoint)
    {
        return costs[this[toPoint]];
    }

    /// <summary>
    /// A copy with each tile value replaced by binding[value].
    /// </summary>
    public static TileMap RemapTiles(TileMap map, byte[] binding)
    {
        TileMap result = new TileMap(map.Width, map.Height);
        for (int i = 0; i < map.Data.Length; i++)
        {
            result.Data[i] = binding[map.Data[i]];
        }
        return result;
    }
}
