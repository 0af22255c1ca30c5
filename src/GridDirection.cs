/// <summary>
/// Four compass directions, numbered in the order North, West, South, East.
/// </summary>
public enum GridDirection
{
    North,
    West,
    South,
    East
}
