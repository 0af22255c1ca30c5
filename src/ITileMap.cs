/*
 * Grid map contract: size, tile locations, neighbour lists, and a step cost between two points
 * taken from a byte cost table.
 */
using System.Collections.Generic;

public interface ITileMap
{
    int Width { get; }
    int Height { get; }

    IEnumerable<Point> TileLocations { get; }
    
    List<Point> Neighbours(Point p);

    byte GetCost(byte[] costs, Point fromPoint, Point toPoint);
}
