/// <summary>
/// Game-wide names.
/// </summary>
public static class GameManager
{
    /// <summary>
    /// Scene layers of dungeon objects: creatures meet in battle, items are met by stepping on
    /// them. Layer 12 blocks every mover.
    /// </summary>
    public enum Layers
    {
        Creature = 10,
        Item = 11,
    }
}
