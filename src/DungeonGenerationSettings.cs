using System;

/// <summary>
/// How a dungeon style's maps are made.
/// </summary>
[Serializable]
public class DungeonGenerationSettings
{
    /// <summary>
    /// The entrance and exit are doors in a wall rather than objects in the middle of a cell.
    /// </summary>
    public bool exitIsDoor;
}
