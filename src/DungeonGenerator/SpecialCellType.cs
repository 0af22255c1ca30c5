/*
 * Names the kinds of feature a SpecialCell's Type field can mark on a dungeon map.
 */
namespace DungeonGenerator
{
    public enum SpecialCellType
    {
        Entrance,
        Exit,
        Treasure,
        Trap,
        Monster,
        Archway
    }
}
